// Stand-in for the viewer, a WPF program that is not here: it hosts IProfileServiceAdapter on
// net.tcp://localhost:8731/ProfileViewer and prints each ping and each marble it receives.
using System;
using System.Collections;
using System.Linq;
using System.Reactive.Contrib;
using System.Reactive.Contrib.Profile.Contracts;
using System.ServiceModel;
using System.Threading;

namespace ProfileViewer
{
    class Viewer : IProfileServiceAdapter
    {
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
        const string ADDRESS = "net.tcp://localhost:8731/ProfileViewer";

        static void Main()
        {
            var host = new ServiceHost(typeof(Viewer));
            host.AddServiceEndpoint(typeof(IProfileServiceAdapter), new NetTcpBinding(SecurityMode.None), ADDRESS);
            host.Open();
            Console.WriteLine("Profile viewer listening on {0}; stop it with Ctrl+C.", ADDRESS);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
