/*
 * A region behavior that hands the region's RegionManager to views as they become active in the
 * content region, and clears it when they leave. A view, and separately its DataContext, receives
 * it if it implements IRegionManagerAware, so a view model can navigate without having the manager
 * injected.
 */
using System.Collections.Specialized;
using System.Windows;
using Prism.Regions;
namespace VallaNo.Infrastructure
{
    /// <summary>
    /// RegionManagerAwareBehavior: assists the viewmodel in knowing
    /// about the applications list of regions
    /// </summary>
    public class RegionManagerAwareBehavior : RegionBehavior
    {
        public const string BehaviorKey = "RegionManagerAwareBehavior";

        protected override void OnAttach()
        {
            // Only the content region is watched; attached to any other region, this behavior does
            // nothing.
            if (this.Region.Name == RegionNames.ContentRegion)
            {
                this.Region.ActiveViews.CollectionChanged += ActiveViews_CollectionChanged;
            }
        }

        void ActiveViews_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled; a Reset, Replace or Move leaves region managers as
            // they were.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (object item in e.NewItems)
                {
                    InvokeOnRegionManagerAwareElement(item, (x => x.RegionManager = this.Region.RegionManager));
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (object item in e.OldItems)
                {
                    InvokeOnRegionManagerAwareElement(item, (x => x.RegionManager = null));
                }
            }
        }

        /// <summary>
        /// Invokes the action on a region manager aware element
        /// </summary>
        /// <param name="item"></param>
        /// <param name="invocation"></param>
        private static void InvokeOnRegionManagerAwareElement(object item, System.Action<IRegionManagerAware> invocation)
        {
            IRegionManagerAware frameworkItem = item as IRegionManagerAware;
            if (frameworkItem != null)
            {
                invocation(frameworkItem);
            }
            // This is checked in addition to the item itself, so a view and its view model both
            // get the call when both implement the interface.
            FrameworkElement fe = item as FrameworkElement;
            if (fe != null)
            {
                IRegionManagerAware feItem = fe.DataContext as IRegionManagerAware;
                if (feItem != null)
                {
                    invocation(feItem);
                }
            }
        }
    }
}
