/*
 * Base state for coroutine wrappers: owner, Unity Coroutine handle, captured exception, Done flag
 * and caller UserData; YieldUntilDone lets another coroutine wait on the wrapped one.
 */
using System;
using UnityEngine;

namespace ValvaLor
{
  public class TimedOutException : Exception
  {
    public TimedOutException() : base() {}
  }

  public abstract class SafeCoroutineBase
  {
    public object UserData { get; set; }
    public bool Done { get; protected set; }
    protected Exception Exception;
    protected Coroutine Coroutine;
    protected MonoBehaviour Owner;

    public YieldInstruction YieldUntilDone()
    {
      // Returns the stored handle; while none is set this is null, which as a yield value only
      // waits one frame.
      return Coroutine;
    }

    protected SafeCoroutineBase()
    {

    }
  }

  public class SafeCoroutine : SafeCoroutineBase
  {
  }
}
