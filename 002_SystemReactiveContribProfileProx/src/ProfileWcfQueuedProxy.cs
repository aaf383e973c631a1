using System.Linq;
using System.Reactive.Contrib.Profile.Contracts;
using System.Reactive.Contrib.Profile.Proxies;
using System.Reactive.Contrib.Helpers;
using System.Reactive.Contrib;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.ServiceModel;
using System;

namespace System.Reactive.Contrib.Profile.Proxies
{
    [ProfileProxy]
    public class ProfileWcfQueuedProxy : IProfileProxy
    {
        public ProfileWcfQueuedProxy()
        {
            Kind = ProfileProviderKinds.ServiceQueued.ToString();
        }

        public void Initialize()
        {
            // Disposing first lets Initialize be called again without leaving the previous subject
            // and buffer subscription running.
            if (_subject != null)
                _subject.Dispose();

            if (_unsubSubject != null)
                _unsubSubject.Dispose();

            // Width 1 means queued items are processed one at a time, in arrival order.
            _subject = QueueSubject<MarbleBase>.Create(
                    RxQueueBehaviors.CancelableItemCompleteNotifications | RxQueueBehaviors.CancelableSubscribeCreation | RxQueueBehaviors.CancelableQueue
                    , 1 /*the width/concurrency*/
                    , NAME);

            // Items are grouped into 200 ms windows and each window goes out as one service call,
            // so fifty events within a window cost one round trip.
            _unsubSubject = _subject.BufferSafe(TimeSpan.FromMilliseconds(BUFFER_DURATION_MS))
                  .Subscribe(items =>
                             {
                                 // A failed send is logged and the batch is dropped; catching here
                                 // keeps the subscription alive for later batches.
                                 try
                                 {
                                     _proxy.Value.Send(items.ToArray());
                                 }
                                 catch (Exception ex)
                                 {
                                     TraceSourceHelper.Error("ProfileWcfDiscoveryProxy: {0}", ex);                                 
                                 }                                 
                             });
        }


        #region InitializeAsync
        private static readonly string NAME = typeof(ProfileWcfQueuedProxy).Name;
        public void InitializeAsync()
        {
            _proxy.Value.Ping();
        }

        #endregion

        public void Send(MarbleBase item)
        {
            _subject.OnNext(item);
        }

        public string Kind { get; private set; }

        /// <summary>
        /// Finalizer swallows and logs errors, since an exception escaping a finalizer ends the
        /// process.
        /// </summary>
        ~ProfileWcfQueuedProxy()
        {
            try
            {
                if (_subject != null)
                    _subject.Dispose();

                if (_unsubSubject != null)
                    _unsubSubject.Dispose();
            }
            catch (Exception ex)
            {
                TraceSourceHelper.Error("ProfileWcfQueuedProxy: {0}", ex);
            }
        }

        //performance tweaks
        private const int BUFFER_DURATION_MS = 200;
        private IDisposable _unsubSubject;
        /// <summary>
        /// Field initializer creates a subject so Send works before Initialize runs; Initialize
        /// disposes it and replaces it with one using more cancelable behaviors.
        /// </summary>
        private QueueSubject<MarbleBase> _subject = QueueSubject<MarbleBase>.Create(
             RxQueueBehaviors.CancelableQueue
            , 1 /*the width/concurrency*/
            , NAME);
        /// <summary>
        /// The WCF client is created on first use, by Ping or the first batch, not at construction.
        /// </summary>
        private Lazy<QueueFactory> _proxy = new Lazy<QueueFactory>(() => new QueueFactory());

        private class QueueFactory : ClientBase<IProfileServiceAdapter>, IProfileServiceAdapter
        {
            public void Send(MarbleBase[] item)
            {
                Channel.Send(item);
            }

            public void Ping()
            {
                Channel.Ping();
            }
        }
    }
}
