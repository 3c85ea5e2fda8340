using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Brimeto.PacificBay.Core;
using Xunit;

namespace Brimeto.Tests
{
	public class CoreTests
	{
		[Fact]
		public void WorkQueueRunsItemsInOrderOnItsOwnThread()
		{
			var queue = new WorkQueue("test");
			var seen = new ConcurrentQueue<string>();
			bool onQueueThread = false;
			int callerThread = Environment.CurrentManagedThreadId;
			int queueThread = 0;

			queue.Enqueue(() => { Thread.Sleep(20); seen.Enqueue("a"); });
			queue.Enqueue<string>(s => seen.Enqueue(s), "b");
			queue.Enqueue<string, int>((s, n) => seen.Enqueue(s + n), "c", 1);
			// An item that throws is logged and the queue goes on.
			queue.Enqueue(() => throw new InvalidOperationException());
			using (var done = new ManualResetEvent(false))
			{
				queue.Enqueue(() => { onQueueThread = queue.IsOnWorkQueueThread; queueThread = Environment.CurrentManagedThreadId; }, done);
				Assert.True(done.WaitOne(5000));
			}

			Assert.Equal(new[] { "a", "b", "c1" }, seen.ToArray());
			Assert.True(onQueueThread);
			Assert.NotEqual(callerThread, queueThread);
			Assert.False(queue.IsOnWorkQueueThread);
		}

		[Fact]
		public void WorkQueueDisabledHoldsItemsUntilEnabled()
		{
			var queue = new WorkQueue { Enabled = false };
			int ran = 0;
			queue.Enqueue(() => Interlocked.Increment(ref ran));
			Thread.Sleep(50);
			Assert.Equal(0, ran);
			Assert.Equal(1, queue.Count);

			queue.Enabled = true;
			queue.WaitUntilEmpty();
			SpinWait.SpinUntil(() => ran == 1, 5000);
			Assert.Equal(1, ran);
		}

		[Fact]
		public void StreamAccessorReadsBackEachLengthPrefixedForm()
		{
			var stream = new MemoryStream();
			stream.WriteOneByteCount("one");
			stream.WriteTwoByteCount("two bytes");
			stream.WriteFull("full");
			stream.Write(-42);
			stream.Write(new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"));
			stream.Position = 0;

			Assert.True(stream.GetOneByteCount(out string one));
			Assert.True(stream.GetTwoByteCount(out string two));
			Assert.True(stream.GetFull(out string full));
			Assert.True(stream.Get(out int number));
			Assert.True(stream.Get(out Guid guid));
			Assert.Equal(("one", "two bytes", "full", -42), (one, two, full, number));
			Assert.Equal(new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"), guid);
			// At the end of the stream a read reports failure instead of a value.
			Assert.False(stream.Get(out int _));
		}

		[Fact]
		public void EmptyExceptionCollectionCopiesIntoAList()
		{
			Assert.Empty(new System.Collections.Generic.List<Exception>(new ReadOnlyExceptionCollection()));
		}
	}
}
