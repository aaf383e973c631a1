/*
 * Never picks a template for a marble diagram: it always returns null. The call is used only to
 * set the diagram named "Stock" to a height of 70.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Reactive.Contrib.Monitoring.Contracts;
using System.Reactive.Contrib.Monitoring.UI.Contracts;


namespace Privero.Samples
{
    public class MarbleDiagramTemplateSelectorPlugin : IMarbleDiagramTemplateSelectorPlugin
    {
        public DataTemplate SelectTemplate(IMarbleDiagramContext marbleDiagram, FrameworkElement element)
        {
            DataTemplate result = null;

            // The name must match exactly and is case-sensitive; any other diagram is left
            // untouched.
            if (marbleDiagram.Name == "Stock")
            {
                marbleDiagram.Height = 70;
            }
            return result;
        }

        public string Name
        {
            // Uses the runtime type, so a subclass reports its own name.
            get { return GetType().Name; }
        }
    }
}
