using System;
using System.Collections;
using UnityEngine;

namespace ValvaLor
{
    /// <summary>
    /// See <see cref="http://answers.unity3d.com/answers/980868/view.html" />
    /// </summary>
    public class SafeCoroutine<T> : SafeCoroutineBase
    {
        private T ReturnVal;
        private Action<SafeCoroutine<T>> _CompletionCallback;

        /// <summary>
        /// The coroutine starts right away on the owner, so the callback and timeout are set before
        /// the first step runs, and stopping or destroying the owner also stops it.
        /// </summary>
        public SafeCoroutine(MonoBehaviour owner, IEnumerator coroutine, Action<SafeCoroutine<T>> completionCallback=null, float timeOutSeconds = 0)
        {
            CompletionCallback = completionCallback;

            Owner = owner;
            TimeOut = timeOutSeconds;
            Coroutine = owner.StartCoroutine(WrapperRoutine(coroutine));
        }

        private float StartTime { get; set; }

        private float ElapsedRunningTime
        {
            get { return Time.time - StartTime; }
        }

        private bool HasTimeOut
        {
            get { return TimeOut > 0; }
        }

        public float TimeOut { get; set; }  // Can be changed inside coroutine.

        private bool TimedOut
        {
            // A timeout of zero or less means the coroutine never times out; with 2 it fails on
            // the first step taken 2 or more seconds after start.
            get { return (HasTimeOut && ElapsedRunningTime >= TimeOut); }
        }

        /// <summary>
        /// An event that is called when the coroutine is complete
        /// </summary>
        public Action<SafeCoroutine<T>> CompletionCallback
        {
            private get { return _CompletionCallback; }
            set { _CompletionCallback = value; }
        }

        /// <summary>
        /// The result of the coroutine
        /// </summary>
        /// <exception cref="System.Exception">Thrown if the coroutine has thrown an exception during its execution.</exception>
        public T Result
        {
            get
            {
                // Any caught failure, including a timeout, is rethrown here, so read Done before
                // asking for the result.
                if (Exception != null)
                {
                    throw Exception;
                }
                return ReturnVal;
            }
        }

        private IEnumerator WrapperRoutine(IEnumerator coroutine)
        {
            Singleton<CoroutineManager>.Inst.Add(this);
            StartTime = Time.time;

            // Waiting on the inner routine keeps the bookkeeping below from running until the
            // client code has finished, failed or timed out.
            yield return Owner.StartCoroutine(ClientRoutine(coroutine));

            Singleton<CoroutineManager>.Inst.Remove(this);
            Done = true;

            // The callback runs after Done is set, so it may read Result, which throws if the
            // coroutine failed.
            if (CompletionCallback != null)
            {
                CompletionCallback(this);
            }
        }

        // Catches exceptions from the coroutine itself.
        private IEnumerator ClientRoutine(IEnumerator coroutine)
        {
            while (true)
            {
                try
                {
                    // The timeout is checked only between steps, so a long single step can run
                    // past it.
                    if (TimedOut)
                    {
                        throw new TimedOutException();
                    }

                    if (!coroutine.MoveNext())
                    {
                        yield break;
                    }
                }
                catch (Exception ex)
                {
                    Exception = ex;
                    break;
                }

                // Depending on if it's a yield return or a yield return null
                object yielded = coroutine.Current;
                // The first yielded value that fits T ends the coroutine and becomes the result;
                // null and other values are handed on to Unity as normal yields.
                if (yielded != null && typeof (T).IsAssignableFrom(yielded.GetType()))
                {
                    ReturnVal = (T) yielded;
                    // Stop the task
                    yield break;
                }

                yield return coroutine.Current;
            }
        }
    }
}
