/*
 * Shared test doubles: a trace listener that records the library's trace events, a proxy that
 * records or fails on demand, and a WCF service that records the batches it receives. The assembly
 * attribute runs test classes one after another, because they share static ProfileSettings state,
 * the recorded events and one service address.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Contrib;
using System.Reactive.Contrib.Profile.Contracts;
using System.ServiceModel;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Profiling.Tests
{
    /// <summary>
    /// Named in App.config as the listener of the library's trace source.
    /// </summary>
    public class RecordingListener : TraceListener
    {
        /// <summary>
        /// Static so tests can read events from whichever listener instance the configuration
        /// created; it is never cleared, so checks match on text rather than on the total count.
        /// </summary>
        public static readonly ConcurrentQueue<Tuple<TraceEventType, int, string>> Events = new ConcurrentQueue<Tuple<TraceEventType, int, string>>();

        /// <summary>
        /// Polls for up to five seconds, since some events are written from background threads;
        /// returns false on timeout.
        /// </summary>
        public static bool Logged(TraceEventType type, string text) =>
            SpinWait.SpinUntil(() => Events.Any(e => e.Item1 == type && e.Item3.Contains(text)), 5000);

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data) =>
            Events.Enqueue(Tuple.Create(eventType, id, data.ToString()));

        /// <summary>
        /// Write and WriteLine are abstract and must be overridden; plain messages are not
        /// recorded.
        /// </summary>
        public override void Write(string message) { }

        public override void WriteLine(string message) { }
    }

    class FakeProxy : IProfileProxy
    {
        public string Kind { get; set; }
        public bool IsAsync { get; set; }
        public bool Fails { get; set; }
        public List<string> Sent { get; set; }
        public readonly List<MarbleBase> Marbles = new List<MarbleBase>();

        public string Initialize() => Fails ? throw new InvalidOperationException(Kind + " cannot load") : Kind + " loaded";

        public void Send(MarbleBase item)
        {
            if (Fails)
                throw new InvalidOperationException(Kind + " cannot send");
            // Sent may be one list shared by several proxies, so its entries show the order in
            // which the proxies were called.
            Sent?.Add(Kind + ":" + item.Name);
            Marbles.Add(item);
        }
    }

    /// <summary>
    /// The viewer's side, at the address that App.config names; a marble named "reject" is refused.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    class RecordingService : IProfileServiceAdapter
    {
        public readonly BlockingCollection<MarbleBase[]> Batches = new BlockingCollection<MarbleBase[]>();
        public int Pings;

        public void Send(MarbleBase[] item)
        {
            // Throwing FaultException returns a fault to the caller, giving tests a send that
            // fails while the service keeps running.
            if (item.Any(marble => marble.Name == "reject"))
                throw new FaultException("rejected");
            Batches.Add(item);
        }

        /// <summary>
        /// Interlocked because calls may arrive on WCF threads while a test reads the count.
        /// </summary>
        public void Ping() => Interlocked.Increment(ref Pings);

        public ServiceHost Open()
        {
            // Hosting an existing instance needs the Single instance mode set above; all tests use
            // one address, so each host must be closed before the next opens.
            var host = new ServiceHost(this);
            host.AddServiceEndpoint(typeof(IProfileServiceAdapter), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:8741/Viewer");
            host.Open();
            return host;
        }
    }
}
