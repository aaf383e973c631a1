/*
 * Finds profile viewers with a managed WS-Discovery probe, keeps a channel to each one that
 * answers a Ping, and forwards every marble to all of them. Initialize must run before Send,
 * because until then _services is empty and Send does nothing. Each call to Initialize replaces
 * the whole set, so viewers that stop answering are dropped. Its return text lists the answering
 * addresses one per line, or else a message naming the probe address.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Contrib.Profile.Contracts;
using System.Reactive.Contrib.Profiling.Properties;
using System.ServiceModel;
using System.ServiceModel.Discovery;

namespace System.Reactive.Contrib.Profiling.Proxies
{
    /// <summary>
    /// Finds the viewers by a WS-Discovery probe sent to the address of the DiscoveryProbeAddress
    /// setting, and sends each marble to every viewer found.
    /// </summary>
    public class ProfileWcfDiscoveryProxy : IProfileProxy
    {
        /// <summary>
        /// Starts as an empty array rather than null, so Send loops zero times before Initialize
        /// has run.
        /// </summary>
        private IProfileServiceAdapter[] _services = new IProfileServiceAdapter[0];

        public static ProfileWcfDiscoveryProxy Create()
        {
            return new ProfileWcfDiscoveryProxy();
        }

        public string Kind
        {
            get { return "WcfDiscovery"; }
        }

        public bool IsAsync
        {
            get { return false; }
        }

        public string Initialize()
        {
            var services = new List<IProfileServiceAdapter>();
            var answered = new List<EndpointAddress>();
            foreach (EndpointAddress address in Find())
            {
                var service = ChannelFactory<IProfileServiceAdapter>.CreateChannel(new NetTcpBinding(SecurityMode.None), address);
                try
                {
                    // A viewer whose Ping throws is logged and left out, and the remaining
                    // addresses are still tried.
                    service.Ping();
                    services.Add(service);
                    answered.Add(address);
                }
                catch (Exception err)
                {
                    TraceSourceProfileHelper.Warn("ProfileWcfDiscoveryProxy: {0} does not answer: {1}", address, err.Message);
                }
            }
            _services = services.ToArray();
            if (answered.Count > 0)
                return string.Join(Environment.NewLine, answered);
            // Reached when the probe failed, found nothing, or no viewer answered. The message is
            // both traced and returned as the init text.
            string none = "No profile viewer answered the probe sent to " + Settings.Default.DiscoveryProbeAddress;
            TraceSourceProfileHelper.Warn("ProfileWcfDiscoveryProxy: {0}", none);
            return none;
        }

        private static IEnumerable<EndpointAddress> Find()
        {
            var client = new DiscoveryClient(new DiscoveryEndpoint(DiscoveryVersion.WSDiscovery11, ServiceDiscoveryMode.Managed,
                new NetTcpBinding(SecurityMode.None), new EndpointAddress(Settings.Default.DiscoveryProbeAddress)));
            try
            {
                // ToList reads the addresses into a list before the client is closed.
                var found = client.Find(new FindCriteria(typeof(IProfileServiceAdapter))).Endpoints.Select(endpoint => endpoint.Address).ToList();
                client.Close();
                return found;
            }
            catch (Exception err)
            {
                TraceSourceProfileHelper.Warn("ProfileWcfDiscoveryProxy: the probe failed: {0}", err.Message);
                // A failed probe gives no addresses, so Initialize reports that no viewer answered
                // instead of throwing.
                return new EndpointAddress[0];
            }
        }

        public void Send(MarbleBase item)
        {
            // Each marble is sent to every viewer in turn as a one-element batch. An exception
            // from one viewer stops delivery to the viewers after it and reaches the caller.
            foreach (IProfileServiceAdapter service in _services)
                service.Send(new[] { item });
        }
    }
}
