/*
 * Hosts a WPF diagram editor. Shapes and connectors are DiagramVisual elements placed on the
 * DiagramSurface named in the control template, inside an optional Viewport that handles zoom and
 * scrolling. Visuals come from the Items content, or from ItemsSource and ConnectorItemsSource,
 * where an IDiagramModel in DataContext, a type name or a default turns each item into a visual.
 * InsertVisual and RemoveVisual keep Surface.Children, Shapes, Connectors and the selection in
 * step, and they place nothing until OnApplyTemplate has set Surface. Mouse handlers drive a shape
 * drag, a connector drag and a hidden tracking connector, which becomes a real connector on
 * release when validation and the model agree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Input;
using System.Linq;
using VallaNo.Reflection;
using VallaNo.Windows.Input;

namespace VallaNo.Windows.Controls.Diagrams
{
    /// <summary>
    /// Reprsents a two-dimensional canvas that can contains diagram shapes.
    /// </summary>
    [ContentProperty("Items")]
    public class DiagramView : Control, IDiagramContainer, IDropTarget
    {
        /// <summary>
        /// The attached DataItem value links each visual to the data item it was built from.
        /// FindVisualFromDataItem, FindConnectorFromItem and
        /// OnConnectorItemsSourceCollectionChanged compare it by reference, and GetItemForVisual
        /// reads it to fill SelectedItem.
        /// </summary>
        public static readonly DependencyProperty DataItemProperty = DependencyProperty.RegisterAttached("DataItem", typeof(object), typeof(DiagramView), new PropertyMetadata(null, OnDataItemChanged));
        public static readonly DependencyProperty ItemsSourceProperty =
            Control.RegisterProperty<IEnumerable, DiagramView>("ItemsSource", null);
        public static readonly DependencyProperty ConnectorItemsSourceProperty =
            Control.RegisterProperty<IEnumerable, DiagramView>("ConnectorItemsSource", null);
        public static readonly DependencyProperty ItemHeaderTemplateProperty =
           Control.RegisterProperty<DataTemplate, DiagramView>("ItemHeaderTemplate", null);
        public static readonly DependencyProperty ItemTemplateProperty =
            Control.RegisterProperty<DataTemplate, DiagramView>("ItemTemplate", null);
        public static readonly DependencyProperty ItemTemplateSelectorProperty =
            Control.RegisterProperty<DataTemplateSelector, DiagramView>("ItemTemplateSelector", null);
        public static readonly DependencyProperty SelectedItemProperty =
            Control.RegisterProperty<object, DiagramView>("SelectedItem", null);
        public static readonly DependencyProperty SelectedVisualProperty =
            Control.RegisterProperty<DiagramVisual, DiagramView>("SelectedVisual", null);
        /// <summary>
        /// InsertVisual and TransformToGrid read this each time a shape is placed. The shape drag
        /// operation gets a copy of it in OnApplyTemplate.
        /// </summary>
        public static readonly DependencyProperty SnapToGridProperty =
            Control.RegisterProperty<bool, DiagramView>("SnapToGrid", true);
        /// <summary>
        /// This is the grid pitch in surface units. TransformToGrid treats any value below 1 as 1.
        /// </summary>
        public static readonly DependencyProperty GridSizeProperty =
             Control.RegisterProperty<double, DiagramView>("GridSize", 16.0d);
        public static readonly DependencyProperty ConstrainShapesToBoundsProperty =
             Control.RegisterProperty<bool, DiagramView>("ConstrainShapesToBounds", true);
        public static readonly DependencyProperty DeleteCommandProperty =
            Control.RegisterProperty<ICommand, DiagramView>("DeleteCommand", null);
        /// <summary>
        /// This is a member path read from each data item. The value's string is resolved with
        /// Type.GetType to pick the shape class. It outranks ShapeType but not an IDiagramModel
        /// DataContext.
        /// </summary>
        public static readonly DependencyProperty ShapeTypePathProperty =
            Control.RegisterProperty<string, DiagramView>("ShapeTypePath", string.Empty);
        public static readonly DependencyProperty ShapeTypeProperty =
            Control.RegisterProperty<Type, DiagramView>("ShapeType", null);
        /// <summary>
        /// XPath and YPath are member paths for an item's position. They are read when a visual is
        /// created and written back by SyncBoundLocation.
        /// </summary>
        public static readonly DependencyProperty XPathProperty =
            Control.RegisterProperty<string, DiagramView>("XPath", string.Empty);
        public static readonly DependencyProperty YPathProperty =
            Control.RegisterProperty<string, DiagramView>("YPath", string.Empty);
        public static readonly DependencyProperty ConnectorTypePathProperty =
            Control.RegisterProperty<string, DiagramView>("ConnectorTypePath", string.Empty);
        public static readonly DependencyProperty ConnectorTypeProperty =
            Control.RegisterProperty<Type, DiagramView>("ConnectorType", null);
        public static readonly DependencyProperty ConnectorSourcePathProperty =
            Control.RegisterProperty<string, DiagramView>("ConnectorSourcePath", string.Empty);
        public static readonly DependencyProperty ConnectorTargetPathProperty =
            Control.RegisterProperty<string, DiagramView>("ConnectorTargetPath", string.Empty);
        /// <summary>
        /// An empty value or "*" makes the whole data item the header of a HeaderedShapeVisual.
        /// </summary>
        public static readonly DependencyProperty HeaderPathProperty =
            Control.RegisterProperty<string, DiagramView>("HeaderPath", string.Empty);
        /// <summary>
        /// A null value leaves each created ShapeVisual's own ConnectionPointFlags as they are.
        /// </summary>
        public static readonly DependencyProperty DefaultConnectionPointFlagsProperty =
            Control.RegisterProperty<StandardConnectionPointFlags?, DiagramView>("DefaultConnectionPointFlags", null);
        /// <summary>
        /// The default requires both ends. ValidateConnector rejects a connector that lacks a
        /// required end. When a shape is removed, RemoveVisual deletes its connectors at a required
        /// end and only detaches them at an optional one.
        /// </summary>
        public static readonly DependencyProperty ConnectorDragBehaviorProperty =
            Control.RegisterProperty<ConnectorDragBehaviors?, DiagramView>("ConnectorDragBehavior", ConnectorDragBehaviors.RequireSource | ConnectorDragBehaviors.RequireTarget);
        public static readonly DependencyProperty EnableEmptySelectionProperty =
            Control.RegisterProperty<bool, DiagramView>("EnableEmptySelection", true);
        /// <summary>
        /// OnConnectorMovableEndsChanged copies this value onto every connector and onto the
        /// tracking connector whenever it changes.
        /// </summary>
        public static readonly DependencyProperty ConnectorMovableEndsProperty =
            Control.RegisterProperty<ConnectorEnds, DiagramView>("ConnectorMovableEnds", ConnectorEnds.Both);
        public static readonly DependencyProperty EnableAutoScrollProperty =
            Control.RegisterProperty<bool, DiagramView>("EnableAutoScroll", true);
        public static readonly DependencyProperty AutoLayoutInvocationProperty =
            Control.RegisterProperty<IInvocation, DiagramView>("AutoLayoutInvocation", null);
        public static readonly DependencyProperty ZoomProperty =
            Control.RegisterProperty<double, DiagramView>("Zoom", 1.0d);
        public static readonly DependencyProperty FitToContentInvocationProperty =
             Control.RegisterProperty<IInvocation, DiagramView>("FitToContentInvocation", null);
        public static readonly DependencyProperty StatusTextStyleProperty =
              Control.RegisterProperty<Style, DiagramView>("StatusTextStyle", null);
        public static readonly DependencyProperty ViewportFeaturesProperty =
            Control.RegisterProperty<ViewportFlags, DiagramView>("ViewportFeatures",
                ViewportFlags.AllowZoom | ViewportFlags.AllowPan);
        /// <summary>
        /// Items holds content declared in XAML or copied from an observable ItemsSource, whether
        /// raw data or visuals. Shapes and Connectors hold only the visuals actually placed on the
        /// surface, and InsertVisual and RemoveVisual keep them in step with Surface.Children.
        /// </summary>
        private ObservableCollection<object> _Items = new ObservableCollection<object>();
        private ObservableCollection<DiagramVisual> _Shapes = new ObservableCollection<DiagramVisual>();
        private ObservableCollection<Connector> _Connectors = new ObservableCollection<Connector>();

        /// <summary>
        /// This is a bit set of deferred work. QueueOperation fills it and OnCheckViewOperations
        /// empties it on the timer tick.
        /// </summary>
        private DiagramOperationFlags _QueuedOperations;
        private DispatcherTimer _OperationTimer;
        public DiagramView()
        {
            this.DefaultStyleKey = typeof(DiagramView);
            this.Loaded += OnLoaded;
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Content declared through Items is bound here, once the template has supplied
            // Surface. The rebind in OnApplyTemplate only loads an observable ItemsSource.
            if (this.Items.Count > 0)
            {
                this.BindVisuals(true);
            }
        }

        /// <summary>
        /// A null object yields null, so GetItemForVisual can pass a missing visual without
        /// checking it first.
        /// </summary>
        public static object GetDataItem(DependencyObject obj)
        {
            if (obj == null)
            {
                return null;
            }
            return obj.GetValue(DataItemProperty);
        }

        public static void SetDataItem(DependencyObject obj, object value)
        {
            if (obj != null)
            {
                obj.SetValue(DataItemProperty, value);
            }
        }

        /// <summary>
        /// Flags accumulate with OR, so queueing BindShapes and then BindConnectors before a tick
        /// runs both on that tick. The timer is made once, on first use, with a half-second
        /// interval on this control's dispatcher, and OnCheckViewOperations handles its ticks.
        /// </summary>
        public void QueueOperation(DiagramOperationFlags which)
        {
            _QueuedOperations |= which;
            if (_OperationTimer == null)
            {
                _OperationTimer = new DispatcherTimer(TimeSpan.FromSeconds(0.5), DispatcherPriority.Normal,
                    OnCheckViewOperations, this.Dispatcher);
            }
        }
        /// <summary>
        /// This is true only when every requested bit is set. With only BindShapes queued, asking
        /// for BindShapes | BindConnectors returns false.
        /// </summary>
        public bool HasQueuedOperation(DiagramOperationFlags which)
        {
            return (_QueuedOperations & which) == which;
        }
        void ClearQueuedOperation(DiagramOperationFlags which)
        {
            _QueuedOperations &= ~which;
        }
        private void OnCheckViewOperations(object sender, EventArgs e)
        {
            if (this.HasQueuedOperation(DiagramOperationFlags.BindShapes))
            {
                // Each flag is cleared before its work runs, so an operation queued again during
                // the rebind stays pending for a later tick. Shapes are rebound before connectors
                // in the same tick, and FindConnectionPoint searches Shapes when connector keys
                // are resolved.
                this.ClearQueuedOperation(DiagramOperationFlags.BindShapes);
                this.BindVisuals(true);
            }
            if (this.HasQueuedOperation(DiagramOperationFlags.BindConnectors))
            {
                this.ClearQueuedOperation(DiagramOperationFlags.BindConnectors);
                BindConnectors();
            }
        }
        public ObservableCollection<object> Items
        {
            get {
                if (_Items == null)
                {
                    _Items = new System.Collections.ObjectModel.ObservableCollection<object>();
                    _Items.CollectionChanged += this.OnItemsChanged;
                }
                return _Items;
            }
        }
        public ObservableCollection<DiagramVisual> Shapes
        {
            get {
                if (_Shapes == null)
                {
                    _Shapes = new System.Collections.ObjectModel.ObservableCollection<DiagramVisual>();
                    _Shapes.CollectionChanged += this.OnItemsChanged;
                }
                return _Shapes;
            }
        }
        public ObservableCollection<Connector> Connectors
        {
            get
            {
                if (_Connectors == null)
                {
                    _Connectors = new ObservableCollection<Connector>();
                    _Connectors.CollectionChanged += this.OnConnectorsChanged;
                }
                return _Connectors;
            }
        }
        /// <summary>
        /// Changes are ignored until a template has supplied Surface. Every added or removed entry
        /// is cast to DiagramVisual in these loops. New entries are inserted before old ones are
        /// removed, so a Replace swaps one visual for another.
        /// </summary>
        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.Surface != null)
            {
                if (e.NewItems != null)
                {
                    foreach (DiagramVisual item in e.NewItems)
                    {
                        this.InsertVisual(item);
                    }
                }
                if (e.OldItems != null)
                {
                    foreach (DiagramVisual item in e.OldItems)
                    {
                        this.RemoveVisual(item);
                    }
                }
            }
        }
        /// <summary>
        /// This follows the same pattern as OnItemsChanged, but for connectors. New ones go through
        /// InsertVisual, which also validates them, and old ones go through RemoveVisual.
        /// </summary>
        private void OnConnectorsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.Surface != null)
            {
                if (e.NewItems != null)
                {
                    foreach (Connector item in e.NewItems)
                    {
                        this.InsertVisual(item);
                    }
                }
                if (e.OldItems != null)
                {
                    foreach (Connector item in e.OldItems)
                    {
                        this.RemoveVisual(item);
                    }
                }
            }
        }
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)this.GetValue(ItemTemplateProperty); }
            set { this.SetValue(ItemTemplateProperty, value); }
        }
        public DataTemplateSelector ItemTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(ItemTemplateSelectorProperty); }
            set { SetValue(ItemTemplateSelectorProperty, value); }
        }

        public DataTemplate ItemHeaderTemplate
        {
            get { return (DataTemplate)GetValue(ItemHeaderTemplateProperty); }
            set { SetValue(ItemHeaderTemplateProperty, value); }
        }

        public IEnumerable ConnectorItemsSource
        {
            get { return (IEnumerable)GetValue(ConnectorItemsSourceProperty); }
            set { SetValue(ConnectorItemsSourceProperty, value); }
        }
        public ICommand DeleteCommand
        {
            get { return (ICommand)GetValue(DeleteCommandProperty); }
            set { SetValue(DeleteCommandProperty, value); }
        }
        public IInvocation AutoLayoutInvocation
        {
            get { return (IInvocation)GetValue(AutoLayoutInvocationProperty); }
            set { SetValue(AutoLayoutInvocationProperty, value); }
        }
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
        public DiagramVisual SelectedVisual
        {
            get { return (DiagramVisual)GetValue(SelectedVisualProperty); }
            set { SetValue(SelectedVisualProperty, value); }
        }
        public bool SnapToGrid
        {
            get { return (bool)GetValue(SnapToGridProperty); }
            set { SetValue(SnapToGridProperty, value); }
        }
        public bool EnableAutoScroll
        {
            get { return (bool)GetValue(EnableAutoScrollProperty); }
            set { SetValue(EnableAutoScrollProperty, value); }
        }
        public double GridSize
        {
            get { return (double)GetValue(GridSizeProperty); }
            set { SetValue(GridSizeProperty, value); }
        }
        public bool ConstrainShapesToBounds
        {
            get { return (bool)GetValue(ConstrainShapesToBoundsProperty); }
            set { SetValue(ConstrainShapesToBoundsProperty, value); }
        }
        public string ShapeTypePath
        {
            get { return (string)GetValue(ShapeTypePathProperty); }
            set { SetValue(ShapeTypePathProperty, value); }
        }
        public Type ShapeType
        {
            get { return (Type)GetValue(ShapeTypeProperty); }
            set { SetValue(ShapeTypeProperty, value); }
        }
        public string XPath
        {
            get { return (string)GetValue(XPathProperty); }
            set { SetValue(XPathProperty, value); }
        }
        public string YPath
        {
            get { return (string)GetValue(YPathProperty); }
            set { SetValue(YPathProperty, value); }
        }
        public string ConnectorTypePath
        {
            get { return (string)GetValue(ConnectorTypePathProperty); }
            set { SetValue(ConnectorTypePathProperty, value); }
        }
        public Type ConnectorType
        {
            get { return (Type)GetValue(ConnectorTypeProperty); }
            set { SetValue(ConnectorTypeProperty, value); }
        }
        public string ConnectorSourcePath
        {
            get { return (string)GetValue(ConnectorSourcePathProperty); }
            set { SetValue(ConnectorSourcePathProperty, value); }
        }
        public string ConnectorTargetPath
        {
            get { return (string)GetValue(ConnectorTargetPathProperty); }
            set { SetValue(ConnectorTargetPathProperty, value); }
        }
        public string HeaderPath
        {
            get { return (string)GetValue(HeaderPathProperty); }
            set { SetValue(HeaderPathProperty, value); }
        }
        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }
        public IInvocation FitToContentInvocation
        {
            get { return (IInvocation)GetValue(FitToContentInvocationProperty); }
            set { SetValue(FitToContentInvocationProperty, value); }
        }
        public StandardConnectionPointFlags? DefaultConnectionPointFlags
        {
            get { return (StandardConnectionPointFlags?)GetValue(DefaultConnectionPointFlagsProperty); }
            set { SetValue(DefaultConnectionPointFlagsProperty, value); }
        }
        public ConnectorDragBehaviors ConnectorDragBehavior
        {
            get { return (ConnectorDragBehaviors)GetValue(ConnectorDragBehaviorProperty); }
            set { SetValue(ConnectorDragBehaviorProperty, value); }
        }
        public ConnectorEnds ConnectorMovableEnds
        {
            get { return (ConnectorEnds)GetValue(ConnectorMovableEndsProperty); }
            set { SetValue(ConnectorMovableEndsProperty, value); }
        }
        public bool EnableEmptySelection
        {
            get { return (bool)GetValue(EnableEmptySelectionProperty); }
            set { SetValue(EnableEmptySelectionProperty, value); }
        }
        public Style StatusTextStyle
        {
            get { return (Style)GetValue(StatusTextStyleProperty); }
            set { SetValue(StatusTextStyleProperty, value); }
        }
        public ViewportFlags ViewportFeatures
        {
            get { return (ViewportFlags)GetValue(ViewportFeaturesProperty); }
            set { SetValue(ViewportFeaturesProperty, value); }
        }
        private static void OnDataItemChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// The base handler runs first. Only the properties listed here get extra handling: the two
        /// item sources, SelectedVisual, ConnectorMovableEnds, the two invocations and Zoom.
        /// </summary>
        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);
            if (e.Property == ItemsSourceProperty)
            {
                this.OnItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue);
            }
            else if (e.Property == ConnectorItemsSourceProperty)
            {
                this.OnConnectorItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue);
            }
            else if (e.Property == ItemTemplateProperty)
            {
            }
            else if (e.Property == SelectedVisualProperty)
            {
                this.OnSelectedVisualChanged((DiagramVisual)e.OldValue, (DiagramVisual)e.NewValue);
            }
            else if (e.Property == ConnectorMovableEndsProperty)
            {
                this.OnConnectorMovableEndsChanged((ConnectorEnds)e.OldValue, (ConnectorEnds)e.NewValue);
            }
            else if (e.Property == AutoLayoutInvocationProperty)
            {
                this.OnAutoLayoutInvocationChanged((IInvocation)e.OldValue, (IInvocation)e.NewValue);
            }
            else if (e.Property == FitToContentInvocationProperty)
            {
                this.OnFitToContentInvocationChanged((IInvocation)e.OldValue, (IInvocation)e.NewValue);
            }
            else if (e.Property == ZoomProperty)
            {
                this.OnZoomChanged((double)e.OldValue, (double)e.NewValue);
            }
        }
        /// <summary>
        /// The invocation's Action is replaced, so invoking it from outside runs DoAutoLayout on
        /// this view. A null new value wires nothing.
        /// </summary>
        protected void OnAutoLayoutInvocationChanged(IInvocation oldValue, IInvocation newValue)
        {
            if (newValue != null)
            {
                newValue.Action = context => this.DoAutoLayout();
            }
        }
        protected void OnFitToContentInvocationChanged(IInvocation oldValue, IInvocation newValue)
        {
            if (newValue != null)
            {
                // Viewport is checked when the invocation runs, not when it is wired. Invoking it
                // before the template has supplied a Viewport does nothing.
                newValue.Action = context =>
                {
                    if (this.Viewport != null)
                    {
                        this.Viewport.FitToContent();
                    }
                };
            }
        }
        /// <summary>
        /// Zoom is kept as a property here and mirrored to the Viewport. OnApplyTemplate calls this
        /// again, so a value set before the template loaded still reaches the Viewport.
        /// </summary>
        protected void OnZoomChanged(double oldValue,
            double newValue)
        {
            if (this.Viewport != null)
            {
                this.Viewport.Zoom = newValue;
            }
        }
        /// <summary>
        /// This lays the shapes out left to right in rows with a 32-unit margin and wraps after
        /// itemsPerRow shapes. Each row is as tall as its tallest shape. InsertVisual adds to
        /// Shapes only once Surface is set, so a non-empty Shapes means Surface is available here.
        /// </summary>
        public void DoAutoLayout()
        {
            if (this.Shapes.Count == 0)
            {
                return;
            }
            double margin = 32;
            Size canvasSize = new Size(this.Surface.ActualWidth, this.Surface.ActualHeight);
            double totalWidth = this.Shapes.Sum(s => s.ActualWidth);
            // In the traces below, every shape is 200 wide and 100 high, so avgWidth is 200 and
            // avgHeight is 100.
            double avgWidth = this.Shapes.Average(s => s.ActualWidth);
            double avgHeight = this.Shapes.Average(s => s.ActualHeight);
            if (avgWidth > 0)
            {
                // cols is a minimum row count taken from the control's own height. With
                // ActualHeight 200 and shapes 100 high it is 2, and the next line never lets it
                // fall below 2.
                int cols = (int)(avgHeight > 0 ? this.ActualHeight / avgHeight : 2);
                cols = Math.Max(2, cols);
                // With a 900-wide surface, 900 / 200 = 4.5, which Math.Round turns into 4 per row
                // because halves round to even. With 20 shapes, rows is 20 / 4 = 5, which is not
                // below 2, so 4 per row stands.
                int itemsPerRow = Math.Max(1, (int)Math.Round(canvasSize.Width / avgWidth, 0));
                int rows = this.Shapes.Count / itemsPerRow;
                // When too few rows would result, the count is spread over cols rows instead. With
                // 5 shapes, 4 per row and cols 6, rows becomes 6 and itemsPerRow becomes 5 / 6 + 1
                // = 1, so there is one shape per row.
                if (rows < cols)
                {
                    rows = cols;
                    itemsPerRow = (this.Shapes.Count / rows) + (this.Shapes.Count % itemsPerRow == 0 ? 0 : 1);
                }
                Point transPoint = new Point(margin, margin);
                double maxHeight = 0;
                int columnCount = 0;
                for (int i = 0; i < this.Shapes.Count; i++)
                {
                    DiagramVisual shape = this.Shapes[i];
                    shape.MoveTo(transPoint.X, transPoint.Y);
                    columnCount++;
                    maxHeight = Math.Max(maxHeight, shape.ActualHeight);
                    // While the row has room, X advances by this shape's width plus the margin and
                    // is then floored to a multiple of 16. Starting at 32 with a 200-wide shape,
                    // 264 becomes 256, and the next step turns 488 into 480.
                    if (columnCount < itemsPerRow)
                    {
                        transPoint.X += shape.ActualWidth + margin;
                        // snap to 16px
                        transPoint.X -= (transPoint.X % 16.0d);
                    }
                    else
                    {
                        // When the row is full, X returns to the margin and Y drops by the row's
                        // tallest shape plus the margin. From Y 32 with 100-high shapes, the next
                        // row starts at 164.
                        columnCount = 0;
                        transPoint.X = margin;
                        transPoint.Y += maxHeight + margin;
                        maxHeight = 0;
                    }
                }
                // Connectors are updated only after every shape has moved, so each one is
                // recomputed against the final positions.
                foreach (Connector connector in this.Connectors)
                {
                    connector.Update();
                }
            }
        }
        /// <summary>
        /// Only sources that raise INotifyCollectionChanged are loaded. Such a source replaces the
        /// contents of Items and is rebuilt into visuals. Any other IEnumerable leaves Items and
        /// the visuals as they are. The handler leaves the old source before joining the new one.
        /// OnApplyTemplate passes the same value as both old and new, and this order keeps it
        /// subscribed just once.
        /// </summary>
        protected virtual void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue != null && oldValue is INotifyCollectionChanged)
            {
                (oldValue as INotifyCollectionChanged).CollectionChanged -= this.OnItemsSourceCollectionChanged;
            }
            if (newValue != null && newValue is INotifyCollectionChanged)
            {
                (newValue as INotifyCollectionChanged).CollectionChanged += this.OnItemsSourceCollectionChanged;
                this.ClearVisuals();
                this.Items.Clear();
                foreach (object item in newValue)
                {
                    this.Items.Add(item);
                }
                this.BindVisuals(true);
            }
        }
        /// <summary>
        /// Each new source item becomes a visual through GenerateVisualFromItem and is inserted.
        /// Removed items are matched to visuals by DataItem reference. A Reset carries neither
        /// list, so it changes nothing here. Replace inserts the new visual before removing the old
        /// one.
        /// </summary>
        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    DiagramVisual visual = this.GenerateVisualFromItem(item);
                    if (visual != null)
                    {
                        this.InsertVisual(visual);
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    DiagramVisual match = this.FindVisualFromDataItem(item);
                    if (match != null)
                    {
                        this.RemoveVisual(match);
                    }
                }
            }
        }

        /// <summary>
        /// This uses the same subscription pattern as OnItemsSourceChanged. An observable connector
        /// source removes every current connector and then binds all of its items.
        /// </summary>
        protected virtual void OnConnectorItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue != null && oldValue is INotifyCollectionChanged)
            {
                (oldValue as INotifyCollectionChanged).CollectionChanged -= this.OnConnectorItemsSourceCollectionChanged;
            }
            if (newValue != null && newValue is INotifyCollectionChanged)
            {
                (newValue as INotifyCollectionChanged).CollectionChanged += this.OnConnectorItemsSourceCollectionChanged;
                this.ClearConnectors();
                this.BindConnectors();
            }
        }
        private void OnConnectorItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    // This check matters when CompleteConnectorDrag adds the data item of a
                    // connector it has just inserted. That connector already carries the item as
                    // its DataItem, so no second connector is created for it.
                    Connector existingConnector = (from match in _Connectors where GetDataItem(match) == item select match).FirstOrDefault();
                    if (existingConnector == null)
                    {
                        Connector newConnector = CreateConnectorFromItem(item);
                        if (newConnector != null)
                        {
                            this.InsertVisual(newConnector);
                        }
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    Connector match = this.FindConnectorFromItem(item);
                    if (match != null)
                    {
                        this.RemoveVisual(match);
                    }
                }
            }
        }
        /// <summary>
        /// SelectedItem follows SelectedVisual through GetItemForVisual. A null visual clears
        /// SelectedItem as well.
        /// </summary>
        protected virtual void OnSelectedVisualChanged(DiagramVisual oldItem, DiagramVisual newItem)
        {
            this.SelectedItem = this.GetItemForVisual(newItem);
        }
        protected virtual void OnConnectorMovableEndsChanged(ConnectorEnds oldValue, ConnectorEnds newValue)
        {
            if (this.trackingConnector != null)
            {
                this.trackingConnector.MovableEnds = newValue;
            }
            foreach (Connector connector in this.Connectors)
            {
                connector.MovableEnds = newValue;
            }
        }
        /// <summary>
        /// This prefers the attached DataItem and falls back to the visual's DataContext. A null
        /// visual yields null, because GetDataItem returns null for it before the null check is
        /// reached.
        /// </summary>
        public object GetItemForVisual(DiagramVisual visual)
        {
            object value = GetDataItem(visual);
            if (value == null)
            {
                if (visual == null)
                {
                    return null;
                }
                return visual.DataContext;
            }
            return value;
        }
        internal DiagramSurface Surface { get; private set; }
        /// <summary>
        /// Each template application builds fresh drag operations and a fresh tracking connector
        /// against the new Surface. SnapToGrid, GridSize and ConstrainShapesToBounds are copied as
        /// they stand at this moment. Dragged elements are raised to DRAG_Z and return to NORMAL_Z,
        /// and connector drags never snap.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.Viewport = this.GetTemplateChild<VallaNo.Windows.Controls.Viewport>("Viewport", false);
            this.Surface = this.GetTemplateChild<VallaNo.Windows.Controls.Diagrams.DiagramSurface>("Surface", false);
            if (this.Viewport != null)
            {
                this.Viewport.Container = this;
            }
            // SETUP DRAG OPERATIONS
            shapeDrag = new CanvasDragOperation<ShapeVisual>(this.Surface);
            shapeDrag.SnapToGrid = this.SnapToGrid;
            shapeDrag.GridSize = this.GridSize;
            shapeDrag.ConstrainShapesToBounds = this.ConstrainShapesToBounds;
            shapeDrag.NormalZIndex = NORMAL_Z;
            shapeDrag.DragZIndex = DRAG_Z;
            
            connectorDrag = new ConnectorDragOperation<Connector>(this.Surface);
            connectorDrag.SnapToGrid = false;
            connectorDrag.GridSize = this.GridSize;
            connectorDrag.ConstrainShapesToBounds = this.ConstrainShapesToBounds;
            connectorDrag.NormalZIndex = NORMAL_Z;
            connectorDrag.DragZIndex = DRAG_Z;

            // The tracking connector is the hidden line shown while a new connection is dragged
            // out from a connection point. Its Tag marks it, so ValidateConnector never counts it
            // as a duplicate. RemoveVisual refuses to remove it, so it stays on the surface
            // through ClearVisuals.
            trackingConnector = new Connector();
            trackingConnector.Visibility = Visibility.Collapsed;
            trackingConnector.ParentView = this;
            trackingConnector.Tag = TRACKING_CONNECTOR;
            trackingConnector.MovableEnds = this.ConnectorMovableEnds;
            this.Surface?.Children.Add(trackingConnector);
            Panel.SetZIndex(trackingConnector, CONNECTOR_Z);
            // Before this point InsertVisual placed nothing, so an observable ItemsSource is
            // rebuilt now that Surface exists. The invocations and Zoom are then pushed again, so
            // values set before the template loaded take effect.
            this.OnItemsSourceChanged(this.ItemsSource, this.ItemsSource);
            // setup built-in invocations
            this.OnAutoLayoutInvocationChanged(null, this.AutoLayoutInvocation);
            this.OnFitToContentInvocationChanged(null, this.FitToContentInvocation);
            this.OnZoomChanged(this.Zoom, this.Zoom);
        }
        /// <summary>
        /// The children are copied first, because RemoveVisual takes elements out of
        /// Surface.Children and the live collection cannot be walked while it changes. Every child
        /// is cast to DiagramVisual. The tracking connector remains, since RemoveVisual returns
        /// early for it.
        /// </summary>
        protected virtual void ClearVisuals()
        {
            if (this.Surface != null)
            {
                lock (this.Surface.Children)
                {
                    List<DiagramVisual> copy = new List<DiagramVisual>();
                    foreach (DiagramVisual visual in this.Surface.Children)
                    {
                        copy.Add(visual);
                    }
                    foreach (DiagramVisual visual in copy)
                    {
                        this.RemoveVisual(visual);
                    }
                }
            }
        }
        /// <summary>
        /// An Items entry that is already a DiagramVisual is placed as it is, after its ParentView
        /// is set. Any other entry becomes a visual through GenerateVisualFromItem, and an entry
        /// that yields no visual is skipped. With clear set to false, the new visuals are appended
        /// to those already on the surface.
        /// </summary>
        protected virtual void BindVisuals(bool clear = true)
        {
            if (clear)
            {
                this.ClearVisuals();
            }
            foreach (object item in this.Items)
            {
                DiagramVisual visual = null;
                if (item is DiagramVisual)
                {
                    visual = item as DiagramVisual;
                    if (visual != null)
                    {
                        visual.ParentView = this;
                    }
                }
                else
                {
                    visual = this.GenerateVisualFromItem(item);
                }
                if (visual != null)
                {
                    this.InsertVisual(visual);
                }
            }
        }
        /// <summary>
        /// This walks Items exactly as BindVisuals(false) does and leaves the surface uncleared.
        /// InsertVisual skips any visual already on the surface, so repeating the call adds nothing
        /// twice.
        /// </summary>
        protected virtual void TransferContentVisuals()
        {
            foreach (object item in this.Items)
            {
                DiagramVisual visual = null;
                if (item is DiagramVisual)
                {
                    visual = item as DiagramVisual;
                    if (visual != null)
                    {
                        visual.ParentView = this;
                    }
                }
                else
                {
                    visual = this.GenerateVisualFromItem(item);
                }
                if (visual != null)
                {
                    this.InsertVisual(visual);
                }
            }
        }
        protected DiagramVisual FindVisualFromDataItem(object item)
        {
            // The DataItem is compared by reference, so the first shape bound to that exact object
            // wins, and an equal but distinct copy is not found.
            return (from visual in this.Shapes where GetDataItem(visual) == item select visual).FirstOrDefault();
        }
        /// <summary>
        /// A visual passed in as data becomes its own DataItem, so FindVisualFromDataItem can
        /// locate it later. Any other item is built by CreateVisualFromItem, which sets DataItem
        /// itself.
        /// </summary>
        protected DiagramVisual GenerateVisualFromItem(object item)
        {
            DiagramVisual visual = item as DiagramVisual;
            if (visual == null)
            {
                visual = this.CreateVisualFromItem(item);
            }
            else
            {
                SetDataItem(visual, item);
            }
            if (visual != null)
            {
                visual.ParentView = this;
            }
            return visual;
        }
        /// <summary>
        /// The visual is chosen in this order: an IDiagramModel in DataContext, the type name read
        /// through ShapeTypePath, ShapeType, or else a plain 200 by 128 ShapeVisual. The first
        /// source that applies decides, even when it yields null.
        /// </summary>
        protected DiagramVisual CreateVisualFromItem(object item)
        {
            DiagramVisual visual = null;
            if (this.DataContext != null && this.DataContext is IDiagramModel)
            {
                IDiagramModel model = (IDiagramModel)this.DataContext;
                visual = model.CreateVisualFromItem(item);
                model.PrepareVisualFromItem(visual, item);
            }
            else if (!string.IsNullOrEmpty(this.ShapeTypePath))
            {
                object shapeType = ReflectionUtility.GetValue(item, this.ShapeTypePath);
                if (shapeType != null)
                {
                    // Type.GetType resolves the string read from the item. A name without an
                    // assembly qualification is only found in the calling assembly or the core
                    // library.
                    visual = Activator.CreateInstance(Type.GetType(shapeType.ToString())) as DiagramVisual;
                }
            }
            else if (this.ShapeType != null)
            {
                visual = Activator.CreateInstance(this.ShapeType) as DiagramVisual;
            }
            else
            {
                visual = new ShapeVisual();
                visual.Width = 200;
                visual.Height = 128;
            }
            // Each created visual gets the item as its DataItem. A ShapeVisual also shows the item
            // as Content, using the template from GetItemTemplate.
            if (visual != null)
            {
                SetDataItem(visual, item);
                if (visual is ShapeVisual)
                {
                    ShapeVisual shapeVisual = ((ShapeVisual)visual);
                    shapeVisual.Content = item;
                    shapeVisual.ContentTemplate = this.GetItemTemplate(item);
                    if (this.DefaultConnectionPointFlags != null)
                    {
                        shapeVisual.ConnectionPointFlags = this.DefaultConnectionPointFlags.Value;
                    }
                }
                if (visual is HeaderedShapeVisual)
                {
                    HeaderedShapeVisual shapeVisual = ((HeaderedShapeVisual)visual);
                    // An empty HeaderPath or "*" makes the whole item the header. Any other path
                    // reads that member of the item.
                    if (!string.IsNullOrEmpty(this.HeaderPath) && string.Compare(this.HeaderPath, "*") != 0)
                    {
                        shapeVisual.Header = ReflectionUtility.GetValue(item, this.HeaderPath);
                    }
                    else
                    {
                        shapeVisual.Header = item;
                    }
                    shapeVisual.HeaderTemplate = this.ItemHeaderTemplate;
                }
                // Position comes from XPath and YPath, with 0.0 passed to ReflectionUtility as the
                // fallback. YPath is read only when XPath is set.
                if (!string.IsNullOrEmpty(this.XPath))
                {
                    visual.X = ReflectionUtility.GetValue<double>(item, this.XPath, 0.0d);
                    visual.Y = ReflectionUtility.GetValue<double>(item, this.YPath, 0.0d);
                }
            }
            return visual;
        }
        /// <summary>
        /// When a selector is set it takes precedence and ItemTemplate is ignored.
        /// </summary>
        protected DataTemplate GetItemTemplate(object item)
        {
            if (this.ItemTemplateSelector != null)
            {
                return this.ItemTemplateSelector.SelectTemplate(item, this);
            }
            return this.ItemTemplate;
        }
        /// <summary>
        /// This overload places the visual at its own current X and Y.
        /// </summary>
        public void InsertVisual(DiagramVisual visual)
        {
            InsertVisual(visual, new Point(visual.X, visual.Y));
        }
        /// <summary>
        /// Nothing happens without a Surface or when the visual is already a child, so inserting
        /// twice is harmless. A connector is placed only if ValidateConnector accepts it. A shape
        /// is snapped first when SnapToGrid is on, so (37, 50) on a 16 grid lands at (32, 48).
        /// </summary>
        public void InsertVisual(DiagramVisual visual, Point location)
        {
            if (this.Surface != null && !this.Surface.Children.Contains(visual))
            {
                if (visual is Connector)
                {
                    Connector connector = (Connector)visual;
                    if (this.ValidateConnector(connector))
                    {
                        ControlUtility.SetVisualLocation(visual, location);
                        if (!this.Surface.Children.Contains(visual))
                        {
                            this.Surface.Children.Add(visual);
                        }
                        if (!this.Connectors.Contains(connector))
                        {
                            // Z-index 2 keeps connectors above resting shapes at 0 and dragged
                            // shapes at 1.
                            Panel.SetZIndex(connector, CONNECTOR_Z);
                            this.Connectors.Add(connector);
                            // containing control needs connectors to bind first,
                            // so by necessity we have to update afterwards.
                            connector.Update();
                        }
                    }
                }
                else
                {
                    if (this.SnapToGrid)
                    {
                        location = this.TransformToGrid(location);
                    }
                    // apply VisualLocation attached properties
                    ControlUtility.SetVisualLocation(visual, location);
                    if (!this.Surface.Children.Contains(visual))
                    {
                        this.Surface.Children.Add(visual);
                        // The visual's X and Y are written back into its data item through XPath
                        // and YPath right after it joins the surface.
                        this.SyncBoundLocation(visual);
                    }
                    if (!this.Shapes.Contains(visual))
                    {
                        // Resting shapes sit on the lowest layer, below dragged shapes and
                        // connectors.
                        Panel.SetZIndex(visual, NORMAL_Z);
                        this.Shapes.Add(visual);
                    }
                }
            }
        }
        public void InsertVisuals(IEnumerable<DiagramVisual> items)
        {
            foreach (DiagramVisual visual in items)
            {
                this.InsertVisual(visual);
            }
        }
        public void RemoveVisuals(IEnumerable<DiagramVisual> items)
        {
            foreach (DiagramVisual visual in items)
            {
                this.RemoveVisual(visual);
            }
        }
        /// <summary>
        /// Null and the tracking connector are ignored. The model and the BeforeVisualRemoved
        /// listeners hear of the removal first, while the visual is still in every collection. It
        /// then leaves Shapes or Connectors, its connectors are dealt with, and it is dropped from
        /// the selection and from the surface. VisualRemoved is raised last.
        /// </summary>
        public void RemoveVisual(DiagramVisual item)
        {
            if (item != null)
            {
                if (item == this.trackingConnector)
                {
                    return;
                }
                this.OnBeforeVisualRemoved(item);
                if (item is ShapeVisual && this.Shapes.Contains(item))
                {
                    this.Shapes.Remove(item);
                }
                if (this.Shapes.Contains(item))
                {
                    this.Shapes.Remove(item);
                }
                if (item is Connector)
                {
                    Connector connector = item as Connector;
                    if (connector != null && this.Connectors.Contains(connector))
                    {
                        // Disconnect runs while the connector is still listed in Connectors, and
                        // it is removed from the list afterwards.
                        connector.Disconnect();
                        this.Connectors.Remove(connector);
                    }
                }
                else
                {
                    // For a shape, each attached connector is either removed with it, when
                    // ConnectorDragBehavior requires that end, or kept with that end cleared:
                    // Source or Target becomes null and the matching Id is emptied. With the
                    // default RequireSource | RequireTarget, every connector the query returns is
                    // removed.
                    List<Connector> fatal = new List<Connector>();
                    List<Connector> nonFatalSource = new List<Connector>();
                    List<Connector> nonFatalTarget = new List<Connector>();
                    IList<Connector> sources = item.QueryConnectors(null);
                    IList<Connector> targets = item.QueryConnectors(null);
                    if ((this.ConnectorDragBehavior & ConnectorDragBehaviors.RequireSource) == ConnectorDragBehaviors.RequireSource)
                    {
                        fatal.AddRange(sources);
                    }
                    else
                    {
                        nonFatalSource.AddRange(sources);
                    }
                    if ((this.ConnectorDragBehavior & ConnectorDragBehaviors.RequireTarget) == ConnectorDragBehaviors.RequireTarget)
                    {
                        fatal.AddRange(targets);
                    }
                    else
                    {
                        nonFatalTarget.AddRange(targets);
                    }
                    foreach (Connector connector in fatal)
                    {
                        this.RemoveVisual(connector);
                    }
                    foreach (Connector connector in nonFatalSource)
                    {
                        connector.Source = null;
                        connector.SourceId = string.Empty;
                    }
                    foreach (Connector connector in nonFatalTarget)
                    {
                        connector.Target = null;
                        connector.TargetId = string.Empty;
                    }
                }
                // The removed visual is dropped from the selection list and from SelectedVisual.
                // Clearing SelectedVisual also resets SelectedItem through
                // OnSelectedVisualChanged.
                if (this.selectedVisuals.Contains(item))
                {
                    this.selectedVisuals.Remove(item);
                }
                if (this.SelectedVisual == item)
                {
                    this.SelectedVisual = null;
                }
                if (this.Surface != null && this.Surface.Children.Contains(item))
                {
                    this.Surface.Children.Remove(item);
                }
                this.OnVisualRemoved(item);
            }
        }
        /// <summary>
        /// This forwards a removed data item to an IDiagramModel in DataContext and does nothing
        /// without one.
        /// </summary>
        internal void OnItemRemoved(object item)
        {
            if (this.DataContext is IDiagramModel)
            {
                ((IDiagramModel)this.DataContext).OnItemRemoved(item);
            }
        }
        /// <summary>
        /// Null and Unselectable visuals are ignored. Without Shift or Ctrl held, a click replaces
        /// the selection; with either one held, it adds to it. SelectedVisual ends as the visual
        /// selected last.
        /// </summary>
        public void SelectVisual(DiagramVisual visual)
        {
            if (visual != null && !visual.HasFlag(DiagramVisualFlags.Unselectable))
            {

                if (!Keyboard.IsKeyDown(Key.LeftShift) &&
                    !Keyboard.IsKeyDown(Key.RightShift) &&
                    !Keyboard.IsKeyDown(Key.LeftCtrl) &&
                    !Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    this.ClearSelection();
                }
                if (!this.selectedVisuals.Contains(visual))
                {
                    this.selectedVisuals.Add(visual);
                }
                visual.IsSelected = true;
                this.SelectedVisual = visual;
            }
        }
        /// <summary>
        /// This unmarks every selected visual and empties the list. SelectedVisual keeps its
        /// current value.
        /// </summary>
        public void ClearSelection()
        {
            foreach (DiagramVisual visual in this.selectedVisuals)
            {
                visual.IsSelected = false;
            }
            this.selectedVisuals.Clear();
        }
        /// <summary>
        /// This is the multi-selection list. SelectedVisual holds only the most recent selection,
        /// while this list holds the whole selection that Delete acts on.
        /// </summary>
        private List<DiagramVisual> selectedVisuals = new List<DiagramVisual>();
        /// <summary>
        /// This returns true as soon as any surface child passes ControlUtility.HitTestVisual with
        /// 8.0 as its extra argument, and false without a Surface.
        /// </summary>
        public bool HitTestVisuals(MouseButtonEventArgs e)
        {
            bool didHit = false;
            if (this.Surface != null)
            {
                foreach (FrameworkElement visual in this.Surface.Children)
                {
                    if (ControlUtility.HitTestVisual(visual, e, 8.0d))
                    {
                        didHit = true;
                        break;
                    }
                }
            }
            return didHit;
        }
        /// <summary>
        /// This is the shape currently highlighted as a connector drop target. CancelDropFeedback
        /// clears both the highlight and this field.
        /// </summary>
        ShapeVisual lastConnectorTarget;
        private void CancelDropFeedback()
        {
            if (this.lastConnectorTarget != null)
            {
                this.lastConnectorTarget.IsActiveDropTarget = false;
                this.lastConnectorTarget = null;
            }
        }
        /// <summary>
        /// The previous highlight is cleared first. The search stops at the first ShapeVisual whose
        /// connection point is hit; that shape is highlighted, and the point and its snap position
        /// are returned through the ref parameters. For an Omni point, the snap position is
        /// replaced by GeometryFunctions.CalcEdgeInteresect applied to origin and the shape's
        /// bounds in surface coordinates, when that returns a value. On a miss, point keeps its
        /// incoming value.
        /// </summary>
        public bool HitTestConnectionPoint(MouseEventArgs e, Point origin, ref Point point, ref ConnectionPoint target)
        {
            bool didHit = false;
            CancelDropFeedback();
            if (this.Surface != null)
            {
                target = null;
                foreach (FrameworkElement visual in this.Surface.Children)
                {
                    // dont test tracking connector
                    if (visual is ShapeVisual && ControlUtility.HitTestVisual(visual, e, 12.0d))
                    {
                        ShapeVisual shapeVisual = (ShapeVisual)visual;
                        HitTestResult result = shapeVisual.HitTestConnectionPoint(e);
                        if (result.Succeeded)
                        {
                            this.lastConnectorTarget = shapeVisual;
                            this.lastConnectorTarget.IsActiveDropTarget = true;
                            didHit = true;
                            target = result.Element as ConnectionPoint;
                            point = result.SnapPoint;
                            if (target != null && target.Kind == ConnectionPointKinds.Omni)
                            {
                                Rect shapeBounds = TransformToSurface(visual, new Rect(0, 0, visual.ActualWidth, visual.ActualHeight));
                                Point? intersects = GeometryFunctions.CalcEdgeInteresect(origin, shapeBounds);
                                if (intersects != null)
                                {
                                    point = intersects.Value;
                                }
                            }
                            // found the target, exit search loop.
                            break;
                        }
                    }
                }
            }
            return didHit;
        }
        /// <summary>
        /// Connectors are copied first, because RemoveVisual removes each one from the live list
        /// during the loop. Nothing happens without a Surface.
        /// </summary>
        public void ClearConnectors()
        {
            if (this.Surface != null)
            {
                List<Connector> toRemove = new List<Connector>(this.Connectors);
                foreach (Connector item in toRemove)
                {
                    this.RemoveVisual(item);
                }
                this.Connectors.Clear();
            }
        }
        /// <summary>
        /// A connector is added for every item in ConnectorItemsSource, and existing connectors are
        /// not removed. InsertVisual ignores connectors already on the surface and any that fail
        /// ValidateConnector, including a second connector with the same Source and Target.
        /// </summary>
        public void BindConnectors()
        {
            if (this.ConnectorItemsSource == null)
            {
                return;
            }
            foreach (object item in this.ConnectorItemsSource)
            {
                Connector visual = null;
                if (item is Connector)
                {
                    visual = item as Connector;
                    if (visual != null)
                    {
                        visual.ParentView = this;
                    }
                }
                else
                {
                    visual = this.CreateConnectorFromItem(item);
                }
                if (visual != null)
                {
                    this.InsertVisual(visual);
                }
            }
        }
        /// <summary>
        /// Unlike shapes, a null result from the model falls back to ConnectorTypePath, then
        /// ConnectorType, then a plain Connector. SourceId and TargetId are then read from the
        /// item; these are the "shapeId.pointId" keys that FindConnectionPoint resolves.
        /// </summary>
        public Connector CreateConnectorFromItem(object item)
        {
            Connector visual = null;
            if (this.DataContext != null && this.DataContext is IDiagramModel)
            {
                IDiagramModel model = (IDiagramModel)this.DataContext;
                visual = model.CreateConnectorFromItem(item);
                model.PrepareVisualFromItem(visual, item);
            }
            if (visual == null)
            {
                if (!string.IsNullOrEmpty(this.ConnectorTypePath))
                {
                    object shapeType = ReflectionUtility.GetValue(item, this.ConnectorTypePath);
                    if (shapeType != null)
                    {
                        visual = Activator.CreateInstance(Type.GetType(shapeType.ToString())) as Connector;
                    }
                }
                else if (this.ConnectorType != null)
                {
                    visual = Activator.CreateInstance(this.ConnectorType) as Connector;
                }
                else
                {
                    visual = new Connector();
                }
            }
            if (visual != null)
            {
                visual.ParentView = this;
                SetDataItem(visual, item);
                if (!string.IsNullOrEmpty(this.ConnectorSourcePath))
                {
                    visual.SourceId = ReflectionUtility.GetValue<string>(item, this.ConnectorSourcePath, string.Empty);
                }
                if (!string.IsNullOrEmpty(this.ConnectorTargetPath))
                {
                    visual.TargetId = ReflectionUtility.GetValue<string>(item, this.ConnectorTargetPath, string.Empty);
                }
            }
            return visual;
        }
        public Connector FindConnectorFromItem(object item)
        {
            // The DataItem is compared by reference, so only a connector bound to that exact
            // object matches.
            return (from connector in this.Connectors where GetDataItem(connector) == item select connector).FirstOrDefault();
        }

        /// <summary>
        /// Only movable ShapeVisuals arm the shape drag here. Movement itself starts later, in
        /// OnMouseMove, when TryBegin succeeds.
        /// </summary>
        internal void OnMouseDownVisual(DiagramVisual element, MouseEventArgs e)
        {
            if (element is ShapeVisual && !element.HasFlag(DiagramVisualFlags.Immovable))
            {
                ShapeVisual visual = (ShapeVisual)element;
                this.shapeDrag.OnMouseDown(visual, e);
            }
        }
        internal void OnConnectorLeftButtonDown(Connector connector, MouseEventArgs e, ConnectorDragStates which)
        {
            // A None drag state and Immovable connectors are ignored. Otherwise the given state
            // tells the connector drag what to move before it is armed.
            if (connector != null && which != ConnectorDragStates.None && !connector.HasFlag(DiagramVisualFlags.Immovable))
            {
                // allow for the Dragging of a connection
                this.connectorDrag.DragState = which;
                this.connectorDrag.OnMouseDown(connector, e);
            }
        }
        /// <summary>
        /// This starts a new connection. The start point is the center of the clicked connection
        /// point in surface coordinates; a 10 by 10 point gives local (5, 5). The tracking
        /// connector's Source is fixed there, and the drag state is set to Target. The line stays
        /// hidden until OnMouseMove begins the drag.
        /// </summary>
        internal void OnConnectorSourceLeftButtonDown(ConnectionPoint point, MouseButtonEventArgs e)
        {
            Point startAt = point.TransformToVisual(this.Surface).Transform(
                new Point(point.ActualWidth / 2, point.ActualHeight / 2));
            this.trackingConnector.Source = point;
            this.trackingConnector.StartPoint = startAt;
            this.trackingConnector.Update();
            ControlUtility.SetVisualLocation(this.trackingConnector, startAt);
            this.connectorDrag.DragState = ConnectorDragStates.Target;
            this.connectorDrag.OnMouseDown(trackingConnector, e);
        }
        

        /// <summary>
        /// This records which shape is being dragged and ticks every 0.1 s. The timer is created
        /// once and restarted on each drag. With EnableAutoScroll off, nothing happens.
        /// </summary>
        protected virtual void StartAutoScrollTimer(ShapeVisual dragSubject)
        {
            if (this.EnableAutoScroll)
            {
                _AutoScrollVisual = dragSubject;
                if (this.autoScrollTimer == null)
                {
                    this.autoScrollTimer = new DispatcherTimer(TimeSpan.FromSeconds(0.1), DispatcherPriority.Normal,
                        this.OnCheckAutoScroll, this.Dispatcher);
                }
                this.autoScrollTimer.Start();
            }
        }
        protected virtual void StopAutoScrollTimer()
        {
            if (this.autoScrollTimer != null)
            {
                this.autoScrollTimer.Stop();
            }
        }
        private ShapeVisual _AutoScrollVisual;
        DispatcherTimer autoScrollTimer;
        protected void OnCheckAutoScroll(object sender, EventArgs e)
        {
            // localize visual to complete unmutable vars
            ShapeVisual visual = _AutoScrollVisual;
            // Drags of other shapes only change the field, so a tick acts on whichever shape it
            // read.
            if (visual != null)
            {
                this.CheckAutoScroll(visual);
            }
        }
        /// <summary>
        /// This builds a 32 by 32 square centered on the drag offset converted to surface
        /// coordinates and asks the Viewport to bring it into view. For example, (500, 300) gives
        /// the rectangle (484, 284, 32, 32). Dragging near an edge therefore scrolls.
        /// </summary>
        protected virtual void CheckAutoScroll(ShapeVisual visual)
        {
            if (this.Viewport != null && visual != null)
            {
                Point p = this.TransformToSurface(visual, shapeDrag.Offset);
                Rect testRect = new Rect(p.X - 16, p.Y - 16, 32, 32);
                this.Viewport.ScrollIntoView(testRect);
            }
        }
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            // Focus is taken on every press, so OnPreviewKeyUp receives the Delete key.
            this.Focus();
        }
        /// <summary>
        /// Shape drags come first: while a shape drag begins or is under way, no connector drag is
        /// tried on the same move. The tracking connector becomes visible only once its drag
        /// actually begins, so a plain click on a connection point shows nothing.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Shape Visual is being moved
            if (this.shapeDrag.IsCaptured == false)
            {
                if (this.shapeDrag.TryBegin(e))
                {
                    this.StartAutoScrollTimer(this.shapeDrag.DragSubject);
                }
            }
            if (this.shapeDrag.IsCaptured)
            {
                this.shapeDrag.Track(e);
            }
            else
            {
                // “connect” to shape/connectionpoint
                if (this.connectorDrag.TryBegin(e)) {
                    if (this.connectorDrag.DragSubject == this.trackingConnector)
                    {
                        if (this.trackingConnector.Visibility != Visibility.Visible)
                        {
                            this.ShowTrackingConnector(true);
                        }
                    }

                }
                if (this.connectorDrag.IsCaptured)
                {
                    this.connectorDrag.Track(e);
                }
            }
        }
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (this.EnableEmptySelection)
            {
                // With EnableEmptySelection on, a press that hits no shape or connector clears the
                // selection.
                if (!this.HitAnyVisual(e))
                {
                    this.ClearSelection();
                }
            }
        }
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // The order matters. Autoscroll stops, then the connector drag is completed while it
            // is still captured, then the shape drag is released and any drop highlight is
            // removed.
            this.StopAutoScrollTimer();
            this.CompleteConnectorDrag(e);
            this.shapeDrag?.Release(e);
            this.CancelDropFeedback();
        }
        /// <summary>
        /// The visual's X and Y are written into its data item through XPath and YPath using
        /// ReflectionUtility.TrySetValue. Visuals without a DataItem are skipped.
        /// </summary>
        public void SyncBoundLocation(CartesianVisual visual)
        {
            if (visual != null)
            {
                object dataItem = GetDataItem(visual);
                if (dataItem != null)
                {
                    ReflectionUtility.TrySetValue<double>(dataItem, this.XPath, visual.X);
                    ReflectionUtility.TrySetValue<double>(dataItem, this.YPath, visual.Y);
                }
            }
        }
        /// <summary>
        /// Shapes are tested first through ControlUtility, then connectors through their own
        /// HitTest. This reads the backing fields directly.
        /// </summary>
        protected bool HitAnyVisual(MouseEventArgs e)
        {
            foreach (DiagramVisual visual in this._Shapes)
            {
                if (ControlUtility.HitTestVisual(visual, e))
                {
                    return true;
                }
            }
            foreach (Connector connector in this._Connectors)
            {
                if (connector.HitTest(e))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Matches are collected first, because RemoveVisual changes Connectors. Any exception
        /// raised on the way is only traced.
        /// </summary>
        internal void RemoveConnectorsFor(ConnectionPoint point)
        {
            try
            {
                List<Connector> matches = new List<Connector>();
                foreach (Connector connector in this.Connectors)
                {
                    if (connector.Source == point || connector.Target == point)
                    {
                        matches.Add(connector);
                    }
                }
                foreach (Connector item in matches)
                {
                    this.RemoveVisual(item);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }
        /// <summary>
        /// Showing the connector also puts it back on the connector layer, so it draws above
        /// shapes.
        /// </summary>
        private void ShowTrackingConnector(bool show)
        {
            if (this.trackingConnector != null)
            {
                Trace.WriteLine(string.Format("Showing Tracking Connector: {0}", show));
                this.trackingConnector.Visibility = ControlUtility.BoolToVisibility(show);
                if (show)
                {
                    Panel.SetZIndex(this.trackingConnector, CONNECTOR_Z);
                }
            }
        }
        /// <summary>
        /// There are two cases. A drag of the tracking connector may create a new connector. A drag
        /// of an existing connector keeps it if it still validates and removes it otherwise. The
        /// tracking connector is hidden and the drag released in every case.
        /// </summary>
        private void CompleteConnectorDrag(MouseButtonEventArgs e)
        {
          if (this.connectorDrag.IsCaptured)
          {
              Connector targetConnector = null;
              if (this.connectorDrag.DragSubject == this.trackingConnector)
              {
                  if (this.ValidateConnector(this.trackingConnector))
                  {
                      if (this.ValidateConnectorState(this.trackingConnector))
                      {
                          // The new connector is copied from the tracking one through ReplicateTo.
                          // It is inserted only when the model supplies a data item for it. The
                          // tracking connector is then disconnected so the next connection can
                          // reuse it.
                          targetConnector = new Connector();
                          this.trackingConnector.ReplicateTo(targetConnector);
                          targetConnector.MovableEnds = this.ConnectorMovableEnds;
                          if (this.TryCreateItemForConnector(targetConnector))
                          {
                              this.InsertVisual(targetConnector);
                              object dataItem = GetDataItem(targetConnector);
                              // When ConnectorItemsSource is an observable IList, adding the data
                              // item raises its change event.
                              // OnConnectorItemsSourceCollectionChanged then finds this connector
                              // by DataItem, so no duplicate is created.
                              if (dataItem != null && this.ConnectorItemsSource != null &&
                                  this.ConnectorItemsSource is IList)
                              {
                                  ((IList)this.ConnectorItemsSource).Add(dataItem);
                              }
                          }
                      }
                  }
                  this.trackingConnector.Disconnect();
              }
              else
              {
                  targetConnector = this.connectorDrag.DragSubject;
              }
              if (targetConnector != null)
              {
                  // A moved connector that now fails the rules is deleted rather than left
                  // dangling. A valid one is reported through OnConnectorChanged.
                  if (!this.ValidateConnector(targetConnector))
                  {
                      this.RemoveVisual(targetConnector);
                  }
                  else
                  {
                      this.OnConnectorChanged(targetConnector);
                  }
              }
          }
          this.ShowTrackingConnector(false);
          this.connectorDrag?.Release(e);
        }

        /// <summary>
        /// Without an IDiagramModel, or when the model returns null, no data item is attached and
        /// false is returned, which stops CompleteConnectorDrag from inserting the connector.
        /// </summary>
        protected virtual bool TryCreateItemForConnector(Connector connector)
        {
            if (this.DataContext is IDiagramModel)
            {
                object data = ((IDiagramModel)this.DataContext).CreateItemForConnector(connector);
                if (data != null)
                {
                    DiagramView.SetDataItem(connector, data);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The model's own rules apply on top of ValidateConnector. Without a model every connector
        /// passes this check.
        /// </summary>
        protected virtual bool ValidateConnectorState(Connector connector)
        {
            if (this.DataContext is IDiagramModel)
            {
                if (!((IDiagramModel)this.DataContext).ValidateConnector(connector))
                {
                    Trace.WriteLine("Connector invalid according to the implemented view model.");
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// The checks run in order: a required end missing, both ends the same point by RuntimeId,
        /// no ends at all, and another connector with the same Source and Target. The tracking
        /// connector never counts as that duplicate. With only RequireTarget set, a connector with
        /// a Target and no Source passes.
        /// </summary>
        protected virtual bool ValidateConnector(Connector connector)
        {
            if ((this.ConnectorDragBehavior & ConnectorDragBehaviors.RequireSource) == ConnectorDragBehaviors.RequireSource && connector.Source == null)
            {
                Trace.WriteLine("Connector invalid because Source is null but required.");
                return false;
            }
            if ((this.ConnectorDragBehavior & ConnectorDragBehaviors.RequireTarget) == ConnectorDragBehaviors.RequireTarget && connector.Target == null)
            {
                Trace.WriteLine("Connector invalid because Target is null but required.");
                return false;
            }
            if (connector.Source != null && connector.Target != null && connector.Source.RuntimeId == connector.Target.RuntimeId)
            {
                Trace.WriteLine("Connector invalid because Source and Target are the same connection point.");
                return false;
            }
            if (connector.Source == null && connector.Target == null)
            {
                Trace.WriteLine("Connector invalid because Source and Target are null (no anchors).");
                return false;
            }
            if (connector.Source != null && connector.Target != null)
            {
                Connector existing = (from found in this._Connectors where found != connector && found.Source == connector.Source && found.Target == connector.Target select found).FirstOrDefault();
                if (existing != null)
                {
                    if (existing.Tag == null || existing.Tag.ToString() != TRACKING_CONNECTOR)
                    {
                        Trace.WriteLine("Connector invalid because another connector with the same source and target already exists.");
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// asSource picks which end to check. An empty key leaves that end untouched. A key that
        /// resolves to no point leaves it unchanged, and a resolved point replaces the current end.
        /// </summary>
        internal void VerifyConnectorPoints(Connector connector, bool asSource)
        {
            if (asSource)
            {
                if (!string.IsNullOrEmpty(connector.SourceId))
                {
                    ConnectionPoint point = this.FindConnectionPoint(connector.SourceId);
                    if (point != null && point != connector.Source)
                    {
                        connector.Source = point;
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(connector.TargetId))
                {
                    ConnectionPoint point = this.FindConnectionPoint(connector.TargetId);
                    if (point != null && point != connector.Source)
                    {
                        connector.Target = point;
                    }
                }
            }
        }
        /// <summary>
        /// Keys have the form "shapeId.pointId". For example, "A.top" finds the shape with Id "A"
        /// in Shapes and asks it for point "top". Empty segments are dropped, so "A..top" also
        /// works, while "A.b.c" has three parts and is rejected. On any failure the reason is
        /// traced and null is returned.
        /// </summary>
        public ConnectionPoint FindConnectionPoint(string key)
        {
            ConnectionPoint point = null;
            string[] parts = key.Split(CONNECTION_POINT_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
            if (parts != null && parts.Length == 2)
            {
                ShapeVisual shape = (from item in this.Shapes where item.Id == parts[0] select item).FirstOrDefault() as ShapeVisual;
                if (shape != null)
                {
                    point = shape.FindConnectionPoint(parts[1]);
                    if (point == null)
                    {
                        Trace.WriteLine("Could not find a connection point with id of {0} within shape or visual with Id of {1}.", new object[] { parts[1], parts[0] });
                    }
                }
                else
                {
                    Trace.WriteLine("Could not find a shape or visual with Id of {0}.", new object[] { parts[0] });
                }
            }
            else
            {
                Trace.WriteLine("{0} is an invalid connection point key.", new object[] { key });
            }
            return point;
        }
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
            // Delete is ignored while a ScrollViewer has focus in the main window, and also when
            // nothing is selected.
            IInputElement focused = FocusManager.GetFocusedElement(Application.Current.MainWindow);
            if (focused != null && focused is ScrollViewer)
            {
                return;
            }
            if (e.Key == Key.Delete && this.selectedVisuals.Count > 0)
            {
                this.OnDeleteSelectedVisuals();
            }
        }
        /// <summary>
        /// Indestructible visuals are left out and reported to the model. With a DeleteCommand set,
        /// the command receives the data items and this view removes nothing itself. Otherwise the
        /// model may veto through QueryVisualDeletion, and the visuals are then removed. A separate
        /// list is built because RemoveVisual edits selectedVisuals while the loop runs.
        /// </summary>
        protected virtual void OnDeleteSelectedVisuals()
        {
            List<DiagramVisual> visuals = new List<DiagramVisual>();
            List<object> items = new List<object>();
            foreach (DiagramVisual visual in this.selectedVisuals)
            {
                if (!visual.HasFlag(DiagramVisualFlags.Indestructible))
                {
                    items.Add(GetDataItem(visual));
                    visuals.Add(visual);
                }
                else if (this.DataContext is IDiagramModel)
                {
                    ((IDiagramModel)this.DataContext).OnVisualRemovalBlocked(visual);
                }
            }
            if (this.DeleteCommand != null)
            {
                if (this.DeleteCommand.CanExecute(items) && items.Count > 0)
                {
                    this.DeleteCommand.Execute(items);
                }
            }
            else if (this.QueryVisualDeletion(items))
            {
                this.RemoveVisuals(visuals);
            }
        }
        /// <summary>
        /// Without an IDiagramModel, deletion is always allowed.
        /// </summary>
        protected bool QueryVisualDeletion(IEnumerable<object> items)
        {
            if (this.DataContext is IDiagramModel)
            {
                return ((IDiagramModel)this.DataContext).OnQueryVisualDelete(items);
            }
            return true;
        }
        /// <summary>
        /// Without a Surface, the input is returned unchanged and only a trace is written.
        /// </summary>
        public Point TransformToSurface(FrameworkElement visual, Point relativePoint)
        {
            if (this.Surface == null)
            {
                Trace.WriteLine("TransformToSurface called before Surface Reference acquired.");
                return relativePoint;
            }
            return visual.TransformToVisual(this.Surface).Transform(relativePoint);
        }
        public Rect TransformToSurface(FrameworkElement visual, Rect relativeRect)
        {
            if (this.Surface == null)
            {
                Trace.WriteLine("TransformToSurface called before Surface Reference acquired.");
                return relativeRect;
            }
            return visual.TransformToVisual(this.Surface).TransformBounds(relativeRect);
        }
        /// <summary>
        /// Each coordinate is rounded to the nearest multiple of GridSize, with a minimum pitch of
        /// 1. Math.Round rounds halves to even, so on a 16 grid an X of 8 becomes 0 and an X of 24
        /// becomes 32. With SnapToGrid off, the point is returned as it is.
        /// </summary>
        public Point TransformToGrid(Point point)
        {
            if (this.SnapToGrid)
            {
                double size = Math.Max(1.0d, this.GridSize);
                double x = Math.Round(point.X / size) * size;
                double y = Math.Round(point.Y / size) * size;
                return new Point(x, y);
            }
            return point;
        }
        public static double ShapeDragSensitivity { get; set; } = 12.0d;
        public static double ConnectorSourceDragSensitivity { get; set; } = 8.0d;
        public static double ShapeSnapSensitivity { get; set; } = 8.0d;
        public static double OmniInflationMargin { get; set; } = 8.0d;
        /// <summary>
        /// This separates the shape Id from the point Id in the keys that FindConnectionPoint
        /// splits.
        /// </summary>
        public static readonly char[] CONNECTION_POINT_SEPARATORS = new char[] { '.' };
        /// <summary>
        /// These are the Z layers: resting shapes at 0, dragged elements at 1, and connectors,
        /// including the tracking one, at 2.
        /// </summary>
        const int NORMAL_Z = 0;
        const int DRAG_Z = 1;
        const int CONNECTOR_Z = 2;
        const string TRACKING_CONNECTOR = "System_TrackingConnector";
        Viewport Viewport;
        Connector trackingConnector;
        /// <summary>
        /// Both drag operations are rebuilt in OnApplyTemplate and driven by the mouse handlers.
        /// The mouse-up handler completes or releases them.
        /// </summary>
        CanvasDragOperation<ShapeVisual> shapeDrag;
        ConnectorDragOperation<Connector> connectorDrag;
        public event EventHandler<EventArgs<IDiagramVisual>> VisualChanged;
        public event EventHandler<EventArgs<IDiagramVisual>> BeforeVisualRemoved;
        public event EventHandler<EventArgs<IDiagramVisual>> VisualRemoved;
        public event EventHandler<EventArgs<IDiagramVisual>> VisualRemovalBlocked;
        public event EventHandler<EventArgs<IConnector>> ConnectorChanged;
        public event EventHandler<EventArgs<IConnector>> BeforeConnectorRemoved;
        public event EventHandler<EventArgs<IConnector>> ConnectorRemoved;
        /// <summary>
        /// Every notification helper below looks up the model through this virtual method.
        /// </summary>
        protected virtual IDiagramModel GetDiagramModel()
        {
            return this.DataContext as IDiagramModel;
        }
        /// <summary>
        /// Each notification helper informs the model first and raises the matching public event
        /// after it.
        /// </summary>
        protected virtual void OnVisualChanged(DiagramVisual visual)
        {
            var model = this.GetDiagramModel();
            model?.OnVisualChanged(visual);
            VisualChanged?.Invoke(this, new EventArgs<IDiagramVisual>(visual));
        }
        protected virtual void OnBeforeVisualRemoved(DiagramVisual visual)
        {
            var model = this.GetDiagramModel();
            model?.OnBeforeVisualRemoved(visual);
            BeforeVisualRemoved?.Invoke(this, new EventArgs<IDiagramVisual>(visual));
        }
        protected virtual void OnVisualRemoved(DiagramVisual visual)
        {
            var model = this.GetDiagramModel();
            model?.OnVisualRemoved(visual);
            VisualRemoved?.Invoke(this, new EventArgs<IDiagramVisual>(visual));
        }
        protected virtual void OnVisualRemovalBlocked(DiagramVisual visual)
        {
            var model = this.GetDiagramModel();
            model?.OnVisualRemovalBlocked(visual);
            VisualRemovalBlocked?.Invoke(this, new EventArgs<IDiagramVisual>(visual));
        }
        protected virtual void OnConnectorChanged(Connector connector)
        {
            var model = this.GetDiagramModel();
            model?.OnConnectorChanged(connector);
            ConnectorChanged?.Invoke(this, new EventArgs<IConnector>(connector));
        }
        protected virtual void OnBeforeConnectorRemoved(Connector connector)
        {
            var model = this.GetDiagramModel();
            model?.OnBeforeConnectorRemoved(connector);
            BeforeConnectorRemoved?.Invoke(this, new EventArgs<IConnector>(connector));
        }
        protected virtual void OnConnectorRemoved(Connector connector)
        {
            var model = this.GetDiagramModel();
            model?.OnConnectorRemoved(connector);
            ConnectorRemoved?.Invoke(this, new EventArgs<IConnector>(connector));
        }
        #region IDropTarget
        public Behaviors.DragResult QueryFeedback(Behaviors.DragOperationState state)
        {
            return Behaviors.DragOps.QueryDrop();
        }
        /// <summary>
        /// Drops that started from this view are ignored. Otherwise the position relative to
        /// Surface is used for every dropped item, so a dropped list lands on a single point.
        /// Exceptions are passed to Error.PublishQuietly instead of being thrown.
        /// </summary>
        public void CompleteDrop(Behaviors.DragOperationState state)
        {
            if (state != null)
            {
                try
                {
                    if (Behaviors.DragOperationState.Current.DragSource == this)
                    {
                        // silently ignore here
                        return;
                    }
                    if (state != null)
                    {
                        Point pt = Mouse.GetPosition(this.Surface);
                        bool withControl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
                        if (state.Data is IList)
                        {
                            foreach (object item in ((IList)state.Data))
                            {
                                InsertShape(item, pt);
                            }
                        }
                        else
                        {
                            InsertShape(state.Data, pt);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Error.PublishQuietly(ex);
                }
            }
        }
        /// <summary>
        /// With an IDiagramModel, the model handles the drop. Otherwise a visual is created from
        /// the item and inserted at the drop point, which InsertVisual snaps to the grid when
        /// SnapToGrid is on.
        /// </summary>
        private void InsertShape(object item, Point pt)
        {
            if (this.DataContext is IDiagramModel)
            {
                ((IDiagramModel)this.DataContext).OnDropAddItem(item, pt);
            }
            else
            {
                DiagramVisual visual = this.CreateVisualFromItem(item);
                if (visual != null)
                {
                    this.InsertVisual(visual, pt);
                }
            }
        }
        #endregion
    }
}
