/*
 * Disposable queue contract that accepts actions to run, as LinearTaskQueue does.
 */
using System;

namespace Dalnorex.Utility
{
	public interface ITaskQueue : IDisposable
	{
		void StartTask(System.Action task);
	}
}
