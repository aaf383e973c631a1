/*
 * Tests ProfileWcfQueuedProxy against RecordingService over net.tcp. Marbles sent one by one must
 * arrive in a few batches, with values carried as WireValue allows, and Initialize with options
 * must ping the service. A failed ping, send or refused batch must be logged without stopping
 * later batches. The host is closed to make calls fail and then reopened at the same address to
 * show that delivery resumes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Contrib;
using System.Reactive.Contrib.Profile.Contracts;
using System.Reactive.Contrib.Profile.Proxies;
using System.Reactive.Contrib.Profiling;
using System.Threading;
using Xunit;

namespace Profiling.Tests
{
    public class QueuedProxyTests
    {
        /// <summary>
        /// Takes batches until count marbles have arrived or none comes within five seconds;
        /// batches counts the batches taken, so a timeout shows up as a short list.
        /// </summary>
        static List<MarbleBase> Receive(RecordingService service, int count, out int batches)
        {
            var marbles = new List<MarbleBase>();
            MarbleBase[] batch;
            for (batches = 0; marbles.Count < count && service.Batches.TryTake(out batch, 5000); batches++)
                marbles.AddRange(batch);
            return marbles;
        }

        [Fact]
        public void MarblesSentThroughProfileSettingsArriveInBatches()
        {
            var service = new RecordingService();
            using (service.Open())
            {
                var infos = ProfileSettings.Initialize(new ProfileWcfQueuedProxy()).Result;
                Assert.Equal("QueueProcess", infos[0].Kind);
                // Each RawValue is a List<double>, which WireValue sends as a list, so marble 3
                // arrives as 3 and 3.5.
                for (int i = 0; i < 20; i++)
                    ProfileSettings.Send(new MarbleBase { Name = "Stock", Kind = NotificationKind.OnNext, RawValue = new List<double> { i, i + 0.5 } });
                // An exception is not a list, string or primitive, so WireValue sends its ToString
                // text, which contains boom.
                ProfileSettings.Send(new MarbleBase { Name = "Stock", Kind = NotificationKind.OnError, RawValue = new InvalidOperationException("boom") });

                int batches;
                var marbles = Receive(service, 21, out batches);
                Assert.Equal(21, marbles.Count);
                // Fewer than five batches for 21 marbles shows that they were grouped rather than
                // sent one per call.
                Assert.True(batches < 5, batches + " batches");
                Assert.Equal(new List<double> { 3, 3.5 }, marbles[3].RawValue);
                Assert.Equal(NotificationKind.OnError, marbles[20].Kind);
                Assert.Contains("boom", (string)marbles[20].RawValue);
            }
        }

        [Fact]
        public void InitializeWithOptionsPingsAndThenSends()
        {
            var service = new RecordingService();
            using (service.Open())
            {
                var proxy = new ProfileWcfQueuedProxy();
                // With Sync, Initialize returns after the ping, so the count is 1 at once; with
                // None the ping comes later, hence the spin wait.
                proxy.Initialize(ProfilePluginsInitOptions.Sync);
                Assert.Equal(1, service.Pings);
                proxy.Initialize(ProfilePluginsInitOptions.None);
                Assert.True(SpinWait.SpinUntil(() => service.Pings == 2, 5000));

                proxy.Send(new MarbleBase { Name = "after init" });
                int batches;
                Assert.Equal("after init", Receive(service, 1, out batches).Single().Name);
            }
        }

        [Fact]
        public void AFailedPingOrSendIsLoggedAndLaterBatchesStillGo()
        {
            var proxy = new ProfileWcfQueuedProxy();
            var service = new RecordingService();
            // The first ping reaches the open host; the host is closed before the second
            // Initialize, so that ping fails and is logged as a warning.
            using (service.Open())
                proxy.Initialize(ProfilePluginsInitOptions.Sync);
            proxy.Initialize(ProfilePluginsInitOptions.Sync);
            Assert.True(RecordingListener.Logged(TraceEventType.Warning, "ProfileWcfQueuedProxy has failed"));

            int batches;
            // After the failed ping, the proxy still delivers once the host is reopened at the
            // same address.
            using (service.Open())
            {
                proxy.Send(new MarbleBase { Name = "later" });
                Assert.Equal("later", Receive(service, 1, out batches).Single().Name);
            }
            // Sent while no host listens, so the batch fails and is logged as an error; the next
            // block shows delivery resumes.
            proxy.Send(new MarbleBase { Name = "unreached" });
            Assert.True(RecordingListener.Logged(TraceEventType.Error, "ProfileWcfQueuedProxy:"));
            using (service.Open())
            {
                proxy.Send(new MarbleBase { Name = "again" });
                Assert.Equal("again", Receive(service, 1, out batches).Single().Name);
            }
        }

        [Fact]
        public void AFailedSendIsLoggedAndLaterBatchesStillGo()
        {
            var service = new RecordingService();
            int batches;
            using (service.Open())
            {
                // The queued proxy goes through ProfileSettings here, so its send failures appear
                // as log entries.
                ProfileSettings.Initialize(new ProfileWcfQueuedProxy()).Wait();
                // RecordingService throws a FaultException for a marble named reject, and that
                // error is expected in the log.
                ProfileSettings.Send(new MarbleBase { Name = "reject" });
                Assert.True(RecordingListener.Logged(TraceEventType.Error, "FaultException"));

                ProfileSettings.Send(new MarbleBase { Name = "later" });
                Assert.Equal("later", Receive(service, 1, out batches).Single().Name);
            }
            // Waits up to five seconds for at least count error entries starting with the given
            // name; each unreached send below must raise the count by one.
            Func<int, bool> errors = count => SpinWait.SpinUntil(() => RecordingListener.Events.Count(e => e.Item1 == TraceEventType.Error && e.Item3.StartsWith("ProfileWcfDiscoveryProxy:")) >= count, 5000);
            ProfileSettings.Send(new MarbleBase { Name = "unreached" });
            Assert.True(errors(2));
            ProfileSettings.Send(new MarbleBase { Name = "unreached" });
            Assert.True(errors(3));
            using (service.Open())
            {
                // Reopening shows that a proxy whose sends failed still delivers the next batch.
                ProfileSettings.Send(new MarbleBase { Name = "again" });
                Assert.Equal("again", Receive(service, 1, out batches).Single().Name);
            }
        }
    }
}
