// Stand-in for the plug-in contracts of the viewer, a WPF program that is not here and that loads
// the plug-ins: only what the plug-ins of 004 implement and call.
using System.ComponentModel.Composition;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

namespace System.Reactive.Contrib.Monitoring.Contracts
{
    public interface IMarbleDiagramContext
    {
        string Name { get; }
        double Height { get; set; }
    }
}

namespace System.Reactive.Contrib.Monitoring.UI.Contracts
{
    using System.Reactive.Contrib.Monitoring.Contracts;

    [InheritedExport]
    public interface ILoadResourcesPlugin
    {
        ResourceDictionary[] GetResources();
    }

    [InheritedExport]
    public interface IMarbleDiagramTemplateSelectorPlugin
    {
        string Name { get; }
        DataTemplate SelectTemplate(IMarbleDiagramContext marbleDiagram, FrameworkElement element);
    }

    [InheritedExport]
    public interface IMarbleTemplateSelectorPlugin
    {
        string Name { get; }
        DataTemplate SelectTemplate(MarbleBase item, FrameworkElement element);
    }

    public static class UIPluginHelper
    {
        /// <returns>The name of the calling method's assembly.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetAssemblyName()
        {
            return Assembly.GetCallingAssembly().GetName().Name;
        }

        /// <returns>The pack URI of a file compiled into that assembly.</returns>
        public static Uri GetResourceUri(string assemblyName, string file)
        {
            return new Uri("pack://application:,,,/" + assemblyName + ";component/" + file);
        }
    }
}
