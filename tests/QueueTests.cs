/*
 * Tests QueueSubject's delivery order, its width limit and Dispose, and the window batching of
 * BufferConcurrent. Items reach the subscriber on background threads after OnNext returns, so each
 * test signals from the handler and waits with a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Contrib;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Profiling.Tests
{
    public class QueueTests
    {
        [Fact]
        public void QueueSubjectDeliversInArrivalOrderOnAnotherThread()
        {
            // Width 1 starts a single delivery thread, so items come out in the order they were
            // queued.
            var subject = QueueSubject<int>.Create(RxQueueBehaviors.InMemory, 1, "test");
            var got = new List<int>();
            int thread = 0;
            var done = new ManualResetEventSlim();
            // Subscribe comes before the first OnNext because the inner Subject does not replay;
            // an item delivered before it would be lost.
            subject.Subscribe(i =>
            {
                thread = Thread.CurrentThread.ManagedThreadId;
                got.Add(i);
                if (i == 99)
                    done.Set();
            });

            for (int i = 0; i < 100; i++)
                subject.OnNext(i);

            Assert.True(done.Wait(5000));
            Assert.Equal(Enumerable.Range(0, 100), got);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, thread);
            subject.Dispose();
        }

        [Fact]
        public void QueueSubjectDeliversAtMostWidthItemsAtOnce()
        {
            // Two delivery threads each run the 100 ms handler, so with six items the number of
            // handlers running at once reaches two and never more.
            var subject = QueueSubject<int>.Create(RxQueueBehaviors.Concurrent, 2, "test");
            int running = 0, most = 0;
            var done = new CountdownEvent(6);
            subject.Subscribe(i =>
            {
                int now = Interlocked.Increment(ref running);
                // The lock makes reading and writing most one step, since both threads may update
                // it together.
                lock (done)
                    most = Math.Max(most, now);
                Thread.Sleep(100);
                Interlocked.Decrement(ref running);
                done.Signal();
            });

            for (int i = 0; i < 6; i++)
                subject.OnNext(i);

            Assert.True(done.Wait(5000));
            Assert.Equal(2, most);
            subject.Dispose();
        }

        [Fact]
        public void OnNextReturnsWhileDeliveryWaitsAndDisposeDropsTheRest()
        {
            // The handler blocks on gate, so the one delivery thread holds item 0 while items 1 to
            // 4 stay queued.
            var subject = QueueSubject<int>.Create(RxQueueBehaviors.CancelableQueue, 1, "test");
            var got = new ConcurrentQueue<int>();
            var gate = new ManualResetEventSlim();
            subject.Subscribe(i =>
            {
                got.Enqueue(i);
                gate.Wait();
            });

            for (int i = 0; i < 5; i++)
                subject.OnNext(i);
            Assert.True(SpinWait.SpinUntil(() => got.Count == 1, 5000));
            // Dispose cancels the token before gate opens, so when the thread returns from item 0,
            // GetConsumingEnumerable throws OperationCanceledException and the four queued items
            // are never delivered.
            subject.Dispose();
            gate.Set();
            // Gives the released thread time in which any further delivery would show.
            Thread.Sleep(200);

            Assert.Equal(new[] { 0 }, got);
        }

        [Fact]
        public void BufferGivesOneBatchForEachWindowWithItemsFromManyThreads()
        {
            var subject = new Subject<int>();
            var batches = new ConcurrentQueue<IList<int>>();
            using (subject.BufferConcurrent(TimeSpan.FromMilliseconds(100)).Subscribe(batches.Enqueue))
            {
                // Four threads call OnNext at once on a plain Subject; Synchronize serializes
                // them, and all 4 × 2500 = 10000 items must land in some batch.
                Parallel.For(0, 4, t =>
                {
                    for (int i = 0; i < 2500; i++)
                        subject.OnNext(i);
                });
                // The wait spans several 100 ms windows, so the windows holding the last items
                // close and are emitted before the subscription is disposed.
                Thread.Sleep(500);
            }

            Assert.Equal(10000, batches.Sum(batch => batch.Count));
            // Buffer emits empty lists for quiet windows; the Where in BufferConcurrent removes
            // them.
            Assert.All(batches, batch => Assert.NotEmpty(batch));
        }
    }
}
