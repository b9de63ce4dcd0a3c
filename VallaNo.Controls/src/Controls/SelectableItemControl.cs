using System.Windows;
using System.Windows.Controls;

namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// A control that can be put in a selection model items control
    /// </summary>
    public class SelectableItemControl : ItemControl
    {
        /// <summary>
        /// IsSelected property
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            ContentControl.RegisterProperty<bool, SelectableItemControl>("IsSelected", false);

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectableItemControl"/> class
        /// </summary>
        public SelectableItemControl()
            : base()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected
        {
            // IsSelected is a dependency property, so it can be bound or styled, and setting it
            // runs the change handler below.
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Called when dependency property values change.
        /// </summary>
        /// <param name="e">The event agrs.</param>
        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The base handler runs first, then the selection-specific work.
            base.OnDependencyPropertyChanged(e);

            if (e.Property == IsSelectedProperty)
            {
                OnIsSelectedChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }

        /// <summary>
        /// Called when the is selected property changes
        /// </summary>
        /// <param name="oldState">old state</param>
        /// <param name="newState">new state</param>
        protected virtual void OnIsSelectedChanged(bool oldState, bool newState)
        {
            // if we have a parent control and its a selection type inform it we are selected
            if (ParentControl != null && ParentControl is ISelectionItemsControl)
            {
                (ParentControl as ISelectionItemsControl)?.OnItemSelected(this, newState);
            }
        
            // The visual state changes even when there is no selection parent, so a standalone
            // item still shows as selected.
            GoToState(true, newState ? "Selected" : "NotSelected");
        }
    }
}
