using System.Collections.Generic;

namespace Dalnorex.Utility
{
	/// <summary>
	/// A simple queue guarded by a lock.
	/// </summary>
	/// <typeparam name="T">The type of the queued items.</typeparam>
	public class ConcurrentQueue<T>
	{
		/// <summary>
		/// The queue instance doubles as the lock object, so it must never be replaced.
		/// </summary>
		private Queue<T> TheQueue = new Queue<T>();

		/// <summary>
		/// Adds an item to the end of the queue.
		/// </summary>
		/// <param name="item">The item to add.</param>
		public void Enqueue(T item)
		{
			lock (TheQueue)
			{
				TheQueue.Enqueue(item);
			}
		}

		/// <summary>
		/// Tries to remove the item at the front of the queue.
		/// </summary>
		/// <returns><c>true</c>, if an item was removed, <c>false</c> if the queue was empty.</returns>
		/// <param name="item">The removed item, or the default value.</param>
		public bool TryDequeue(out T item)
		{
			lock (TheQueue)
			{
				if (TheQueue.Count == 0)
				{
					item = default(T);
					return false;
				}
				item = TheQueue.Dequeue();
			}
			return true;
		}

		/// <summary>
		/// Removes the item at the front of the queue.
		/// </summary>
		/// <returns>The removed item.</returns>
		public T Dequeue()
		{
			lock (TheQueue)
			{
				// This throws InvalidOperationException when the queue is empty; use TryDequeue to
				// avoid that.
				return TheQueue.Dequeue();
			}
		}

		/// <summary>
		/// Returns the item at the front of the queue without removing it.
		/// </summary>
		/// <returns>The front item, or the default value if there is none.</returns>
		public T Peek()
		{
			lock (TheQueue)
			{
				try
				{
					// On an empty queue this returns default(T), which cannot be told apart from a
					// stored default value.
					return TheQueue.Peek();
				}
				catch
				{
					return default(T);
				}
			}
		}

		/// <summary>
		/// Gets the number of queued items.
		/// </summary>
		public int Count
		{
			get
			{
				// Count is read without the lock, so the value may already be out of date when
				// used.
				return TheQueue.Count;
			}
		}

		/// <summary>
		/// Removes all items from the queue.
		/// </summary>
		public void Clear()
		{
			lock (TheQueue)
			{
				TheQueue.Clear();
			}
		}
	}
}
