using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// A class that encapsulates a default control for grouping elements together.
    /// </summary>
    /// <typeparam name="T">The type of element that the items control will contain</typeparam>
    [TemplatePart(Name = "PART_Presenter", Type = typeof(ScrollViewer))]
    public class ItemsControl<T> : System.Windows.Controls.ItemsControl
        where T : System.Windows.Controls.Control, new()
    {
        #region Constructors

        /// <summary>
        /// Subclasses hook these through the virtual OnLoaded and OnSizeChanged rather than
        /// attaching their own handlers.
        /// </summary>
        public ItemsControl()
            : base()
        {           
            // Loaded can fire more than once as the control re-enters the tree, so overrides
            // should tolerate repeats.
            Loaded       += OnLoaded;
            // Registration happens once per instance in the constructor, so handlers are never
            // attached twice.
            SizeChanged  += OnSizeChanged;
        }

        /// <summary>
        /// Called when the element associated with the control is loaded in the visual tree.
        /// </summary>
        /// <param name="sender">The element of the visual tree that was loaded.</param>
        /// <param name="e">Arguments about the event.</param>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Called when the property of the layout of the control has changed.
        /// </summary>
        /// <param name="sender">The items control instance</param>
        /// <param name="e">Arguments about the event data.</param>
        protected virtual void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// A method that obtains a typed instance of a template element.
        /// </summary>
        /// <typeparam name="C">The type of object being extracted from the template.</typeparam>
        /// <param name="name">The name of the element in the control template to extract.</param>
        /// <param name="required">True if the template child is required or not.</param>
        /// <returns>The requested instance, if present and requirements are met.</returns>
        public C GetTemplateChild<C>(String name, Boolean required = false)
            where C : DependencyObject
        {
            // 1. Construct return-value
            C templateObject = default(C);

            // 2. Call base to get template element asked for.
			var child = base.GetTemplateChild(name);

            // 3. If the child is required, validate, otherwise can be null and don't want exceptions.
            if (required == true)
            {
                // 1. No template child found.
                if (child == null)
                {
                    // A required part that is absent throws, naming both the part and the concrete
                    // control type.
                    throw new FrameworkException(FrameworkResources.ERROR_TEMPLATE_ELEMENT_NOT_FOUND_FMT, name, this.GetType().Name);
                }

                // 2. Child is not of expected type.
                else if ((templateObject = child as C) == null)
                {
                    // The message passes the item type T where the requested type C would be
                    // expected.
                    throw new FrameworkException(FrameworkResources.ERROR_TEMPLATE_ELEMENT_NOT_OF_TYPE_FMT, name, this.GetType().Name, typeof(T).Name);
                }
            }

            // 4. Otherwise cast it if you can.
            else
            {
                // An optional lookup yields null both when the part is missing and when it has the
                // wrong type.
                templateObject = child as C;
            }

            // 4. Return reutrn-value
            return templateObject;
        }

        /// <summary>
        /// Returns the template child with the given template name, if it exists.
        /// </summary>
        /// <typeparam name="C">The type of the child to be retrieved.</typeparam>
        /// <param name="name">The name of the child to be retrieved.</param>
        /// <param name="instance">The instance for the control to retrieve.</param>
        /// <returns>True if the template child was found, false otherwise.</returns>
        public Boolean TryGetTemplateChild<C>(String name, ref C instance)
            where C : DependencyObject
        {
            // 1. Construct return-value
            Boolean valid = false;

            // 2. Cache the instance.
            try
            {
                // Always looked up as required, so any missing or mistyped part is caught below
                // and reported as false.
                instance = GetTemplateChild<C>(name, true);
                // A failed lookup leaves the caller's variable unchanged because the assignment
                // never completes.
                valid = instance != null;
            }
            catch (Exception)
            { }

            // 3. Return return-value
            return valid;
        }

        /// <summary>
        /// Registers a dependency property for the control.
        /// </summary>
        /// <typeparam name="P">The type of property being registered.</typeparam>
        /// <typeparam name="OwnerType">The type of control that is registering the property.</typeparam>
        /// <param name="name">The name of the property we're registering.</param>
        /// <param name="defaultValue">The default value of the property.</param>
        /// <param name="changeHandler">The handler to be called when the property changes.</param>
        /// <returns></returns>
        protected static DependencyProperty RegisterProperty<P, OwnerType>(String name, P defaultValue, PropertyChangedCallback changeHandler)
        {
            // The owner type passed here must be the declaring control, since the registration
            // name must be unique for that owner.
            return DependencyProperty.Register(name, typeof(P), typeof(OwnerType), new PropertyMetadata(defaultValue, changeHandler));
        }

        /// <summary>
        /// Registers a dependency property for the control.
        /// </summary>
        /// <typeparam name="P">The type of property being registered.</typeparam>
        /// <typeparam name="OwnerType">The type of control that is registering the property.</typeparam>
        /// <param name="name">The name of the property we're registering.</param>
        /// <param name="defaultValue">The default value of the property.</param>
        /// <returns></returns>
        protected static DependencyProperty RegisterProperty<P, OwnerType>(String name, P defaultValue)
        {
            // Routing every property through one static callback lets subclasses react by
            // overriding OnDependencyPropertyChanged.
            return RegisterProperty<P, OwnerType>(name, defaultValue, OnHandleDependencyPropertyChanged);
        }

        /// <summary>
        /// Handles a dependency property changing.
        /// </summary>
        /// <param name="obj">The dependency object that is handling the event.</param>
        /// <param name="e">The arguments about the event that has occurred.</param>
        private static void OnHandleDependencyPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Only instances of this same closed generic type are dispatched; other owner types
            // registered through the helper are ignored.
            if (obj is ItemsControl<T>)
            {
                ((ItemsControl<T>)obj).OnDependencyPropertyChanged(e);
            }

        }

        /// <summary>
        /// Called when a dependency property was changed on the control.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called when the items source and the items collection for the control are changed.
        /// </summary>
        /// <param name="e">The arguments for the event that occurred.</param>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // Kept as a hook for subclasses; visualItems itself is maintained in the container
            // prepare and clear overrides.
            base.OnItemsChanged(e);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets and sets a boolean indicating whether or not the items have changed in the event bubbling system
        /// that allows us to keep a list of live connected clients with references to controls instead of having to
        /// query the visual tree constantly.
        /// </summary>
        public bool HaveItemsChanged 
        {
            // Starts true and is set again whenever a container is prepared or cleared; only
            // derived classes can reset it.
            get { return _HaveItemsChanged; }
            // Resetting the flag is left to derived classes once they have consumed the change.
            protected set { _HaveItemsChanged = value; }
        }

        #endregion

        #region Template Methods

        /// <summary>
        /// Called when the control's template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Base template application must run first so the template children exist for lookup.
            base.OnApplyTemplate();

            // 1. Get the scroll viewer from the template.
            scrollViewer = GetTemplateChild<ScrollViewer>("PART_Presenter", false);

            // 2. If we were able to fetch it...
            if (scrollViewer != null)
            {
                // 1. Attach the scrollviewer's event.
                scrollViewer.ScrollChanged += OnScrollChanged;
            }
        }

        /// <summary>
        /// Called when the scroll viewer instance is scrolling.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments for the event.</param>
        protected virtual void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {

        }

        /// <summary>
        /// Gets the panel control isntance from the visual tree.
        /// </summary>
        protected Panel Panel
        {
            // The panel is cached on first success, so a replaced template keeps the old panel
            // reference.
            get 
            {
                // 1. If the panel is not cached and we have the scroll viewer, get it.
                if (_Panel == null && scrollViewer != null)
                {
                    // 1. Get it from the visual tree, this uses recursion so it will find it...
                    _Panel = ControlUtility.GetChildOf<Panel>(scrollViewer);
                }

                // 2. Return the panel built by the data template.
                return _Panel; 
            }
        }

        /// <summary>
        /// A method that gets the panel element from the ScrollViewer, if the panel is present.
        /// </summary>
        /// <typeparam name="P">The type of panel that this method is searching for.</typeparam>
        /// <returns>The panel instance if found, null otherwise.</returns>
        protected virtual P GetPanel<P>() where P : Panel
        {
            // 1. Construct return-value.
            P panel = null;

            // 2. Find panel if the scrollviewer was initialized.
            if (scrollViewer != null)
            {
                // 1. Get it from the visual tree, this uses recursion so it will find it...
                panel = ControlUtility.GetChildOf<P>(scrollViewer);
            }

            // 3. Return return-value
            return panel;
        }

        /// <summary>
        /// A method that returns the visual element that is associated with a given item.
        /// </summary>
        /// <param name="item">The item to find the associated element for.</param>
        /// <returns>The visual that is associated with the item.</returns>
        protected T GetVisualForItem(object item)
        {
            // 1. If item is of the same type, just return it, easy as pie lol.
            if (item is T)
            {
                // An item that is already a T is its own container and is returned without lookup.
                return (T)item;
            }

            // 2. If the item is not, find visual that is associated with it
            else if (Items.Contains(item))
            {
                // 1. Get the index of the item.
                int index = Items.IndexOf(item);

                // 2. Assign return-value to the visual item if the index is valid.
                if (index >= 0 && ItemContainerGenerator.ContainerFromItem(item) is T)
                {
                    // The generator maps the item to its own container, independent of
                    // preparation order.
                    return (T)ItemContainerGenerator.ContainerFromItem(item);
                }

                // 3. Set the return-value to null because none found :(
                else
                {
                    // No container means the item's container has not been
                    // generated yet.
                    return null;
                }
            }

            // 3. If the element is not valid, just set return-value to null (no idea what we were passed).
            else
            {
                // Items not in the collection return null instead of throwing.
                return null;
            }
        }

        #endregion
        
        #region Properties & Fields

        /// <summary>
        /// The scroll viewer instance that contains the panel and items.
        /// </summary>
        protected ScrollViewer scrollViewer;

        /// <summary>
        /// The panel instance that contains the items.
        /// </summary>
        protected Panel _Panel;

        /// <summary>
        /// Gets a reference to all the controls that are generated from the list of items.
        /// </summary>
        public IList<T> VisualItems
        {
            // This exposes the live list, so callers see containers added and removed as
            // generation happens.
            get { return visualItems; }
        }
        /// <summary>
        /// Contains only containers that are currently prepared, not one per item when generation
        /// is deferred.
        /// </summary>
        protected List<T> visualItems = new List<T>();

        /// <summary>
        /// Starts true so the first consumer treats the list as changed.
        /// </summary>
        protected bool _HaveItemsChanged = true;
        #endregion
        #region Control State Logic

        /// <summary>
        /// Calls VisualStateManager.GoToState for the specified state on this member.
        /// </summary>
        /// <param name="useTransitions"></param>
        /// <param name="stateName"></param>
        protected void GoToState(bool useTransitions, string stateName)
        {
            // The return value is discarded, so a state missing from the template fails silently.
            VisualStateManager.GoToState(this, stateName, useTransitions);
        }

        /// <summary>
        /// Called when the state of the control changes.
        /// </summary>
        protected void OnStateChanged()
        {
            // Exceptions from overridden UpdateVisualState are swallowed so a state change never
            // breaks the caller.
            try
            {
                // Runs only when a derived class calls OnStateChanged.
                UpdateVisualState();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Updates the visual state of the control.
        /// </summary>
        protected virtual void UpdateVisualState()
        {
        }

        /// <summary>
        /// Gets and sets a boolean indicating whether or not the control is enabled.
        /// </summary>
        public new virtual bool IsEnabled
        {
            // Hides rather than overrides IsEnabled, so code using a base-class reference bypasses
            // OnIsEnabledChanged.
            get
            {
                // Reads the effective value, which also reflects a disabled parent.
                return base.IsEnabled;
            }
            // Changes made by styles, bindings or parents do not go through this setter and so
            // raise no callback.
            set
            {
                // The old value is the effective state, so enabling under a disabled parent can
                // report a change that does not take effect.
                bool oldState = IsEnabled;
                // Assigning a local value here overrides any binding on IsEnabled.
                base.IsEnabled = value;

                // The callback fires only for a real change between the old and requested values.
                if (oldState != value)
                {
                    // Called after the base value is set, so overrides read the new state.
                    OnIsEnabledChanged(oldState, value);
                }
            }
        }

        /// <summary>
        /// Called when the enabled state of the control changes.
        /// </summary>
        /// <param name="oldState"></param>
        /// <param name="newState"></param>
        protected virtual void OnIsEnabledChanged(bool oldState, bool newState)
        {
        }

        #endregion

        #region Arrangement Methods
        
        /// <summary>
        /// Returns true if the item provided is of the type expected of this item.
        /// </summary>
        /// <param name="item">The item to check against this instance.</param>
        /// <returns>True if the item is the expected type.</returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already T are placed directly without a wrapping container.
            return item is T;
        }

        /// <summary>
        /// Returns the reference to the expected container type if no container is provided in the ApplyTemplate.
        /// </summary>
        /// <returns>The instance the element will add as a container instance if a container is not provided in the apply template.</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // The new() constraint on T makes this default container possible for every item.
            return new T();
        }

        /// <summary>
        /// Called when a container and item are linked as a generated element...
        /// </summary>
        /// <param name="element">The container element that has been generated for the item instance.</param>
        /// <param name="item">The backing item for the element.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // 1. Call to the base
            base.PrepareContainerForItemOverride(element, item);

            // Any preparation marks the list as changed, including when a recycled container is
            // reused.
            HaveItemsChanged = true;

            // Assign font size and weight 
            if (element is T)
            {
                // Only T containers are tracked; other containers get neither font copying nor
                // list entry.
                T teElement = (T)element;
                // Font values are copied once at preparation, so later font changes on this
                // control do not reach existing containers.
                teElement.FontSize = this.FontSize;
                // FontWeight is copied at the same time as size, with the same one-time behaviour.
                teElement.FontWeight = this.FontWeight;

                // The guard prevents duplicates when the same container is prepared again.
                if (!visualItems.Contains(teElement))
                {
                    // Appended at the end, so list order follows preparation order, not item
                    // order.
                    visualItems.Add(teElement);
                }
            }

            // 2. Assign parent control..
            if (element is IItemControl)
            {
                // 1. Assign the parent control to the object
                ((IItemControl)element).ParentControl = this;
            }
        }

        /// <summary>
        /// Called when an element that was once linked to an item in the list has been removed.
        /// </summary>
        /// <param name="element">The element that contained the item in a prior generation.</param>
        /// <param name="item">The item that is in the collection that no longer belongs to the ItemsControl.</param>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            // 1. Call to base
            base.ClearContainerForItemOverride(element, item);

            // Clearing also flags a change so consumers rebuild from the shrunken list.
            HaveItemsChanged = true;

            // Remove the element from the visual items.
            if (element is T)
            {
                // Non-T containers were never added, so there is nothing to remove.
                T teElement = (T)element;

                // The check avoids removing a container that was never added to the list.
                if (visualItems.Contains(teElement))
                {
                    // Removing the container keeps visualItems limited to containers that are
                    // still prepared.
                    visualItems.Remove(teElement);
                }
            }
        }

        #endregion
    }

}
