/*
 * Measures time since class initialization using a per-thread Stopwatch anchored to the UTC time
 * that thread first called Elapsed.
 */
using System.Diagnostics;
using System.Threading;

namespace System.Reactive.Contrib.Profiling
{
    public static class SafeStopwatch
    {
        private static DateTimeOffset _baseTime = DateTimeOffset.UtcNow;
        private static readonly ThreadLocal<Tuple<Stopwatch, DateTimeOffset>> _stopwatch = new ThreadLocal<Tuple<Stopwatch, DateTimeOffset>>(() => Tuple.Create(Stopwatch.StartNew(), DateTimeOffset.UtcNow));
        public static TimeSpan Elapsed()
        {
            Stopwatch stopwatch = _stopwatch.Value.Item1;
            DateTimeOffset dateTimeOffset = _stopwatch.Value.Item2;
            // For example, a thread first used 2 s after _baseTime whose stopwatch now reads 0.5 s
            // yields 2.5 s.
            return dateTimeOffset - _baseTime + stopwatch.Elapsed;
        }
    }
}
