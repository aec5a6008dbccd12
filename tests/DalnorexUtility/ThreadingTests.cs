/*
 * Checks the multi-buffer hand-off between a writer and its readers, and the task queue that runs
 * work in submission order. A MultiBufferManager owns several channels. Buffers write into the
 * current write channel, ChangeWriteBuffer publishes it, and readers claim and release channel
 * ids. The writer role is tied to a thread, which the tests check by reading WriteBuffer from
 * another thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dalnorex.Utility;
using Xunit;

namespace Tests.DalnorexUtility
{
    public class ThreadingTests
    {
        [Fact]
        public void MultiBufferHandsTheLastWriteToReaders()
        {
            // With three channels, data is added to channel 0 and ChangeWriteBuffer publishes it.
            // The first claim then returns 0, with Counts[0] = 2.
            var manager = new MultiBufferManager(3);
            var buffer = manager.CreateBuffer<int>(4);
            buffer.Add(10);
            buffer.Add(20);
            manager.ChangeWriteBuffer();
            var read = manager.ClaimReadBufferID();
            Assert.Equal(0, read);
            Assert.Equal(new[] { 10, 20 }, buffer.GetReadBuffer(read).Take(buffer.Counts[read]));
            // The read channel is copied into the new write channel before 30 is added, giving
            // counts {2, 3, 0}.
            buffer.CopyReadToWrite(read);
            buffer.Add(30);
            Assert.Equal(new[] { 2, 3, 0 }, buffer.Counts);
            Assert.Equal(new[] { 10, 20, 30 }, buffer.GetWriteBuffer().Take(3));
            int otherThreadSees = 0;
            var reader = new Thread(() => otherThreadSees = manager.WriteBuffer);
            reader.Start();
            reader.Join();
            // Another thread sees -1, so the write channel belongs only to the thread that writes.
            Assert.Equal(-1, otherThreadSees);
            manager.ReleaseBuffer(read);
        }

        [Fact]
        public void MultiBufferKeepsWritingWhenReadersHoldEveryOtherChannel()
        {
            // With two channels, a reader holding one leaves ChangeWriteBuffer nowhere to move, so
            // writing stays on channel 1.
            var manager = new MultiBufferManager(2);
            var buffer = manager.CreateBuffer<int>(4);
            buffer.Add(1);
            manager.ChangeWriteBuffer();
            var held = manager.ClaimReadBufferID();
            buffer.Add(2);
            manager.ChangeWriteBuffer();
            Assert.Equal(1, manager.WriteBuffer);
            Assert.Equal(2, buffer.Add(3));
            var next = manager.ClaimReadBufferID();
            // The second claim returns the channel already held, which is the last one published.
            Assert.Equal(held, next);
            manager.ReleaseBuffer(next);
            manager.ReleaseBuffer(held);
        }

        [Fact]
        public void MultiBufferReaderThreadDoesNotTakeTheWriterRole()
        {
            var manager = new MultiBufferManager(3);
            var buffer = manager.CreateBuffer<int>(4);
            var read = manager.ClaimReadBufferID();
            var reader = new Thread(() => buffer.GetReadBuffer(read));
            reader.Start();
            reader.Join();
            // A reader thread using the read buffer does not take the writer role, so the test
            // thread's first Add still lands at index 0.
            Assert.Equal(0, buffer.Add(1));
            manager.ReleaseBuffer(read);
        }

        [Fact]
        public void LinearTaskQueueRunsTasksInOrderAndSurvivesAThrowingOne()
        {
            var done = new List<int>();
            var signal = new ManualResetEventSlim();
            var queue = new LinearTaskQueue();
            for (int i = 0; i < 5; i++)
            {
                int n = i;
                queue.StartTask(() => done.Add(n));
            }
            // The throwing task does not stop the queue, so the last task still sets the signal.
            queue.StartTask(() => { throw new InvalidOperationException("boom"); });
            queue.StartTask(() => signal.Set());
            // This waits up to 5 s for the last task to run. The contents of done then show that
            // tasks ran one after another in submission order.
            Assert.True(signal.Wait(5000));
            queue.Dispose();
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, done);
        }
    }
}
