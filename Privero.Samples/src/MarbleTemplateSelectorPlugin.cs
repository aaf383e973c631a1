/*
 * Picks a data template for a single marble. Only marbles named "Stock" whose raw value is a list
 * of doubles get one, chosen by whether the first two prices rise. Every other marble gets null.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Reactive.Contrib.Monitoring.Contracts;
using System.Reactive.Contrib.Monitoring.UI.Contracts;
using System.Collections.Generic;
using System.Reactive.Contrib;
using System.Diagnostics;

namespace Privero.Samples
{
    public class MarbleTemplateSelectorPlugin : IMarbleTemplateSelectorPlugin
    {
        public DataTemplate SelectTemplate(MarbleBase item, FrameworkElement element)
        {
            DataTemplate result = null;
            if (item.Name == "Stock")
            {
                // The as-cast gives null for any other value type, which sends control to the
                // trace branch.
                IList<double> stock = item.RawValue as IList<double>;
                // FindResource searches upward from element and throws if a key is missing, so
                // both templates must be in that scope.
                if (stock != null)
                {
                    // A rise from stock[0] to stock[1], e.g. 10 to 12, picks the up template;
                    // equal prices, or a single price, pick down.
                    if (stock.Count > 1 && stock[0] < stock[1])
                        result = element.FindResource("StockUpTemplate") as DataTemplate;
                    else
                        result = element.FindResource("StockDownTemplate") as DataTemplate;
                }
                else
                {
                    // The null-conditional stops a null raw value from throwing here.
                    Trace.WriteLine(item.RawValue?.GetType().Name);
                }
            }
            return result;
        }

        public string Name
        {
            get { return GetType().Name; }
        }
    }
}
