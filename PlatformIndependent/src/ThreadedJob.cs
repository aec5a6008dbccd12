using System;
using System.Collections;
using System.Threading;
using UnityEngine;

/// <summary>
/// Runs ThreadFunction on a worker thread, then OnFinished on the main thread. IsDone turns true
/// only after OnFinished has run, so a caller polling it sees the results that OnFinished hands on.
/// </summary>
public abstract class ThreadedJob : MonoBehaviour
{
	private readonly object Lock = new object();
	private bool ThreadFinished;
	private bool Aborted;
	private bool _IsDone;
	private Exception ThreadException;

	public bool IsDone
	{
		get
		{
			lock (Lock)
			{
				return _IsDone;
			}
		}
		private set
		{
			lock (Lock)
			{
				_IsDone = value;
			}
		}
	}

	public void StartJob()
	{
		Thread thread = new Thread(Run);
		thread.IsBackground = true;
		thread.Start();
		StartCoroutine(WaitForThread());
	}

	/// <summary>
	/// Stops waiting for the thread: OnFinished is no longer called for it. The work already begun
	/// on the thread runs to its end, but its results are not handed on.
	/// </summary>
	public virtual void Abort()
	{
		lock (Lock)
		{
			Aborted = true;
			_IsDone = true;
		}
	}

	protected abstract void ThreadFunction();

	protected virtual void OnFinished()
	{
	}

	private void Run()
	{
		Exception exception = null;
		try
		{
			ThreadFunction();
		}
		catch (Exception e)
		{
			exception = e;
		}

		lock (Lock)
		{
			ThreadException = exception;
			ThreadFinished = true;
		}
	}

	private IEnumerator WaitForThread()
	{
		bool aborted;
		bool finished;
		do
		{
			yield return null;
			lock (Lock)
			{
				aborted = Aborted;
				finished = ThreadFinished;
			}
		}
		while (!aborted && !finished);

		if (aborted)
		{
			yield break;
		}

		if (ThreadException != null)
		{
			Debug.LogException(ThreadException);
		}

		try
		{
			OnFinished();
		}
		finally
		{
			IsDone = true;
		}
	}
}
