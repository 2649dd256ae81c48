// Stand-in for Prism 6's navigation contracts (Prism.Regions, part of Prism.Wpf; Prism is not served).
using System;

namespace Prism.Regions
{
    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);

        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IRegionMemberLifetime
    {
        bool KeepAlive { get; }
    }

    public class NavigationContext
    {
        public NavigationContext(IRegionNavigationService navigationService, Uri uri)
        {
            NavigationService = navigationService;
            Uri = uri;
        }

        public IRegionNavigationService NavigationService { get; }

        public Uri Uri { get; }
    }
}

namespace Prism.Regions
{
    using System.Collections.Generic;
    using System.Collections.Specialized;

    /// <summary>The views of a region, in the order they were added; raises CollectionChanged when they change.</summary>
    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
        bool Contains(object value);
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        IRegionManager CreateRegionManager();

        void RequestNavigate(string regionName, Uri source);
    }

    public interface IRegionCollection : IEnumerable<IRegion>
    {
        IRegion this[string regionName] { get; }
    }

    public interface IRegion
    {
        string Name { get; set; }

        IViewsCollection Views { get; }

        IViewsCollection ActiveViews { get; }

        IRegionManager RegionManager { get; set; }

        IRegionNavigationService NavigationService { get; }

        IRegionManager Add(object view);

        IRegionManager Add(object view, string viewName, bool createRegionManagerScope);

        void Activate(object view);

        void Deactivate(object view);

        void RequestNavigate(Uri target);
    }

    public interface IRegionNavigationService
    {
        IRegion Region { get; }

        IRegionNavigationJournal Journal { get; }

        void RequestNavigate(Uri target);
    }

    public interface IRegionNavigationJournal
    {
        bool CanGoBack { get; }

        void GoBack();
    }
}
