using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;

namespace Dalnorex.Utility
{
	/// <summary>
	/// Coordinates a set of channels shared by all buffers it creates: one writer thread owns the
	/// write channel, and readers take reference counts on the last written channel.
	/// </summary>
	public class MultiBufferManager
	{
		/// <summary>
		/// This is the current write channel ID for this buffer
		/// </summary>
		internal int _writeBuffer;
		public int WriteBuffer
		{ 
			// Reading this property also claims write ownership for the calling thread if nobody
			// owns it yet. Any other thread gets -1.
			get
			{
				if (!ClaimWritePrivilege())
					return -1;
								
				return _writeBuffer;
			}
			private set
			{
				_writeBuffer = value;
			}
		}

		/// <summary>
		/// The reference counts for reader usage per buffer
		/// </summary>
		private int[] ReaderCounts;
		/// <summary>
		/// The last-written-to buffer. Note that this is the same as the write buffer during writing,
		/// but differs on the read thread. Of course we presume the write thread swaps buffers regularly.
		/// </summary>
		internal int LastWriteBuffer;

		/// <summary>
		/// The thread id of the Write-thread
		/// </summary>
		private int WriteOwner;

		/// <summary>
		/// The total count of channels here
		/// </summary>
		public int ChannelCount
		{
			get; private set;
		}

		private Action<int, int> PostBufferSwap;

		/// <summary>
		/// Needs at least two channels, because the constructor starts with write 0 and last-write
		/// 1. With three or more, a swap can skip channels that readers still hold.
		/// </summary>
		public MultiBufferManager(int channel_count)
		{
			this.ChannelCount = channel_count;
			ReaderCounts = new int[channel_count];
			WriteOwner = -1;
			WriteBuffer = 0;
			LastWriteBuffer = 1;
		}

		/// <summary>
		/// Create a new buffer using the supplied buffer manager
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="size"></param>
		/// <returns></returns>
		public MultiBuffer<T> CreateBuffer<T>(int size) where T : struct
		{
			var mb = new MultiBuffer<T>(size, this);
			PostBufferSwap += mb.PostBufferSwap;
			return mb;
		}

		/// <summary>
		/// Attempt to claim write privs with the current thread
		/// </summary>
		/// <returns>True if this thread has privs</returns>
		public bool ClaimWritePrivilege()
		{
			// The owner check and assignment are not atomic, so the first claim should happen
			// before other threads touch the manager.
			int my_thread = Thread.CurrentThread.ManagedThreadId;
			if (WriteOwner != -1 && WriteOwner != my_thread)
			{
				return false;
			}
			else
			{
				WriteOwner = my_thread;
				return true;
			}
		}

		public bool RelinquishWritePrivilege()
		{
			int my_thread = Thread.CurrentThread.ManagedThreadId;
			if (my_thread == WriteOwner)
			{
				WriteOwner = -1;
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Move the write buffer to the next unused buffer
		/// </summary>
		public void ChangeWriteBuffer()
		{
			// Order matters: the finished channel becomes LastWriteBuffer before the search, so
			// the next write channel is never the one readers are about to claim, and only after
			// the write channel is cleared, so GetReadBuffer does not take it for the write channel.
			if (!ClaimWritePrivilege())
			{
				Debug.Assert(false, "Attempted to write operation without write privileges");
				return;
			}
			int prev_last = LastWriteBuffer;
			int finished = WriteBuffer;
			WriteBuffer = -1;
			Interlocked.Exchange(ref LastWriteBuffer, finished);//for anyone who wants to read the last write buffer
			for (int i = 0; i < ChannelCount; i++)
			{
				if (i != LastWriteBuffer && ReaderCounts[i] == 0)
				{
					WriteBuffer = i;
					break;
				}
			}

			// With every other channel held by a reader, writing stays on the channel just written
			// and readers keep the channel they had.
			if (_writeBuffer == -1)
			{
				WriteBuffer = LastWriteBuffer;
				LastWriteBuffer = prev_last;
				return;
			}

			// Lets every buffer carry its element count forward. For example, after writing 5
			// items to channel 0, the new write channel also reports 5.
			if (PostBufferSwap != null)
				PostBufferSwap(LastWriteBuffer, WriteBuffer);
		}

		/// <summary>
		/// Obtain a reference counted handle to the read buffer, and get it's ID 
		/// </summary>
		/// <returns>The ID of the claimed read buffer</returns>
		public int ClaimReadBufferID()
		{
			// LastWriteBuffer is kept in r so that the same index is both incremented and
			// returned. Callers must pass it back to ReleaseBuffer.
			var r = LastWriteBuffer;
			Interlocked.Increment(ref ReaderCounts[r]);
			// A swap between the read and the increment may have taken r to write. The swap sets
			// LastWriteBuffer with a fence before its search, so a changed value shows it; claim again.
			while (r != LastWriteBuffer)
			{
				Interlocked.Decrement(ref ReaderCounts[r]);
				r = LastWriteBuffer;
				Interlocked.Increment(ref ReaderCounts[r]);
			}
			return r;
		}

		/// <summary>
		/// Release a reference held by ClaimReadBufferID
		/// </summary>
		public void ReleaseBuffer(int id)
		{
			Interlocked.Decrement(ref ReaderCounts[id]);
		}
	}

	/// <summary>
	/// Defines a multi-buffer: one write buffer owned by the writer thread and reference counted read buffers.
	/// </summary>
	/// <typeparam name="T">Type of element in this buffer</typeparam>
	public class MultiBuffer<T> : ICopyReadToWrite where T : struct
	{
		/// <summary>
		/// Indexed as Data[channel][element]. Each channel holds Size slots, allocated once.
		/// </summary>
		private T[][] Data;

		public int Size
		{
			get; private set;
		}

		public MultiBufferManager Manager
		{
			get; private set;
		}

		/// <summary>
		/// Only the count is copied. The element data in the new channel stays as it was until
		/// CopyReadToWrite is called.
		/// </summary>
		internal void PostBufferSwap(int pre_idx, int new_idx)
		{
			Counts[new_idx] = Counts[pre_idx];
		}

		internal MultiBuffer(int size, MultiBufferManager manager)
		{
			Size = size;
			Manager = manager;
			Data = new T[manager.ChannelCount][];
			Counts = new int[manager.ChannelCount];
			for (int i = 0; i < manager.ChannelCount; i++)
			{
				Data[i] = new T[size];
				Counts[i] = 0;
			}
		}


		/// <summary>
		/// Gets the buffer associated with all writing
		/// </summary>
		/// <returns>Array usable for reading and writes</returns>
		public T[] GetWriteBuffer()
		{
			if (!Manager.ClaimWritePrivilege())
			{
				Debug.Assert(false, "Attempted to write operation without write privileges");
				return null;
			}
			return Data[Manager.WriteBuffer];
		}

		/// <summary>
		/// Gets the buffer associated with all reading
		/// </summary>
		public ReadOnlyCollection<T> GetReadBuffer(int bufferid)
		{
			// Reading the current write channel is only allowed from the writing thread, so a
			// reader cannot see half-written data. The field is read so that no claim is made here.
			if (bufferid == Manager._writeBuffer)
			{
				if (!Manager.ClaimWritePrivilege())
				{
					Debug.Assert(false, "Attempted to write operation without write privileges");
					return null;
				}
			}
				
			return new ReadOnlyCollection<T>(Data[bufferid]);
		}

		/// <summary>
		/// Count of active elements
		/// </summary>
		public int[] Counts { get; private set; }

		/// <summary>
		/// Add an element to the write buffer
		/// </summary>
		/// <param name="item"></param>
		/// <returns>The index in the write buffer</returns>
		public int Add(T item)
		{
			// On a privilege failure it returns 0, which is indistinguishable from a real first
			// index.
			if (!Manager.ClaimWritePrivilege())
			{
				Debug.Assert(false, "Attempted to write operation without write privileges");
				return 0;
			}

			int wb = Manager.WriteBuffer;
			// Capacity is fixed at Size. Only the assert guards overflow, and without it the next
			// line throws IndexOutOfRangeException.
			Debug.Assert(Counts[wb] < Size); 
			int index = Counts[wb];

			Data[wb][index] = item;
			Counts[wb]++;

			return index;
		}

		/// <summary>
		/// Remove the last element added (note! Out of order removal is not supported here. This is a design choice!)
		/// </summary>
		public void RemoveLast()
		{
			if (!Manager.ClaimWritePrivilege())
			{
				Debug.Assert(false, "Attempted to write operation without write privileges");
				return;
			}

			int wb = Manager.WriteBuffer;
			Debug.Assert(Counts[wb] > 0);

			Counts[wb]--;
		}

		/// <summary>
		/// Destroys the last item to ensure important values are derefed for a GC
		/// </summary>
		public void DestroyLast()
		{
			if (!Manager.ClaimWritePrivilege())
			{
				Debug.Assert(false, "Attempted to write operation without write privileges");
				return;
			}

			int wb = Manager.WriteBuffer;
			// Clears the slot first so references held inside the struct can be collected, then
			// decrements the count through RemoveLast.
			if (Counts[wb] > 0)
				Data[wb][Counts[wb] - 1] = default(T);
			RemoveLast();
		}
		
		/// <summary>
		/// Copies only the first Counts[readbuffer] elements. The write channel's count is not
		/// changed here.
		/// </summary>
		public void CopyReadToWrite(int readbuffer)
		{
			if (!Manager.ClaimWritePrivilege())
			{
				Debug.Assert(false, "Attempted to write operation without write privileges");
				return;
			}
			for (int i = 0; i < Counts[readbuffer]; i++)
			{
				Data[Manager.WriteBuffer][i] = Data[readbuffer][i];
			}
		}
	}
}
