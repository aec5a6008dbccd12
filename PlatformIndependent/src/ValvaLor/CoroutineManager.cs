/*
 * Gives callers without their own MonoBehaviour a shared owner for SafeCoroutine<T>, and keeps a
 * static list of running coroutines that Add and Remove maintain.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Dalnorex.Core;

namespace ValvaLor
{
  public class CoroutineManager : Singleton<CoroutineManager>
  {
    /// <summary>
    /// Static, so one list is shared by every instance; removing an absent entry does nothing.
    /// </summary>
    private static readonly List<SafeCoroutineBase> RunningCoroutines = new List<SafeCoroutineBase>();

    public SafeCoroutine<T> StartNew<T>( IEnumerator coroutine, Action<SafeCoroutine<T>> completionCallback = null )
    {
      return new SafeCoroutine<T>( this, coroutine, completionCallback, 0f );
    }

    public void Add( SafeCoroutineBase coroutine )
    {
      RunningCoroutines.Add( coroutine );
    }

    public void Remove( SafeCoroutineBase coroutine )
    {
      RunningCoroutines.Remove( coroutine );
    }
  }
}
