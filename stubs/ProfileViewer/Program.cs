// Stand-in for the viewer, a WPF program that is not here: it hosts IProfileServiceAdapter on
// net.tcp://localhost:8731/ProfileViewer and prints each ping and each marble it receives; it
// answers the discovery probes sent to net.tcp://localhost:8732/ProfileViewer/Probe with that address.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reactive.Contrib;
using System.Reactive.Contrib.Profile.Contracts;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;

namespace ProfileViewer
{
    [ServiceContract]
    interface IProbeResponder
    {
        [OperationContract(Action = "*", ReplyAction = "*")]
        Message Probe(Message probe);
    }

    class Viewer : IProfileServiceAdapter, IProbeResponder
    {
        const string DISCOVERY = "http://docs.oasis-open.org/ws-dd/ns/discovery/2009/01";

        /// <summary>
        /// Answers every probe by hand: Mono's discovery service does not, and its DiscoveryClient
        /// cannot read a ProbeMatch that carries a Types element, so this one has none.
        /// </summary>
        public Message Probe(Message probe)
        {
            string matches = "<ProbeMatches xmlns='" + DISCOVERY + "'><ProbeMatch>"
                + "<EndpointReference xmlns='http://www.w3.org/2005/08/addressing'><Address>" + Program.ADDRESS + "</Address></EndpointReference>"
                + "<MetadataVersion>1</MetadataVersion></ProbeMatch></ProbeMatches>";
            Message reply = Message.CreateMessage(probe.Version, DISCOVERY + "/ProbeMatches", XmlReader.Create(new StringReader(matches)));
            reply.Headers.RelatesTo = probe.Headers.MessageId;
            return reply;
        }

        public void Send(MarbleBase[] item)
        {
            Console.WriteLine("batch of {0}:", item.Length);
            foreach (MarbleBase marble in item)
            {
                object value = marble.RawValue;
                var list = value as IList;
                if (list != null)
                    value = "[" + string.Join(", ", list.Cast<object>()) + "]";
                Console.WriteLine("  {0} {1} {2} at {3}", marble.Name, marble.Kind, value, marble.Offset);
            }
        }

        public void Ping()
        {
            Console.WriteLine("ping");
        }
    }

    static class Program
    {
        internal const string ADDRESS = "net.tcp://localhost:8731/ProfileViewer";
        const string PROBE_ADDRESS = "net.tcp://localhost:8732/ProfileViewer/Probe";

        static void Main()
        {
            var host = new ServiceHost(typeof(Viewer));
            host.AddServiceEndpoint(typeof(IProfileServiceAdapter), new NetTcpBinding(SecurityMode.None), ADDRESS);
            host.AddServiceEndpoint(typeof(IProbeResponder), new NetTcpBinding(SecurityMode.None), PROBE_ADDRESS);
            host.Open();
            Console.WriteLine("Profile viewer listening on {0}; stop it with Ctrl+C.", ADDRESS);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
