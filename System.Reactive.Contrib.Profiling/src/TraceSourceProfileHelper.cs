/*
 * Writes formatted messages at information, warning or error level to the TraceSource named
 * Rx.Contrib.Profile, so output goes wherever listeners for that source are configured.
 */
using System.Diagnostics;
using System.Threading;

namespace System.Reactive.Contrib.Profiling
{
    public static class TraceSourceProfileHelper
    {
        private const string TRACE_NAME = "Rx.Contrib.Profile";
        private static int _id = 0;
        private static readonly TraceSource _trace = new TraceSource(TRACE_NAME);
        public static void Info(string format, params object[] args)
        {
            // Interlocked gives every message, across all three levels and threads, a distinct
            // increasing event id.
            int id = Interlocked.Increment(ref _id);
            // string.Format throws FormatException if format refers to an argument that args does
            // not supply.
            string info = string.Format(format, args);
            _trace.TraceData(TraceEventType.Information, id, info + Environment.NewLine);
        }

        public static void Warn(string format, params object[] args)
        {
            int id = Interlocked.Increment(ref _id);
            string info = string.Format(format, args);
            _trace.TraceData(TraceEventType.Warning, id, info + Environment.NewLine);
        }

        public static void Error(string format, params object[] args)
        {
            int id = Interlocked.Increment(ref _id);
            string info = string.Format(format, args);
            _trace.TraceData(TraceEventType.Error, id, info + Environment.NewLine);
        }
    }
}
