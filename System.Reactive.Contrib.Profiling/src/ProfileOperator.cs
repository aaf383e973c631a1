using System.Reactive.Linq;

namespace System.Reactive.Contrib.Profiling
{
    public static class ProfileOperator
    {
        /// <summary>
        /// Passes every notification on unchanged; while ProfileSettings.Enable is true, each one
        /// also goes to ProfileSettings.Send as a marble with this name.
        /// </summary>
        public static IObservable<T> Profile<T>(this IObservable<T> source, string name)
        {
            return source.Do(
                value => Send(name, NotificationKind.OnNext, value),
                error => Send(name, NotificationKind.OnError, error),
                () => Send(name, NotificationKind.OnCompleted, null));
        }

        private static void Send(string name, NotificationKind kind, object value)
        {
            if (ProfileSettings.Enable)
                ProfileSettings.Send(new MarbleBase { Name = name, Kind = kind, RawValue = value, Offset = SafeStopwatch.Elapsed() });
        }
    }
}
