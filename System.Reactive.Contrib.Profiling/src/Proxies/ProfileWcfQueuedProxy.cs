namespace System.Reactive.Contrib.Profile.Proxies
{
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;
    using Contrib.Profiling;
    using Contrib.Profile.Contracts;
    
    [ProfileProxy]
    public partial class ProfileWcfQueuedProxy : IProfileProxy
    {
        static readonly string NAME = typeof (ProfileWcfQueuedProxy).Name;
        const int BUFFER_DURATION_MS = 200;

        private class QueueFactory :
            ClientBase<IProfileServiceAdapter>,
            IProfileServiceAdapter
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

        /// <summary>
        /// The channel client is only created on first Send or Ping, and that one instance is
        /// shared by the send path and the ping task.
        /// </summary>
        Lazy<QueueFactory> _proxy
            = new Lazy<QueueFactory>(() => new QueueFactory());

        /// <summary>
        /// A client whose call failed can stay faulted or broken, so it is aborted and the next
        /// Send or Ping creates a new one. One still in Created state never got a channel, and
        /// aborting it would try to create one.
        /// </summary>
        void ResetProxy()
        {
            var proxy = Interlocked.Exchange(ref _proxy, new Lazy<QueueFactory>(() => new QueueFactory()));
            if (proxy.IsValueCreated && proxy.Value.State != CommunicationState.Created)
                proxy.Value.Abort();
        }

        IDisposable _unsubSubject;

        /// <summary>
        /// Send is valid before Initialize because of this queue; Initialize disposes it and builds
        /// a concurrent, isolated one.
        /// </summary>
        QueueSubject<MarbleBase>
            _subject = QueueSubject<MarbleBase>.Create(
                RxQueueBehaviors.InMemory, 1, NAME, 0);

        public ProfileWcfQueuedProxy()
        {
            Kind = ProfileProviderKinds.QueueProcess.ToString();
        }

        public void Initialize(ProfilePluginsInitOptions options)
        {
            // destroy
            if (_subject != null)
                _subject.Dispose();
            if (_unsubSubject != null)
                _unsubSubject.Dispose();

            // re-create
            _subject = QueueSubject<MarbleBase>.Create(
                RxQueueBehaviors.InMemory |
                RxQueueBehaviors.Concurrent |
                RxQueueBehaviors.Isolated, 1, NAME, 0);

            // subscribe
            _unsubSubject = _subject
                .BufferConcurrent(TimeSpan.FromMilliseconds(BUFFER_DURATION_MS))
                .Subscribe(items =>
                {
                    // A failed Send is logged and the batch is dropped, so the buffer subscription
                    // keeps running for the batches that follow.
                    try
                    {
                        _proxy.Value.Send(items.ToArray());
                    }
                    catch (Exception err)
                    {
                        TraceSourceProfileHelper.Error(
                            "ProfileWcfQueuedProxy: {0}", err);
                        ResetProxy();
                    }
                });

            // task for pinging the service
            var task = new Task(
                () =>
                {
                    var proxy = _proxy.Value;
                    proxy.Ping();
                });
            // The continuation reads tsk.Exception, which keeps a failed ping from surfacing later
            // as an unobserved task exception and halting the .NET 4.0 host.
            task.ContinueWith(tsk => TraceSourceProfileHelper.Warn(
                "ProfileWcfQueuedProxy has failed. \r\n {0}\r\n", tsk.Exception),
                TaskContinuationOptions.OnlyOnFaulted);
            task.ContinueWith(tsk => ResetProxy(), TaskContinuationOptions.OnlyOnFaulted);
            // Without the Sync flag the ping starts on the thread pool and Initialize returns at
            // once; with it the ping runs on the calling thread before Initialize returns. Either
            // way a ping failure only reaches the OnlyOnFaulted warning and client reset.
            if ((options & ProfilePluginsInitOptions.Sync) == 0)
            {
                // run asynchronously and do not wait for the result
                task.Start();
            }
            else
                task.RunSynchronously();
        }

        public void Send(MarbleBase item)
        {
            _subject.OnNext(item);
        }

        public string Kind { get; private set; }

        /// <summary>
        /// Send only queues the marble; the batches go out on a background thread.
        /// </summary>
        public bool IsAsync
        {
            get { return true; }
        }

        /// <summary>
        /// The finalizer may run on the finalizer thread after these objects are already finalized,
        /// so a failure is logged rather than thrown.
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
            catch (Exception err)
            {
                TraceSourceProfileHelper.Error(
                    "ProfileWcfQueuedProxy: {0}", err);
            }
        }
    }
}
