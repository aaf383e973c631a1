/*
 * Holds the process-wide profiling setup: the proxy list set by Initialize, an enable flag and a
 * queue of filters. Send walks the proxies, asks every filter whether the item may go to that
 * proxy's kind, and forwards it. Any exception is logged through TraceSourceProfileHelper instead
 * of thrown. Until Initialize has run, Send only logs a warning and delivers nothing.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Contrib.Profiling.Contracts;
using System.Text;
using System.Threading.Tasks;

namespace System.Reactive.Contrib.Profiling
{
    public static class ProfileSettings
    {
        private static readonly object _sync = new object();
        private static volatile bool _enable = true;
        private static ConcurrentQueue<Func<MarbleBase, string, bool>> _filters = new ConcurrentQueue<Func<MarbleBase, string, bool>>();

        public static Task<ProfileProxyLoadInfo[]> Initialize(params IProfileProxy[] proxies)
        {
            return InitProxies(proxies);
        }

        private static Task<ProfileProxyLoadInfo[]> InitProxies(IProfileProxy[] injectedProxies)
        {
            lock (_sync)
            {
                // Async proxies come first because true sorts above false; the sort is stable, so
                // proxies keep their given order within each group.
                Proxies = injectedProxies.OrderByDescending(p => p.IsAsync).ToArray();
            }
            // Proxies are initialized on a background task, and the returned infos follow the
            // order passed in, not the sorted order.
            return Task.Factory.StartNew(() =>
            {
                var infos = new List<ProfileProxyLoadInfo>();
                foreach (IProfileProxy injectedProxy in injectedProxies)
                {
                    var info = new ProfileProxyLoadInfo(injectedProxy.Kind);
                    infos.Add(info);
                    // A failing Initialize is recorded in Error and does not stop the remaining
                    // proxies from being initialized.
                    try
                    {
                        info.InitInfo = injectedProxy.Initialize();
                    }
                    catch (Exception exc)
                    {
                        info.Error = exc;
                    }
                }
                return infos.ToArray();
            });
        }

        public static bool Enable
        {
            get
            {
                return _enable;
            }
            set
            {
                _enable = value;
            }
        }

        public static void AddFilter(Func<MarbleBase, string, bool> filter)
        {
            _filters.Enqueue(filter);
        }

        public static void ClearFilters()
        {
            // Swaps in a new empty queue instead of draining the old one.
            _filters = new ConcurrentQueue<Func<MarbleBase, string, bool>>();
        }

        internal static bool Filter(MarbleBase item, string kind)
        {
            // A proxy receives the item only if every filter returns true for the item and that
            // proxy's kind; with no filters everything passes.
            return !_filters.Any() || _filters.All(filter => filter(item, kind));
        }

        private static IProfileProxy[] Proxies { get; set; }

        public static void Send(MarbleBase item)
        {
            if (Proxies == null || !Proxies.Any())
            {
                TraceSourceProfileHelper.Warn("ProfileOperator: No proxy found");
                return;
            }
            foreach (IProfileProxy proxy in Proxies)
            {
                // Exceptions from a filter or a proxy are logged and the loop moves on to the next
                // proxy.
                try
                {
                    string kind = proxy.Kind;
                    if (!Filter(item, kind))
                        continue;
                    proxy.Send(item);
                }
                catch (Exception exc)
                {
                    TraceSourceProfileHelper.Error("ProfileOperator: {0}", exc);
                }
            }
        }

        public static string FormatProxiesInfo(params ProfileProxyLoadInfo[] infos)
        {
            var info = new StringBuilder(infos.Length * 100);
            info.AppendLine("Loaded Proxies:");
            foreach (ProfileProxyLoadInfo proxyLoadInfo in infos)
            {
                info.AppendFormat("\t{0}, loaded = {1}\r\n", proxyLoadInfo.Kind, proxyLoadInfo.Succeed);
                if (!string.IsNullOrWhiteSpace(proxyLoadInfo.InitInfo))
                    info.AppendFormat("\t{0}\r\n", proxyLoadInfo.InitInfo.Replace("\n", "\n\t\t"));
                if (proxyLoadInfo.Error != null)
                    info.AppendFormat("\t{0}\r\n", proxyLoadInfo.Error);
            }
            return info.ToString();
        }
    }
}
