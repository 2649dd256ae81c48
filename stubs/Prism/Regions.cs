// Stand-in for Prism 6's region implementation (Prism.Regions in Prism.Wpf; Prism is not served), kept free of WPF
// so that view models composed under Mono can import IRegionManager. A region holds views and shows one active
// view at a time (as a ContentControl host does); Prism.Wpf's RegionManager.RegionName attached property puts the
// active view on screen. RequestNavigate finds a view already in the region by its ToString() text or type name,
// activates it, records it in the region's journal and calls INavigationAware on the view and on its view model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace Prism.Regions
{
    public class RegionManager : IRegionManager
    {
        public RegionManager()
        {
            Regions = new RegionCollection(this);
        }

        public IRegionCollection Regions { get; }

        public IRegionManager CreateRegionManager()
        {
            return new RegionManager();
        }

        public void RequestNavigate(string regionName, Uri source)
        {
            Regions[regionName].RequestNavigate(source);
        }
    }

    /// <summary>
    /// The regions of a region manager by name. A region is created on first use of its name: modules fill regions
    /// (e.g. SettingsContentRegion, the result regions) before the views that host them are created.
    /// </summary>
    public class RegionCollection : IRegionCollection
    {
        private readonly Dictionary<string, IRegion> regions = new Dictionary<string, IRegion>();
        private readonly IRegionManager regionManager;

        public RegionCollection(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }

        public IRegion this[string regionName]
        {
            get
            {
                lock (regions)
                {
                    if (!regions.TryGetValue(regionName, out var region))
                    {
                        region = new Region { Name = regionName, RegionManager = regionManager };
                        regions.Add(regionName, region);
                    }

                    return region;
                }
            }
        }

        public IEnumerator<IRegion> GetEnumerator()
        {
            lock (regions)
            {
                return regions.Values.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ViewsCollection : IViewsCollection
    {
        private readonly List<object> items = new List<object>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public bool Contains(object value)
        {
            lock (items)
            {
                return items.Contains(value);
            }
        }

        internal void Add(object item)
        {
            int index;
            lock (items)
            {
                index = items.Count;
                items.Add(item);
            }

            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        internal bool Remove(object item)
        {
            int index;
            lock (items)
            {
                index = items.IndexOf(item);
                if (index < 0)
                {
                    return false;
                }

                items.RemoveAt(index);
            }

            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            return true;
        }

        public IEnumerator<object> GetEnumerator()
        {
            lock (items)
            {
                return items.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A region with at most one active view. The first view added becomes active while none is.</summary>
    public class Region : IRegion
    {
        private readonly ViewsCollection views = new ViewsCollection();
        private readonly ViewsCollection activeViews = new ViewsCollection();

        public Region()
        {
            NavigationService = new RegionNavigationService(this);
        }

        public string Name { get; set; }

        public IViewsCollection Views => views;

        public IViewsCollection ActiveViews => activeViews;

        public IRegionManager RegionManager { get; set; }

        public IRegionNavigationService NavigationService { get; }

        public IRegionManager Add(object view)
        {
            return Add(view, null, false);
        }

        /// <summary>Adds a view; with createRegionManagerScope the view gets a region manager of its own, which is returned.</summary>
        public IRegionManager Add(object view, string viewName, bool createRegionManagerScope)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            if (views.Contains(view))
            {
                throw new InvalidOperationException("The view is already in region '" + Name + "'.");
            }

            var manager = createRegionManagerScope ? RegionManager.CreateRegionManager() : RegionManager;
            views.Add(view);
            if (!activeViews.Any())
            {
                Activate(view);
            }

            return manager;
        }

        public void Activate(object view)
        {
            if (!views.Contains(view))
            {
                throw new ArgumentException("The view is not in region '" + Name + "'.", nameof(view));
            }

            if (activeViews.Contains(view))
            {
                return;
            }

            foreach (var active in activeViews.ToList())
            {
                Deactivate(active);
            }

            activeViews.Add(view);
        }

        /// <summary>Deactivates a view; a view (or its view model) whose IRegionMemberLifetime.KeepAlive is false leaves the region.</summary>
        public void Deactivate(object view)
        {
            if (!activeViews.Remove(view))
            {
                return;
            }

            if (ViewParts.Of<IRegionMemberLifetime>(view).Any(p => !p.KeepAlive))
            {
                views.Remove(view);
            }
        }

        public void RequestNavigate(Uri target)
        {
            NavigationService.RequestNavigate(target);
        }
    }

    public class RegionNavigationService : IRegionNavigationService
    {
        public RegionNavigationService(IRegion region)
        {
            Region = region;
            Journal = new RegionNavigationJournal(this);
        }

        public IRegion Region { get; }

        public IRegionNavigationJournal Journal { get; }

        public void RequestNavigate(Uri target)
        {
            if (Navigate(target))
            {
                ((RegionNavigationJournal)Journal).RecordNavigation(target);
            }
        }

        /// <summary>
        /// Shows the view of the region that the target names (its ToString() text, full type name or type name);
        /// returns false, leaving the region as it was, when no view in the region matches.
        /// </summary>
        internal bool Navigate(Uri target)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            var context = new NavigationContext(this, target);
            var name = target.OriginalString;
            var view = Region.Views.FirstOrDefault(v =>
                (v.ToString() == name || v.GetType().FullName == name || v.GetType().Name == name)
                && ViewParts.Of<INavigationAware>(v).All(p => p.IsNavigationTarget(context)));
            if (view == null)
            {
                Trace.WriteLine("Navigation in region '" + Region.Name + "' found no view for '" + name + "'.");
                return false;
            }

            foreach (var active in Region.ActiveViews.ToList())
            {
                foreach (var part in ViewParts.Of<INavigationAware>(active))
                {
                    part.OnNavigatedFrom(context);
                }
            }

            Region.Activate(view);
            foreach (var part in ViewParts.Of<INavigationAware>(view))
            {
                part.OnNavigatedTo(context);
            }

            return true;
        }
    }

    /// <summary>The navigations of one region; GoBack shows the view that was shown before the current one.</summary>
    public class RegionNavigationJournal : IRegionNavigationJournal
    {
        private readonly Stack<Uri> backStack = new Stack<Uri>();
        private readonly RegionNavigationService navigationService;
        private Uri current;

        public RegionNavigationJournal(RegionNavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        public bool CanGoBack => backStack.Count > 0;

        public void GoBack()
        {
            if (CanGoBack && navigationService.Navigate(backStack.Peek()))
            {
                current = backStack.Pop();
            }
        }

        internal void RecordNavigation(Uri target)
        {
            if (current != null && current.OriginalString == target.OriginalString)
            {
                return;
            }

            if (current != null)
            {
                backStack.Push(current);
            }

            current = target;
        }
    }

    /// <summary>Finds the view itself and its view model (its ViewModel or DataContext property) where they implement T.</summary>
    internal static class ViewParts
    {
        public static IEnumerable<T> Of<T>(object view) where T : class
        {
            if (view is T onView)
            {
                yield return onView;
            }

            var properties = view.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            var property = properties.FirstOrDefault(p => p.Name == "ViewModel" && p.GetIndexParameters().Length == 0)
                ?? properties.FirstOrDefault(p => p.Name == "DataContext" && p.GetIndexParameters().Length == 0);
            if (property?.GetValue(view) is T onViewModel && !ReferenceEquals(onViewModel, view))
            {
                yield return onViewModel;
            }
        }
    }
}
