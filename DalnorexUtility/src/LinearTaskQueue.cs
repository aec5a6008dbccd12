/*
 * Runs queued actions one at a time, in enqueue order, on a single worker thread that the
 * constructor starts. StartTask enqueues an action and signals an AutoResetEvent; the worker
 * dequeues until the queue is empty and then waits on that event. Dispose sets ExitRequested,
 * wakes the worker and joins it.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
namespace Dalnorex.Utility
{
	public class LinearTaskQueue : ITaskQueue
	{
		public LinearTaskQueue()
		{
			Tasks = new ConcurrentQueue<System.Action>();
			HasTasks = new AutoResetEvent(false);
			WorkerThread = new Thread(ThreadProc);
			WorkerThread.Start();
		}

		private void Close()
		{
			if (WorkerThread != null)
			{
				ExitRequested = true;
				HasTasks.Set();
				WorkerThread.Join();
				WorkerThread = null;
			}
		}

		public void Dispose()
		{
			Close();
		}

		public void StartTask(System.Action task)
		{
			Tasks.Enqueue(task); 
			HasTasks.Set();
		}

		private void ThreadProc()
		{
			while (!ExitRequested)
			{
				System.Action a = null;
				if (!Tasks.TryDequeue(out a))
				{
					HasTasks.WaitOne();
				}
				else
				{
					try
					{
						a();
					}
					catch (System.Exception e)
					{
						// A throwing action is traced and dropped, so the worker thread keeps
						// running later tasks.
						MelravikDebug.Trace(e.ToString());
					}
				}
			}
		}

		private Thread WorkerThread;
		private ConcurrentQueue<System.Action> Tasks;
		private AutoResetEvent HasTasks;
		private volatile bool ExitRequested;
	}
}
