using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Regions;
using Prism.Events;

using VallaNo.Windows.Data;

namespace VallaNo.Infrastructure
{
    /// <summary>
    /// User control that adds its RibbonTabs and BackstageItems to the ribbon tab region when
    /// navigated to, and removes them when navigated from.
    /// </summary>
    public class ViewBase : UserControl, IViewBase, INavigationAware, IRegionManagerAware
    {
        /// <summary>
        /// default c-tor
        /// </summary>
        public ViewBase()
        {
            // Both lists start empty, so the navigation handlers can enumerate them without null
            // checks. Subclasses fill them.
            this.RibbonTabs = new List<object>();
            this.BackstageItems = new List<object>();
        }

        /// <summary>
        /// a ViewModel based constructor
        /// </summary>
        /// <param name="viewModel"></param>
        public ViewBase(IViewModel viewModel)
            : this()
        {
            // The view model is held only as the DataContext.
            this.ViewModel = viewModel;
            
        }

        /// <summary>
        /// A Regionmanager based constructor
        /// </summary>
        /// <param name="regionManager"></param>
        public ViewBase(IRegionManager regionManager)
            : this()
        {
            this.RegionManager = regionManager;
          
        }

        /// <summary>
        /// a viewmodel and regionmager based
        /// constructor
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="regionManager"></param>
        public ViewBase(IViewModel viewModel, IRegionManager regionManager)
            : this(viewModel)
        {
            this.RegionManager = regionManager;
           
        }

        /// <summary>
        /// a viewmodel and eventagggegator based constructor
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="eventAggregator"></param>
        public ViewBase(IViewModel viewModel, IEventAggregator eventAggregator)
            : this(viewModel)
        {
            // EventAggregator has a private setter, so only these constructors can set it. Without
            // it, OnNavigatedTo publishes no ViewActivateEvent.
            this.EventAggregator = eventAggregator;
        }

        /// <summary>
        /// A regionmanager and event aggregator based
        /// constructor
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="regionManager"></param>
        /// <param name="eventAggregator"></param>
        public ViewBase(IViewModel viewModel, IRegionManager regionManager, IEventAggregator eventAggregator)
            : this(viewModel, regionManager)
        {
            this.EventAggregator = eventAggregator;
        }

        /// <summary>
        /// Gets or sets regionmager.
        /// </summary>
        public IRegionManager RegionManager { get; set; }

        /// <summary>
        /// Gets the EventAggregator associated with this view
        /// </summary>
        public IEventAggregator EventAggregator { get; private set; }

        /// <summary>
        /// Gets a list of ribbon tabs associated with this view
        /// </summary>
        public IList<Object> RibbonTabs { get; private set; }

        /// <summary>
        /// Gets a list of back stage items associated with this view
        /// </summary>
        public IList<Object> BackstageItems { get; private set; }

        
        /// <summary>
        /// Gets or sets viemodel.
        /// </summary>
        public IViewModel ViewModel 
        { 
            get 
            { 
                // A DataContext that is not an IViewModel makes this cast throw. Because WPF
                // inherits DataContext, an unset value can be the parent's.
                return (IViewModel)this.DataContext; 
            }
            set 
            { 
                this.DataContext = value;
            }
        }
        #region INavigationAware Members

        /// <summary>
        /// indicates whether or not the UI is able to navigate to the
        /// specified context
        /// </summary>
        /// <param name="navigationContext">Context object that indicates navigation characteristics of interest.</param>
        /// <returns>true because there are no constraing on this view being constructed</returns>
        public virtual bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this instance for every request to its view type.
            return true;
        }

        /// <summary>
        /// navigated from action to serform before the view
        /// is navigated to
        /// </summary>
        /// <param name="navigationContext">Context object that indicates navigation characteristics of interest.</param>
        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Without a RegionManager, tabs are neither removed here nor added in OnNavigatedTo.
            if (this.RegionManager != null)
            {
                // get a reference to the ribbon tab region
                var tabRegion = RegionManager.Regions[RegionNames.RibbonTabRegion];
                // Any exception during removal is swallowed so leaving the view goes on. Tabs not
                // yet removed then stay in the region.
                try
                {
                    if (tabRegion != null)
                    {
                        // ToList gives a List to call ForEach on. RibbonTabs and BackstageItems
                        // themselves are not changed. Backstage items share the ribbon tab region.
                        this.RibbonTabs.ToList().ForEach(tab => tabRegion.Remove(tab));
                        this.BackstageItems.ToList().ForEach(bckstage => tabRegion.Remove(bckstage));
                    }
                }
                catch (Exception)
                {
                    // this will fail momentarily when the xaml
                    // tabs are being updated
                }

            }

        }

        /// <summary>
        /// navigated to action to serform after the view
        /// is navigated to
        /// </summary>
        /// <param name="navigationContext">Context object that indicates navigation characteristics of interest.</param>
        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (RegionManager != null)
            {
                // get a reference to the ribbon tab region
                IRegion tabRegion = RegionManager.Regions[RegionNames.RibbonTabRegion];

                // Adding has no try/catch, so an exception from the region here propagates to the
                // navigation.
                this.RibbonTabs.ToList().ForEach(tab => tabRegion.Add(tab));
                this.BackstageItems.ToList().ForEach(bckstage => tabRegion.Add(bckstage));
            }

            // The title is published only after the tabs are added, and only when both an
            // EventAggregator and a view model are present.
            if (EventAggregator != null && this.ViewModel != null)
                EventAggregator.GetEvent<ViewActivateEvent>().Publish(this.ViewModel.Title);
        }

        #endregion
    }
}
