// Stand-in for the RegionManager.RegionName attached property of Prism 6's Prism.Wpf (Prism is not served).
// Set on a ContentControl in XAML (xmlns:prism="http://prismlibrary.com/"), it hosts the region of that name of the
// IRegionManager that ServiceLocator.Current gives (the one the bootstrapper exports) and shows its active view.
extern alias PrismCore;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.Practices.ServiceLocation;
using IRegionManager = PrismCore::Prism.Regions.IRegionManager;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Wpf.Regions")]

namespace Prism.Wpf.Regions
{
    public static class RegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static void SetRegionName(DependencyObject regionTarget, string regionName)
        {
            regionTarget.SetValue(RegionNameProperty, regionName);
        }

        public static string GetRegionName(DependencyObject regionTarget)
        {
            return (string)regionTarget.GetValue(RegionNameProperty);
        }

        private static void OnRegionNameChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var host = target as ContentControl;
            if (host == null)
            {
                throw new InvalidOperationException("RegionManager.RegionName can only be set on a ContentControl.");
            }

            var region = ServiceLocator.Current.GetInstance<IRegionManager>().Regions[(string)e.NewValue];
            Action show = () => host.Content = region.ActiveViews.FirstOrDefault();
            region.ActiveViews.CollectionChanged += (sender, args) =>
            {
                if (host.Dispatcher.CheckAccess())
                {
                    show();
                }
                else
                {
                    host.Dispatcher.Invoke(show);
                }
            };
            show();
        }
    }
}
