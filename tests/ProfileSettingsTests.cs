/*
 * Tests ProfileSettings through FakeProxy instances: the order of load info and of sends, filters,
 * the warning when no proxy is set, and the Profile operator with its Enable switch. They also
 * cover the shared stopwatch and the trace helper's levels. Most tests call Initialize first with
 * their own proxies, and failures are checked through RecordingListener events rather than
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Contrib;
using System.Reactive.Contrib.Profiling;
using System.Reactive.Linq;
using System.Threading;
using Xunit;

namespace Profiling.Tests
{
    public class ProfileSettingsTests
    {
        [Fact]
        public void LoadInfoKeepsTheCallersOrderAndAsyncProxiesGetMarblesFirst()
        {
            var sent = new List<string>();
            // The task's result holds one info per proxy; a proxy whose Initialize throws is still
            // listed, with Succeed false, and its exception text appears in FormatProxiesInfo.
            var infos = ProfileSettings.Initialize(
                new FakeProxy { Kind = "sync", Sent = sent },
                new FakeProxy { Kind = "failing", Fails = true },
                new FakeProxy { Kind = "async", IsAsync = true, Sent = sent }).Result;

            Assert.Equal(new[] { "sync", "failing", "async" }, infos.Select(info => info.Kind));
            Assert.Equal(new[] { true, false, true }, infos.Select(info => info.Succeed));
            string text = ProfileSettings.FormatProxiesInfo(infos);
            Assert.Contains("sync loaded", text);
            Assert.Contains("failing cannot load", text);

            ProfileSettings.Send(new MarbleBase { Name = "m" });
            // The async proxy was passed last but gets the marble first; the failing proxy's throw
            // does not stop the sync one and is logged as an error instead.
            Assert.Equal(new[] { "async:m", "sync:m" }, sent);
            Assert.True(RecordingListener.Logged(TraceEventType.Error, "failing cannot send"));
        }

        [Fact]
        public void EveryFilterMustAcceptAMarbleUntilTheyAreCleared()
        {
            var sent = new List<string>();
            ProfileSettings.Initialize(new FakeProxy { Kind = "a", Sent = sent }, new FakeProxy { Kind = "b", Sent = sent }).Wait();
            // Each filter receives the marble and the proxy's Kind, and a marble goes to a proxy
            // only if all of them accept: x reaches only a, y reaches neither, and after
            // ClearFilters z reaches both.
            ProfileSettings.AddFilter((marble, kind) => kind == "a");
            ProfileSettings.AddFilter((marble, kind) => marble.Name == "x");

            ProfileSettings.Send(new MarbleBase { Name = "x" });
            ProfileSettings.Send(new MarbleBase { Name = "y" });
            ProfileSettings.ClearFilters();
            ProfileSettings.Send(new MarbleBase { Name = "z" });

            Assert.Equal(new[] { "a:x", "a:z", "b:z" }, sent);
        }

        [Fact]
        public void SendWithoutProxiesWarns()
        {
            ProfileSettings.Initialize().Wait();
            ProfileSettings.Send(new MarbleBase());
            // The warning is the only sign of a marble sent with no proxies, because Send itself
            // does not throw.
            Assert.True(RecordingListener.Logged(TraceEventType.Warning, "No proxy found"));
        }

        [Fact]
        public void ProfileSendsEachNotificationAsAMarbleWhileEnabled()
        {
            var proxy = new FakeProxy();
            ProfileSettings.Initialize(proxy).Wait();
            var error = new InvalidOperationException("boom");

            // Range gives two OnNext marbles and one OnCompleted marble; the completion's RawValue
            // is null, which prints as empty text in the expected list.
            Assert.Equal(new[] { 1, 2 }, Observable.Range(1, 2).Profile("ok").ToEnumerable());
            // The error passes through unchanged, so Wait rethrows the same exception object after
            // its OnError marble is sent.
            Assert.Same(error, Assert.Throws<InvalidOperationException>(() => Observable.Throw<int>(error).Profile("bad").Wait()));
            // Enable is static, so it is set back to true for later tests.
            ProfileSettings.Enable = false;
            Observable.Return(3).Profile("off").Wait();
            ProfileSettings.Enable = true;

            // The off stream leaves no marble, and the OnError RawValue is the exception itself,
            // so its ToString ends the last entry.
            Assert.Equal(new[] { "ok OnNext 1", "ok OnNext 2", "ok OnCompleted ", "bad OnError " + error },
                proxy.Marbles.Select(marble => marble.Name + " " + marble.Kind + " " + marble.RawValue));
        }

        [Fact]
        public void StopwatchesOfAllThreadsShareOneTimeline()
        {
            TimeSpan first = SafeStopwatch.Elapsed();
            Thread.Sleep(50);
            TimeSpan later = TimeSpan.Zero;
            // The second thread's reading must continue the first thread's timeline: after a 50 ms
            // sleep the gap must be at least 40 ms, which leaves room for timer granularity.
            var thread = new Thread(() => later = SafeStopwatch.Elapsed());
            thread.Start();
            thread.Join();
            Assert.True(later - first >= TimeSpan.FromMilliseconds(40), first + " then " + later);
        }

        [Fact]
        public void TraceHelperWritesEachLevelWithARisingId()
        {
            TraceSourceProfileHelper.Info("info {0}", 1);
            TraceSourceProfileHelper.Warn("warn {0}", 2);
            TraceSourceProfileHelper.Error("error {0}", 3);

            // Matching on trimmed text picks out this test's three entries from everything
            // recorded so far.
            var events = RecordingListener.Events.Where(e => new[] { "info 1", "warn 2", "error 3" }.Contains(e.Item3.Trim())).ToList();
            Assert.Equal(new[] { TraceEventType.Information, TraceEventType.Warning, TraceEventType.Error }, events.Select(e => e.Item1).ToArray());
            // Ids rise with each call, so their order confirms the order of the three calls.
            Assert.True(events[0].Item2 < events[1].Item2 && events[1].Item2 < events[2].Item2);
        }
    }
}
