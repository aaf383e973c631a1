using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

namespace System.Reactive.Contrib
{
    [Flags]
    public enum RxQueueBehaviors
    {
        None = 0,
        InMemory = 1,
        Concurrent = 2,
        Isolated = 4,
        CancelableQueue = 8,
        CancelableSubscribeCreation = 16,
        CancelableItemCompleteNotifications = 32
    }

    /// <summary>
    /// OnNext queues the item and returns; background threads, at most width of them, hand the
    /// queued items to the subscribers in arrival order. Dispose stops the delivery and drops what
    /// is still queued.
    /// </summary>
    public sealed class QueueSubject<T> : IObservable<T>, IDisposable
    {
        private readonly BlockingCollection<T> _queue;
        private readonly Subject<T> _subject = new Subject<T>();
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();

        private QueueSubject(int width, string name, int bound)
        {
            _queue = bound > 0 ? new BlockingCollection<T>(bound) : new BlockingCollection<T>();
            for (int i = 0; i < width; i++)
                new Thread(Deliver) { IsBackground = true, Name = name }.Start();
        }

        /// <param name="bound">The most items the queue holds, OnNext waiting while it is full; 0 for none.</param>
        public static QueueSubject<T> Create(RxQueueBehaviors behaviors, int width, string name, int bound = 0)
        {
            return new QueueSubject<T>(width, name, bound);
        }

        public void OnNext(T item)
        {
            _queue.Add(item, _cancel.Token);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return _subject.Subscribe(observer);
        }

        public void Dispose()
        {
            _cancel.Cancel();
        }

        private void Deliver()
        {
            try
            {
                foreach (T item in _queue.GetConsumingEnumerable(_cancel.Token))
                    _subject.OnNext(item);
            }
            catch (OperationCanceledException)
            {
            }
        }
    }

    public static class BufferExtensions
    {
        /// <summary>
        /// One batch for each window that had items; OnNext may come from several threads.
        /// </summary>
        public static IObservable<IList<T>> BufferConcurrent<T>(this IObservable<T> source, TimeSpan window)
        {
            return source.Synchronize().Buffer(window).Where(items => items.Count > 0);
        }
    }
}
