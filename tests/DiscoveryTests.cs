/*
 * Runs ProfileViewer.exe under mono as a child process and feeds each printed line into a queue.
 * The first test checks that a discovery proxy finds the viewer, pings it and delivers a marble.
 * The second checks the message and the warning when no viewer answers.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Contrib;
using System.Reactive.Contrib.Profiling.Proxies;
using Xunit;

namespace Profiling.Tests
{
    public class DiscoveryTests
    {
        /// <summary>
        /// Takes lines, waiting up to ten seconds for each, until one contains the text; lines
        /// before it are dropped, so the next wait sees only later output.
        /// </summary>
        static void WaitFor(BlockingCollection<string> lines, string text)
        {
            string line;
            do
                Assert.True(lines.TryTake(out line, 10000), "the viewer did not print " + text);
            while (!line.Contains(text));
        }

        [Fact]
        public void FindsTheStandInViewerAndSendsItMarbles()
        {
            var lines = new BlockingCollection<string>();
            var viewer = Process.Start(new ProcessStartInfo("mono", "ProfileViewer.exe")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            });
            // Data is null when the output closes; the empty string keeps null out of the queue.
            viewer.OutputDataReceived += (sender, e) => lines.Add(e.Data ?? "");
            viewer.BeginOutputReadLine();
            try
            {
                WaitFor(lines, "listening");
                var proxy = ProfileWcfDiscoveryProxy.Create();
                // Initialize is expected to return the address from the viewer's probe answer, and
                // the viewer prints ping once it is reached.
                Assert.Equal("net.tcp://localhost:8731/ProfileViewer", proxy.Initialize());
                WaitFor(lines, "ping");

                proxy.Send(new MarbleBase { Name = "Found", Kind = NotificationKind.OnNext, RawValue = 4.5 });
                WaitFor(lines, "Found OnNext 4.5");
            }
            finally
            {
                // Runs even when an assertion fails, so no viewer process outlives the test.
                viewer.Kill();
            }
        }

        [Fact]
        public void SaysSoWhenNoViewerAnswers()
        {
            Assert.StartsWith("No profile viewer answered", ProfileWcfDiscoveryProxy.Create().Initialize());
            Assert.True(RecordingListener.Logged(TraceEventType.Warning, "No profile viewer answered"));
        }
    }
}
