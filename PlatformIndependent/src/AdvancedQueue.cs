/*
 * A queue that also remembers the most recently enqueued item, and resets it to the default value
 * once the queue empties.
 */
using System.Collections;
using System.Collections.Generic;

public class AdvancedQueue<T> : Queue<T>
{
	public T Last { get; private set; }

	/// <summary>
	/// These methods hide the base Queue&lt;T&gt; methods rather than override them, so calls made
	/// through a Queue&lt;T&gt; reference do not update Last.
	/// </summary>
	public void Enqueue(T item)
	{
		base.Enqueue(item);
		Last = item;
	}

	public T Dequeue()
	{
		var item = base.Dequeue();

		if (Count == 0)
		{
			Last = default(T);
		}

		return item;
	}
}
