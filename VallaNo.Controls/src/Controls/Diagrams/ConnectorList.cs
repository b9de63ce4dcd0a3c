/*
 * An items control inside a diagram visual whose rows each carry a connection point, so connectors
 * can attach to single rows. On load it finds its parent DiagramVisual and DiagramView and
 * registers with the visual. Each row container gets an Id from IdPath, a public Id property, or a
 * positional fallback. Connectors are laid out again after each arrange and scroll. Mouse
 * selection is mirrored into SelectedItem and SelectedItems and drives the Delete key. The list is
 * also a drag source and drop target, moving data items between lists and letting an IDiagramModel
 * in the view's DataContext veto and finish drops.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VallaNo.Reflection;
using VallaNo.Windows.Behaviors;
using System.Collections;

namespace VallaNo.Windows.Controls.Diagrams
{
    #region ConnectorList

    public class ConnectorList : ItemsControl<ConnectorListItem>, IConnectionPointVisual, IDragSource, IDropTarget
    {
        /// <summary>
        /// Found on load, or when the first container is prepared. ConnectorListItem reads it
        /// through ParentList when it hands the parent visual to its connection point.
        /// </summary>
        internal DiagramVisual ParentVisual;
        /// <summary>
        /// Set only in OnLoaded. Until then, connector layout, container clearing and source
        /// mouse-down forwarding do nothing.
        /// </summary>
        private DiagramView ParentView;
        
        /// <summary>
        /// _SelectedItem is the last container clicked. _SelectedItems holds every container
        /// currently marked selected. _SelectionAnchorItem is where a Shift range starts.
        /// </summary>
        private ConnectorListItem _SelectedItem;
        private List<ConnectorListItem> _SelectedItems = new List<ConnectorListItem>();
        private ConnectorListItem _SelectionAnchorItem;

        #region Dependency properties

        /// <summary>
        /// The default Id comes from a single Guid.NewGuid call made when the property is
        /// registered. Every list therefore shares that same default until Id is set.
        /// </summary>
        public static readonly DependencyProperty IdProperty = ItemsControl<ConnectorListItem>.RegisterProperty<string, ConnectorList>("Id", Guid.NewGuid().ToString());
        /// <summary>
        /// When IdPath is empty, PrepareContainerForItemOverride reads a public Id property on the
        /// item instead.
        /// </summary>
        public static readonly DependencyProperty IdPathProperty = ItemsControl<ConnectorListItem>.RegisterProperty<string, ConnectorList>("IdPath", string.Empty);

        public static readonly DependencyProperty SelectedItemProperty = ItemsControl<ConnectorListItem>.RegisterProperty<object, ConnectorList>("SelectedItem", null);
        /// <summary>
        /// The default SelectedItems list is one instance held in the property metadata.
        /// InternalSelectItem swaps it for a fresh collection before adding anything, so lists
        /// never fill a shared default.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = ItemsControl<ConnectorListItem>.RegisterProperty<IList<object>, ConnectorList>("SelectedItems", new List<object>());
        
        /// <summary>
        /// When set, this command replaces the default removal of the selected data items on
        /// Delete.
        /// </summary>
        public static readonly DependencyProperty DeleteCommandProperty = ItemsControl<ConnectorListItem>.RegisterProperty<ICommand, ConnectorList>("DeleteCommand", null);

        #endregion
        #region Template support

        private FrameworkElement DropFrame;
        private ScrollViewer ScrollViewer;

        #endregion
        #region Creation

        public ConnectorList()
        {
            this.DefaultStyleKey = typeof(ConnectorList);
            this.Loaded += OnLoaded;
        }

        #endregion
        #region Object model

        public string Id
        {
            get
            {
                return (string)this.GetValue(ConnectorList.IdProperty);
            }
            set
            {
                this.SetValue(ConnectorList.IdProperty, value);
            }
        }
        public string IdPath
        {
            get
            {
                return (string)this.GetValue(ConnectorList.IdPathProperty);
            }
            set
            {
                this.SetValue(ConnectorList.IdPathProperty, value);
            }
        }

        public object SelectedItem
        {
            get
            {
                return this.GetValue(ConnectorList.SelectedItemProperty);
            }
            set
            {
                this.SetValue(ConnectorList.SelectedItemProperty, value);
            }
        }
        public IList<object> SelectedItems
        {
            get
            {
                return (IList<object>)this.GetValue(ConnectorList.SelectedItemsProperty);
            }
            set
            {
                this.SetValue(ConnectorList.SelectedItemsProperty, value);
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return (ICommand)this.GetValue(ConnectorList.DeleteCommandProperty);
            }
            set
            {
                this.SetValue(ConnectorList.DeleteCommandProperty, value);
            }
        }

        #endregion
        #region Event management

        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);

            // Both ancestors are looked up in the visual tree once, at load time.
            this.ParentVisual = ControlUtility.FindParent<DiagramVisual>(this);
            this.ParentView = ControlUtility.FindParent<DiagramView>(this);


            if (this.ParentVisual != null)
            {
                // Registering lets the diagram visual find this list's connection points by id.
                this.ParentVisual.RegisterConnectionPointVisual(this);
            }
        }
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            // Containers can be prepared before Loaded fires, so ParentVisual is also looked up
            // here. ParentView is not looked up here.
            if (this.ParentVisual == null)
            {
                this.ParentVisual = ControlUtility.FindParent<DiagramVisual>(this);
            }

            if (element is ConnectorListItem)
            {
                ConnectorListItem part = (ConnectorListItem)element;

                if (item != null)
                {
                    // The IdPath is read from the item through ReflectionUtility.GetValue. A null
                    // result leaves the container's existing Id unchanged.
                    if (!string.IsNullOrEmpty(this.IdPath))
                    {
                        object id = ReflectionUtility.GetValue(item, this.IdPath);

                        if (id != null)
                        {
                            part.Id = id.ToString();
                        }
                    }
                    else
                    {
                        // Without IdPath, a public instance property named Id is read and its
                        // ToString becomes the container's Id.
                        PropertyInfo info = item.GetType().GetProperty("Id", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);

                        if (null != info)
                        {
                            object value = info.GetValue(item);

                            if (value != null)
                            {
                                part.Id = value.ToString();
                            }
                        }
                    }
                }

                // The fallback is "O" plus the number of visual items at this moment. For example,
                // with three containers present it gives "O3".
                if (string.IsNullOrEmpty(part.Id))
                {
                    part.Id = string.Format("O{0}", this.VisualItems.Count);
                }

                // Setting ParentVisual also passes it on to the container's Source point, once
                // that point exists.
                part.ParentVisual = this.ParentVisual;
                part.ParentList = this;
            }
        }
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);

            if (this.ParentView != null)
            {
                ConnectorListItem part = element as ConnectorListItem;

                if (part != null)
                {
                    // When a container leaves the list, the view drops the connectors attached to
                    // that container's connection point. This happens only once ParentView is
                    // known.
                    this.ParentView.RemoveConnectorsFor(part.Source);
                }
            }
        }

        /// <summary>
        /// Called by a row when its Source point is pressed; the press is handed to the view.
        /// </summary>
        internal void OnSourceMouseDown(ConnectionPoint point, MouseButtonEventArgs e)
        {
            if (this.ParentView != null)
            {
                this.ParentView.OnConnectorSourceLeftButtonDown(point, e);
            }
        }

        public virtual ConnectionPoint QueryConnectionPoint(string id)
        {
            // The id may be a dotted path, and only its last segment is compared with container
            // Ids. For example, "list.O3" matches the container whose Id is "O3".
            string[] parts = id.Split('.');

            if (parts.Length > 0)
            {
                ConnectorListItem visual = this.VisualItems.Where(item => item.Id == parts[parts.Length - 1]).FirstOrDefault();

                if (visual != null)
                {
                    return visual.Source;
                }
            }

            return null;
        }
        /// <summary>
        /// A sourced value of null or true collects the connectors from every row's Source point.
        /// False returns an empty list.
        /// </summary>
        public virtual List<Connector> QueryConnectors(bool? sourced = null)
        {
            List<Connector> connectors = new List<Connector>();

            if (sourced == null || sourced == true)
            {
                foreach (ConnectorListItem visual in this.VisualItems)
                {
                    connectors.AddRange(visual.Source.QueryConnectors(null));
                }
            }

            return connectors;
        }
        /// <summary>
        /// True when QueryConnectionPoint finds a row whose Id matches the last segment of the id.
        /// </summary>
        public bool ContainsConnectionPoint(string id)
        {
            return this.QueryConnectionPoint(id) != null;
        }

        /// <summary>
        /// Builds a zero-width rectangle at the list's left edge spanning its full height. It
        /// converts that rectangle to surface coordinates through the view and passes it to each
        /// row's connection point so its connectors are updated. The bounds argument is not read.
        /// </summary>
        public void LayoutConnectors(Rect bounds)
        {
            if (ParentView != null)
            {
                Rect rectBounds = new Rect(0, 0, 0, this.ActualHeight);
                rectBounds = this.ParentView.TransformToSurface(this, rectBounds);

                foreach (ConnectorListItem item in this.VisualItems)
                {
                    if (item.Source != null)
                    {
                        item.Source.UpdateConnectors(rectBounds);
                    }
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.ScrollViewer = this.GetTemplateChild<ScrollViewer>("ScrollViewer");

            if (this.ScrollViewer != null)
            {
                // Scrolling moves the rows without a new arrange pass, so connectors are laid out
                // again on each scroll change.
                this.ScrollViewer.ScrollChanged += OnScrolled;
            }

            this.DropFrame = this.GetTemplateChild<FrameworkElement>("DropFrame");

            // The drop frame starts hidden until a drag hovers over the list.
            ShowDropEffect(false);
        }

        void OnScrolled(object sender, ScrollChangedEventArgs e)
        {
            this.LayoutConnectors(new Rect(0, 0, this.ActualWidth, this.ActualHeight));
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Size size = base.ArrangeOverride(arrangeBounds);

            // After each arrange pass, the row positions are used to lay out the connectors again.
            this.LayoutConnectors(new Rect(0, 0, arrangeBounds.Width, arrangeBounds.Height));

            return size;
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            // Taking focus on any press lets the list receive the KeyDown used for Delete.
            this.Focus();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Key == Key.Delete)
            {
                if (this.SelectedItems.Count > 0)
                {
                    if (this.ParentView != null)
                    {
                        // The model is told about the deletion first, with the list's DataContext
                        // as the parent. This happens whether the command or the default removal
                        // follows.
                        if (this.ParentView.DataContext != null && this.ParentView.DataContext is IDiagramModel)
                        {
                            ((IDiagramModel)this.ParentView.DataContext).OnDeleteItem(this.DataContext, this.SelectedItems);
                        }
                    }

                    // If DeleteCommand is set, it replaces the default removal. When it cannot
                    // execute, nothing is removed.
                    if (this.DeleteCommand != null)
                    {
                        if (this.DeleteCommand.CanExecute(this.SelectedItems))
                        {
                            this.DeleteCommand.Execute(this.SelectedItems);
                        }
                    }
                    else
                    {
                        // The loop runs over a copy, so any change to SelectedItems during removal
                        // does not disturb it.
                        List<object> items = new List<object>(this.SelectedItems);
                        foreach (object selectedItem in items)
                        {
                            this.RemoveItemFromSource(selectedItem);
                        }
                    }
                }
            }
        }

        internal void InternalSelectItem(ConnectorListItem item, MouseButtonEventArgs e)
        {
            // A click without Ctrl or Shift replaces the selection instead of adding to it.
            if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
            {
                this.ClearSelection();
            }

            // The anchor is reset when nothing is selected, when there is no anchor, or when the
            // anchor is no longer in the list. A plain click always clears first, so it always
            // moves the anchor; a Shift click keeps it.
            if (_SelectedItems.Count == 0 || _SelectionAnchorItem == null || this.VisualItems.IndexOf(_SelectionAnchorItem) < 0)
            {
                _SelectionAnchorItem = item;
            }

            this._SelectedItem = item;
            this.SelectedItem = item.DataContext;

            // The metadata default is compared by reference and replaced, so the shared default
            // list is never added to.
            if (this.SelectedItems == null || object.ReferenceEquals(this.SelectedItems, ConnectorList.SelectedItemsProperty.GetMetadata(this).DefaultValue))
            {
                this.SelectedItems = new ObservableCollection<object>();
            }

            if (Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftShift))
            {
                // The range runs from the anchor's index to the clicked row's index, swapped if
                // needed so start is not above end. For example, anchor 5 and click 2 selects rows
                // 2 to 5.
                int start = this.VisualItems.IndexOf(_SelectionAnchorItem);
                int end = this.VisualItems.IndexOf(item);

                if (start > end)
                {
                    int newEnd = start;
                    start = end;
                    end = newEnd;
                }

                for (int i = start; i <= end; i++)
                {
                    ConnectorListItem selectItem = this.VisualItems[i];

                    if (!_SelectedItems.Contains(selectItem))
                    {
                        _SelectedItems.Add(selectItem);
                    }

                    selectItem.IsSelected = true;

                    if (selectItem.DataContext != null)
                    {
                        if (!this.SelectedItems.Contains(selectItem.DataContext))
                        {
                            this.SelectedItems.Add(selectItem.DataContext);
                        }
                    }
                }
            }
            else
            {
                // Ctrl or a plain click adds the row, and a repeated click keeps it selected
                // rather than toggling it off. Data is added to SelectedItems only when the row
                // has a DataContext, and without duplicates.
                if (!_SelectedItems.Contains(item))
                {
                    _SelectedItems.Add(item);
                }

                if (item.DataContext != null)
                {
                    if (!this.SelectedItems.Contains(item.DataContext))
                    {
                        this.SelectedItems.Add(item.DataContext);
                    }
                }

                item.IsSelected = true;
            }
        }
        /// <summary>
        /// SelectedItems gets a new list rather than being cleared, so a collection read before
        /// this call keeps its contents.
        /// </summary>
        protected virtual void ClearSelection()
        {
            this.SelectedItem = null;
            this.SelectedItems = new List<object>();

            if (this._SelectedItem != null)
            {
                this._SelectedItem.IsSelected = false;
                this._SelectedItem = null;
                
            }

            foreach (ConnectorListItem item in this._SelectedItems)
            {
                item.IsSelected = false;
            }

            this._SelectedItems.Clear();
        }

        protected virtual void ShowDropEffect(bool canDrop = true)
        {
            if (this.DropFrame != null)
            {
                // Only the frame's opacity changes: fully visible when a drop is possible, hidden
                // otherwise.
                this.DropFrame.Opacity = canDrop ? 1 : 0;
            }
        }

        /// <summary>
        /// Adds to ItemsSource when it is an IList, otherwise to Items.
        /// </summary>
        private void InsertItemToSource(object item)
        {
            if (ItemsSource != null && ItemsSource is System.Collections.IList)
            {
                ((System.Collections.IList)ItemsSource).Add(item);
            }
            else
            {
                Items.Add(item);
            }
        }
        /// <summary>
        /// Removes the connectors of the item's row from the view, then removes the item from
        /// ItemsSource or Items if present. Finally it tells the view through OnItemRemoved.
        /// </summary>
        private void RemoveItemFromSource(object item)
        {
            ConnectorListItem visual = GetVisualForItem(item);

            if (visual != null)
            {
                foreach (Connector connector in visual.Source.QueryConnectors(null))
                {
                    this.ParentView.RemoveVisual(connector);
                }
            }

            if (ItemsSource != null && ItemsSource is System.Collections.IList)
            {
                System.Collections.IList items = (System.Collections.IList)ItemsSource;

                if (items.Contains(item))
                {
                    items.Remove(item);
                }
            }
            else
            {
                if (Items.Contains(item))
                {
                    Items.Remove(item);
                }
            }

            this.ParentView.OnItemRemoved(item);
        }

        #endregion
        #region IDragSource Members

        /// <summary>
        /// As drag source, only a Move effect removes the dragged data from this list. For a list
        /// payload, each entry is removed.
        /// </summary>
        public void OnCompleteDrop(VallaNo.Windows.Behaviors.DragOperationState state, DragDropEffects effects)
        {
            if (effects.HasFlag(DragDropEffects.Move))
            {
                if (state.Data != null)
                {
                    if (state.Data is System.Collections.IList)
                    {
                        foreach (object dataItem in ((IList)state.Data))
                        {
                            this.RemoveItemFromSource(dataItem);
                        }
                    }
                    else
                    {
                        this.RemoveItemFromSource(state.Data);
                    }
                }
            }
        }

        #endregion
        #region IDropTarget Members

        public DragResult QueryFeedback(DragOperationState state)
        {
            // The drag framework's result comes first. The model can only turn a possible drop
            // into no drop, never the reverse.
            DragResult result = DragOps.QueryDrop();

            if (result.CanDrop)
            {
                if (this.ParentView != null)
                {
                    if (this.ParentView.DataContext is IDiagramModel)
                    {
                        if (this.ParentVisual != null)
                        {
                            // The model gets the parent visual's data item and the drag state.
                            // False hides the frame and returns DragResult.None.
                            bool canDrop = ((IDiagramModel)this.ParentView.DataContext).ValidateDrop(DiagramView.GetDataItem(this.ParentVisual), state);

                            if (!canDrop)
                            {
                                ShowDropEffect(false);
                                return DragResult.None;
                            }
                        }
                    }
                }

                this.ShowDropEffect(result.CanDrop);
            }

            return result;
        }

        public void CompleteDrop(DragOperationState state)
        {
            // The frame is hidden first, whatever happens after.
            this.ShowDropEffect(false);

            if (state != null)
            {
                try
                {
                    // A drop back onto the list the drag started from is ignored, and nothing is
                    // inserted.
                    if (VallaNo.Windows.Behaviors.DragOperationState.Current.DragSource == this)
                    {
                        return;
                    }

                    if (state != null)
                    {
                        // TargetModel is set before the model's OnCompleteDrop runs, so the model
                        // can see which list's DataContext received the data.
                        state.TargetModel = this.DataContext;

                        // A list payload is inserted entry by entry, and any other payload as one
                        // item.
                        if (state.Data is IList)
                        {
                            foreach (object dataItem in ((IList)state.Data))
                            {
                                this.InsertItemToSource(dataItem);
                            }
                        }
                        else
                        {
                            this.InsertItemToSource(state.Data);
                        }

                        if (this.ParentVisual != null)
                        {
                            if (this.ParentVisual.ParentView != null && this.ParentVisual.ParentView.DataContext is IDiagramModel)
                            {
                                IDiagramModel model = this.ParentVisual.ParentView.DataContext as IDiagramModel;

                                if (model != null)
                                {
                                    model.OnCompleteDrop(state);
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Exceptions during the drop are published quietly instead of being thrown
                    // back into the drag handling.
                    Error.PublishQuietly(ex);
                }
            }
        }

        #endregion

    }

    #endregion

}
