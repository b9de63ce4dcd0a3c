using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

using Telerik.Windows.Controls;

using VallaNo.Windows.Behaviors;
using VallaNo.Windows.Input;

namespace VallaNo.Windows.Data
{
    /// <summary>
    /// Defines a view model that is designed to work with a container view.
    /// </summary>
    public interface IViewModel
    {
        /// <summary>
        /// Gets or sets the title of the view model.
        /// </summary>
        string Title { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the view model is busy.
        /// </summary>
        bool IsBusy { get; set; }
        /// <summary>
        /// Initializes the view model.
        /// </summary>
        void Initialize();
        /// <summary>
        /// Refreshes the view model.
        /// </summary>
        void Refresh();
    }

    /// <summary>
    /// Defines an item view model that represents an atomic data item and command behaviors.
    /// </summary>
    public interface IItemViewModel
    {
        /// <summary>
        /// Gets a value indicating the cancel command.
        /// </summary>
        ICommand CancelCommand { get; }
        /// <summary>
        /// Gets a value indicating the complete command.
        /// </summary>
        ICommand CompleteCommand { get; }
        /// <summary>
        /// Sets the view model item.
        /// </summary>
        /// <param name="item">The item to set.</param>
        void SetItem(object item);
        /// <summary>
        /// Gets the view model item.
        /// </summary>
        /// <returns>The item</returns>
        object GetItem();
    }

    /// <summary>
    /// Defines a data model that provides an interface for specific drag-drop notifications.
    /// </summary>
    public interface IDragDropModel
    {
        /// <summary>
        /// Occurs when a drag operation has been completed.
        /// </summary>
        /// <param name="state">The state of the drag operation.</param>
        void OnDragCompleted(DragOperationState state);
        /// <summary>
        /// Occurs when a drop operation has been completed.
        /// </summary>
        /// <param name="state">The state of the drop operation.</param>
        void OnDropCompleted(DragOperationState state);
    }

    /// <summary>
    /// Defines a visual hierarchy that has bindings to a framework element.
    /// </summary>
    public interface IPropertyBinding
    {
        /// <summary>
        /// Occurs when a property has changed.
        /// </summary>
        /// <param name="source">The source of the change notification.</param>
        /// <param name="property">The name of the property.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        void OnPropertyBindingChanged(FrameworkElement source, String property, Object oldValue, Object newValue);
    }

    /// <summary>
    /// Specifies flags that are indicative of a collection item state.
    /// </summary>
    [Flags]
    public enum ItemCollectionChangedFlags : ushort { None = 0, ItemsAdded = 1, ItemsRemoved = 2, Both = ItemsAdded | ItemsRemoved }
}
