/*
 * Sets up a pipeline that queues marble items, batches them over a fixed time window and sends
 * each batch through the proxy, resetting the proxy when a send or a ping fails. Calling
 * Initialize again disposes the earlier subject and subscription before building new ones.
 */
using System.Linq;
using System.Reactive.Contrib.Profile.Contracts;
using System.Reactive.Contrib.Profile.Proxies;
using System.Reactive.Contrib.Profiling;
using System.Reactive.Contrib;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.ServiceModel;
using System;

namespace System.Reactive.Contrib.Profile.Proxies
{
    public partial class ProfileWcfQueuedProxy : IProfileProxy
    {
        public string Initialize()
        {
            // Disposing the earlier pipeline first keeps a repeated Initialize from leaving two
            // subscriptions that both send.
            if (_subject != null)
                _subject.Dispose();

            if (_unsubSubject != null)
                _unsubSubject.Dispose();

            _subject = QueueSubject<MarbleBase>.Create(
                    RxQueueBehaviors.CancelableItemCompleteNotifications | RxQueueBehaviors.CancelableSubscribeCreation | RxQueueBehaviors.CancelableQueue
                    , 1 /*the width/concurrency*/
                    , NAME);

            _unsubSubject = _subject.BufferConcurrent(TimeSpan.FromMilliseconds(BUFFER_DURATION_MS))
                  .Subscribe(items =>
                             {
                                 try
                                 {
                                     // Each buffered batch is sent as a single array in one call.
                                     _proxy.Value.Send(items.ToArray());
                                 }
                                 catch (Exception ex)
                                 {
                                     // The exception is caught inside the handler, so a failed
                                     // send is logged and the subscription keeps receiving later
                                     // batches.
                                     TraceSourceProfileHelper.Error("ProfileWcfDiscoveryProxy: {0}", ex);                                 
                                     ResetProxy();
                                 }                                 
                             });
            // The result is always null.
            return null;
        }


        #region InitializeAsync
        public void InitializeAsync()
        {
            try
            {
                _proxy.Value.Ping();
            }
            catch
            {
                ResetProxy();
                // The proxy is reset before rethrowing, so the caller still sees the ping failure.
                throw;
            }
        }

        #endregion
    }
}
