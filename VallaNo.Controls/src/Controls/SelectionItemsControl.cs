using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// Control capable of selecting one or many items
    /// </summary>
    public class SelectionItemsControl<T> : ItemsControl<T>, ISelectionItemsControl where T : Control, new()
    {
        /// <summary>
        /// SelectionModel property
        /// </summary>
        public static readonly DependencyProperty SelectionModelProperty =
            ItemsControl<T>.RegisterProperty<SelectionModels, SelectionItemsControl<T>>("SelectionModel", SelectionModels.Single);

        /// <summary>
        /// SelectedItem property
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            ItemsControl<T>.RegisterProperty<object, SelectionItemsControl<T>>("SelectedItem", null);

        /// <summary>
        /// SelectedItems property
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
            ItemsControl<T>.RegisterProperty<IEnumerable<object>, SelectionItemsControl<T>>("SelectedItems", null);

        /// <summary>
        /// The selected visual
        /// </summary>
        protected T selectedVisual = null;

        /// <summary>
        /// list of selected visuals
        /// </summary>
        protected List<T> selectedVisuals = new List<T>();

        /// <summary>
        /// Default Ctor
        /// </summary>
        public SelectionItemsControl()
        {
        }

        /// <summary>
        /// Gets or sets the selection model.
        /// </summary>
        /// <value>The selection model.</value>
        public SelectionModels SelectionModel
        {
            // Single is the default; None makes SelectItem ignore every request.
            get { return (SelectionModels)GetValue(SelectionModelProperty); }
            set { SetValue(SelectionModelProperty, value); }
        }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>The selected item.</value>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Gets or sets the selected items.
        /// </summary>
        /// <value>The selected items.</value>
        public IEnumerable<object> SelectedItems
        {
            get { return (IEnumerable<object>)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        /// <summary>
        /// Gets the selected visual container
        /// </summary>
        public T SelectedVisual
        {
            get { return selectedVisual; }
            set
            {
                // Setting the same visual again does nothing, so the item's IsSelected is not
                // toggled off and on.
                if (value != selectedVisual)
                {
                    // if we had one before that is not null
                    // set it to false
                    if (selectedVisual != null && selectedVisual is SelectableItemControl)
                    {
                        // Clearing the old item first means that, in the setter, at most one
                        // visual is marked selected.
                        SelectableItemControl item = selectedVisual as SelectableItemControl;

                        if (item != null)
                        {
                            item.IsSelected = false;
                        }
                    }

                    // set the selected visual
                    this.selectedVisual = value;

                    // if we have one set it to true
                    if (selectedVisual != null && selectedVisual is SelectableItemControl)
                    {
                        SelectableItemControl item = selectedVisual as SelectableItemControl;

                        if (item != null)
                        {
                            item.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the selected visuals.
        /// </summary>
        /// <value>The selected visuals.</value>
        public IEnumerable<T> SelectedVisuals
        {
            // Returns the live list, not a copy, so callers see later selection changes.
            get { return  selectedVisuals; }
        }

        /// <summary>
        /// Called when item selected
        /// </summary>
        /// <param name="item">The item selected.</param>
        /// <param name="state">if set to <c>true</c> [state].</param>
        public virtual void OnItemSelected(DependencyObject item, bool state)
        {
            // Notifications from containers of other types are ignored.
            if (item is T)
            {
                SelectItem(item as T, state);
            }
        }

        /// <summary>
        /// Sets the selected state on an Item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="state">The state.</param>
        protected virtual void SelectItem(T item, bool state)
        {
            // With SelectionModel None, both selecting and deselecting are ignored.
            if (SelectionModel == SelectionModels.None)
                return;

            // A deselect, with state false, removes the item from the list but leaves selectedVisual.
            if (state)
            {
                // In any model other than Multiple the list is emptied, so it holds at most this
                // one item afterwards.
                ClearSelection();
                if (item != null)
                {
                    // Outside Multiple mode a different previous visual is set unselected through
                    // IsSelected, which notifies this control again with state false. That call
                    // only removes it from the list, which is already emptied above.
                    if (SelectionModel != SelectionModels.Multiple && selectedVisual != item)
                        SetSelectionState(selectedVisual, false);

                    // The Contains check keeps an item from being listed twice when it is selected
                    // again in Multiple mode.
                    if (!selectedVisuals.Contains(item))
                        selectedVisuals.Add(item);

                    // The field is written directly, which skips the SelectedVisual setter and its
                    // own IsSelected toggling.
                    selectedVisual = item;

                    // Setting IsSelected true on an item that is already selected raises no
                    // change, so this does not loop back into SelectItem.
                    SetSelectionState(selectedVisual, true);
                }
            }
            else if (item != null)
            {
                selectedVisuals.Remove(item);
            }
        }

        /// <summary>
        /// Clears the items selection
        /// state
        /// </summary>
        protected virtual void ClearSelection()
        {
            // Multiple mode keeps earlier selections; the other modes start again from an empty
            // list.
            if (SelectionModel != SelectionModels.Multiple)
                selectedVisuals.Clear();
        }

        /// <summary>
        /// Sets the selection state.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="state">if set to <c>true</c> [state].</param>
        protected virtual void SetSelectionState(T item, bool state)
        {
            // Containers that are not SelectableItemControl have no selected state to set, so they
            // are skipped without error.
            SelectableItemControl control = item as SelectableItemControl;

            if (control != null)
            {
                control.IsSelected = state;
            }
        }
    }
}
