/*
 * Hands the UI host one resource dictionary, loaded from CustomMarble.xaml in this assembly. The
 * URI comes from UIPluginHelper and is built from an assembly name that is read once per plugin
 * instance.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Reactive.Contrib.Monitoring.Contracts;
using System.Reactive.Contrib.Monitoring.UI.Contracts;


namespace Privero.Samples
{
    public class LoadResourcesPlugin : ILoadResourcesPlugin
    {
        private readonly string ASSEMBLY_NAME = UIPluginHelper.GetAssemblyName();
        public ResourceDictionary[] GetResources()
        {
            Uri uri = UIPluginHelper.GetResourceUri(ASSEMBLY_NAME, "CustomMarble.xaml");
            ResourceDictionary dic = new ResourceDictionary();
            dic.Source = uri;
            // The dictionary's content comes from its Source URI.
            return new ResourceDictionary[] { dic };
        }
    }
}
