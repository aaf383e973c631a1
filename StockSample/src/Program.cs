/*
 * Produces a random-walk price stream, pairs consecutive prices, profiles the stream as "Stock"
 * once profiling setup finishes, and prints one dot per pair from the main thread.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Contrib.Profiling;
using System.Reactive.Contrib.Profiling.Contracts;
using System.Reactive.Contrib.Profiling.Proxies;
using System.Collections.Concurrent;

namespace Privero.Samples
{
    class Program
    {
        static void Main(string[] args)
        {
            var bc = new BlockingCollection<string>();

            var t = ProfileSettings.Initialize(new[] { 
                ProfileWcfDiscoveryProxy.Create () 
            });

            // Blocks until profiling setup completes so that the subscription below is profiled
            // from its first value.
            t.Wait();

            var token = StockProvider()
                .Buffer(2, 1)
                .Profile("Stock")
                .Subscribe(i => bc.Add(".")
            );

            // Blocks the main thread, printing items as the subscription adds them.
            foreach (var item in bc.GetConsumingEnumerable())
            {
                Console.Write(item);
            }
            GC.KeepAlive(token);
        }

        public static IObservable<double> StockProvider()
        {
            var rnd = new Random();
            // Starts at 100 and steps every 10 ms, stopping once the price reaches 0 or below.
            return
                Observable.Generate(
                        100.0d,
                        i => i > 0,
                        i => i + rnd.NextDouble() - 0.5, // randomly add/substract up to 0.5
                        i => i,
                        i => TimeSpan.FromSeconds(0.01));
        }
    }
}
