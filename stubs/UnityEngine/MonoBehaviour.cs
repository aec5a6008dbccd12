// Stand-in for the Unity engine API (MonoBehaviour, coroutines and yield instructions), written for this game's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                throw new NullReferenceException("StartCoroutine: routine is null");
            if (m_Destroyed || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            m_Coroutines.Add(c);
            c.Run();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.m_Owner, this))
                routine.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in m_Coroutines.ToArray())
                c.Stop();
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    /// <summary>A running coroutine: a stack of iterators (nested IEnumerators run inline) and what it waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase
        {
            None,
            NextFrame,
            Time,
            EndOfFrame,
            FixedUpdate,
            Poll,
            Coroutine,
        }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        private readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        internal Phase m_Phase;
        internal int m_Frame;
        internal float m_Until;
        internal Func<bool> m_KeepWaiting;
        internal bool m_Finished;
        private bool m_Running;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_Stack.Push(routine);
        }

        internal void Stop()
        {
            if (m_Finished)
                return;
            m_Finished = true;
            m_Phase = Phase.None;
            m_Stack.Clear();
            m_Owner.m_Coroutines.Remove(this);
            EngineLoop.RemoveCoroutine(this);
            // As in the engine, coroutines waiting on a stopped coroutine are not resumed.
        }

        // Advances the iterator stack until it yields something to wait for, or ends.
        internal void Run()
        {
            if (m_Finished || m_Running)
                return;
            m_Running = true;
            m_Phase = Phase.None;
            try
            {
                while (!m_Finished && m_Stack.Count > 0)
                {
                    IEnumerator top = m_Stack.Peek();
                    bool more;
                    try
                    {
                        more = top.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        more = false;
                        m_Stack.Clear();
                        break;
                    }
                    if (m_Finished)
                        return;
                    if (!more)
                    {
                        m_Stack.Pop();
                        continue;
                    }
                    if (Wait(top.Current))
                        return;
                }
                Finish();
            }
            finally
            {
                m_Running = false;
            }
        }

        // Sets up the wait for a yielded value. Returns false if the coroutine can go on at once.
        private bool Wait(object yielded)
        {
            if (yielded == null)
            {
                m_Phase = Phase.NextFrame;
                m_Frame = Time.frameCount;
            }
            else if (yielded is WaitForSeconds wfs)
            {
                m_Phase = Phase.Time;
                m_Until = Time.time + wfs.m_Seconds;
            }
            else if (yielded is WaitForEndOfFrame)
            {
                m_Phase = Phase.EndOfFrame;
                m_Frame = EngineLoop.InEndOfFramePhase ? Time.frameCount : Time.frameCount - 1;
            }
            else if (yielded is WaitForFixedUpdate)
            {
                m_Phase = Phase.FixedUpdate;
                m_Frame = Time.frameCount;
            }
            else if (yielded is Coroutine other)
            {
                if (other.m_Finished)
                    return false;
                m_Phase = Phase.Coroutine;
                other.m_Waiters.Add(this);
                return true;
            }
            else if (yielded is AsyncOperation op)
            {
                // Resumes on a later frame, even when the operation is already done.
                m_Phase = Phase.Poll;
                m_Frame = Time.frameCount;
                m_KeepWaiting = () => !op.isDone;
            }
            else if (yielded is WWW www)
            {
                // A request yielded after it finished still returns on the next frame.
                m_Phase = Phase.Poll;
                m_Frame = Time.frameCount;
                m_KeepWaiting = () => www.keepWaiting;
            }
            else if (yielded is CustomYieldInstruction cyi)
            {
                if (!cyi.keepWaiting)
                    return false;
                m_Phase = Phase.Poll;
                m_Frame = Time.frameCount;
                m_KeepWaiting = () => cyi.keepWaiting;
            }
            else if (yielded is IEnumerator nested)
            {
                m_Stack.Push(nested);
                return false;
            }
            else
            {
                m_Phase = Phase.NextFrame;
                m_Frame = Time.frameCount;
            }
            EngineLoop.AddWaiting(this);
            return true;
        }

        private void Finish()
        {
            if (m_Finished)
                return;
            m_Finished = true;
            m_Phase = Phase.None;
            m_Owner.m_Coroutines.Remove(this);
            EngineLoop.RemoveCoroutine(this);
            Coroutine[] waiters = m_Waiters.ToArray();
            m_Waiters.Clear();
            foreach (Coroutine w in waiters)
            {
                if (!w.m_Finished && w.m_Phase == Phase.Coroutine)
                    w.Run();
            }
        }
    }

    /// <summary>
    /// Unity's AsyncOperation also has the completed event, allowSceneActivation and priority; this
    /// stub offers only isDone and progress.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        private Func<bool> m_IsDone;
        private Func<float> m_Progress;
        private bool m_Done;

        internal AsyncOperation()
        {
        }

        internal AsyncOperation(Func<bool> isDone, Func<float> progress)
        {
            m_IsDone = isDone;
            m_Progress = progress;
        }

        internal void SetDone()
        {
            m_Done = true;
        }

        public bool isDone
        {
            get { return m_Done || (m_IsDone != null && m_IsDone()); }
        }

        public float progress
        {
            get
            {
                if (isDone)
                    return 1f;
                return m_Progress != null ? m_Progress() : 0f;
            }
        }
    }
}
