// Stand-in for the Telerik RadGridView family, written for this project: a WPF DataGrid whose rows
// and cells are GridViewRow/GridViewCell and whose columns take DataMemberBinding and cell templates.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows.Controls.GridView;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Telerik.Windows.Controls
{
    public partial class RadGridView : DataGrid
    {
        public RadGridView() { Columns = new GridViewColumnCollection(base.Columns); }

        /// <summary>Raised before a new ItemsSource is shown, and after it (DataLoaded).</summary>
        public event EventHandler<GridViewDataLoadingEventArgs> DataLoading;
        public event EventHandler<EventArgs> DataLoaded;

        public new GridViewColumnCollection Columns { get; }

        public static readonly DependencyProperty ShowGroupPanelProperty = DependencyProperty.Register(nameof(ShowGroupPanel), typeof(bool), typeof(RadGridView), new PropertyMetadata(true));
        public static readonly DependencyProperty SortingModeProperty = DependencyProperty.Register(nameof(SortingMode), typeof(SortingMode), typeof(RadGridView), new PropertyMetadata(SortingMode.SingleColumn));
        public static readonly DependencyProperty ValidatesOnDataErrorsProperty = DependencyProperty.Register(nameof(ValidatesOnDataErrors), typeof(bool), typeof(RadGridView));
        /// <summary>
        /// ShowGroupPanel, ValidatesOnDataErrors, IsFilteringAllowed, ShowSearchPanel and
        /// IsLoadOnDemandEnabled are only stored and are read nowhere in this stub, so no group
        /// panel, filter UI or search panel appears, unlike RadGridView, which shows the group
        /// panel and column filtering by default.
        /// </summary>
        public bool ShowGroupPanel { get => (bool)GetValue(ShowGroupPanelProperty); set => SetValue(ShowGroupPanelProperty, value); }
        public SortingMode SortingMode { get => (SortingMode)GetValue(SortingModeProperty); set => SetValue(SortingModeProperty, value); }
        public bool ValidatesOnDataErrors { get => (bool)GetValue(ValidatesOnDataErrorsProperty); set => SetValue(ValidatesOnDataErrorsProperty, value); }
        public bool IsFilteringAllowed { get; set; } = true;
        public bool ShowSearchPanel { get; set; }
        public bool IsLoadOnDemandEnabled { get; set; }

        /// <summary>The list form of DataGrid's selection mode: Multiple and Extended both select many rows.</summary>
        public new SelectionMode SelectionMode
        {
            // Multiple is set as DataGrid's Extended and reads back as Extended, so rows are added
            // to the selection with Ctrl or Shift. In Telerik, Multiple stays distinct, and a
            // plain click toggles a row's selection.
            get => base.SelectionMode == DataGridSelectionMode.Single ? SelectionMode.Single : SelectionMode.Extended;
            set => base.SelectionMode = value == SelectionMode.Single ? DataGridSelectionMode.Single : DataGridSelectionMode.Extended;
        }

        /// <summary>The cell that has the focus, or null.</summary>
        public new GridViewCell CurrentCell =>
            base.CurrentCell.Column?.GetCellContent(base.CurrentCell.Item)?.Parent as GridViewCell;

        protected override DependencyObject GetContainerForItemOverride() => new GridViewRow();

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            DataLoading?.Invoke(this, new GridViewDataLoadingEventArgs { ItemsSource = newValue });
            base.OnItemsSourceChanged(oldValue, newValue);
            DataLoaded?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnSorting(DataGridSortingEventArgs e)
        {
            if (SortingMode == SortingMode.None || e.Column is GridViewColumn c && !c.CanSort()) e.Handled = true;
            else base.OnSorting(e);
        }
    }

    /// <summary>The grid's columns (over DataGrid.Columns), also found by UniqueName.</summary>
    public class GridViewColumnCollection : Collection<DataGridColumn>
    {
        public GridViewColumnCollection(ObservableCollection<DataGridColumn> columns) : base(columns) { }
        public GridViewColumn this[string uniqueName] => this.OfType<GridViewColumn>().FirstOrDefault(c => c.UniqueName == uniqueName);
    }

    public enum SortingMode { None, SingleColumn, Multiple }

    /// <summary>The grid's copy command: DataGrid copies its selected rows to the clipboard.</summary>
    public static class RadGridViewCommands
    {
        public static ICommand Copy => ApplicationCommands.Copy;
    }

    [Flags]
    public enum GridViewEditTriggers { None = 0, CellClick = 1, CurrentCellClick = 2, F2 = 4, TextInput = 8, Default = CurrentCellClick | F2 | TextInput }

    /// <summary>A column that shows CellTemplate (or DataMemberBinding as text) and edits with CellEditTemplate.</summary>
    public class GridViewColumn : DataGridColumn
    {
        public DataTemplate CellTemplate { get; set; }
        public DataTemplate CellEditTemplate { get; set; }
        public GridViewEditTriggers EditTriggers { get; set; } = GridViewEditTriggers.Default;
        public string UniqueName { get; set; }
        public bool IsFilterable { get; set; } = true;
        public Style EditorStyle { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        public new virtual object Header { get => base.Header; set => base.Header = value; }

        public bool IsVisible { get => Visibility == Visibility.Visible; set => Visibility = value ? Visibility.Visible : Visibility.Collapsed; }

        public virtual bool CanSort() => CanUserSort;
        public virtual bool CanFilter() => IsFilterable;
        public virtual bool CanGroup() => true;

        public virtual FrameworkElement CreateCellElement(GridViewCell cell, object dataItem) =>
            new ContentPresenter { ContentTemplate = CellTemplate, Content = dataItem };

        public virtual FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem) =>
            CellEditTemplate == null ? CreateCellElement(cell, dataItem) : new ContentPresenter { ContentTemplate = CellEditTemplate, Content = dataItem };

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem) => CreateCellElement(cell as GridViewCell, dataItem);
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var editor = CreateCellEditElement(cell as GridViewCell, dataItem);
            if (EditorStyle?.TargetType?.IsInstanceOfType(editor) == true) editor.Style = EditorStyle;
            return editor;
        }
    }

    /// <summary>A column bound to a member of the row's item through DataMemberBinding.</summary>
    public class GridViewBoundColumnBase : GridViewColumn
    {
        private BindingBase binding;
        public TextWrapping TextWrapping { get; set; }
        public BindingBase DataMemberBinding
        {
            get => binding;
            set { binding = value; if (UniqueName == null && value is Binding b) UniqueName = b.Path?.Path; if (SortMemberPath == null && value is Binding s) SortMemberPath = s.Path?.Path; }
        }

        public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            if (CellTemplate != null || DataMemberBinding == null) return base.CreateCellElement(cell, dataItem);
            var text = new TextBlock { Margin = new Thickness(3, 0, 3, 0), VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping };
            text.SetBinding(TextBlock.TextProperty, DataMemberBinding);
            return text;
        }

        public override FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem)
        {
            if (CellEditTemplate != null || DataMemberBinding == null || IsReadOnly) return base.CreateCellEditElement(cell, dataItem);
            var box = new TextBox();
            box.SetBinding(TextBox.TextProperty, DataMemberBinding);
            return box;
        }
    }

    public class GridViewDataColumn : GridViewBoundColumnBase { }

    /// <summary>Shows the bound value as an image source.</summary>
    public class GridViewImageColumn : GridViewBoundColumnBase
    {
        public double ImageWidth { get; set; } = double.NaN;
        public double ImageHeight { get; set; } = double.NaN;

        public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            var image = new System.Windows.Controls.Image { Width = ImageWidth, Height = ImageHeight };
            if (DataMemberBinding != null) image.SetBinding(System.Windows.Controls.Image.SourceProperty, DataMemberBinding);
            return image;
        }
    }

    /// <summary>Shows the bound value; edits it in a RadComboBox of ItemsSource.</summary>
    public class GridViewComboBoxColumn : GridViewBoundColumnBase
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(GridViewComboBoxColumn));
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string SelectedValueMemberPath { get; set; }
        public string DisplayMemberPath { get; set; }

        public override FrameworkElement CreateCellEditElement(GridViewCell cell, object dataItem)
        {
            if (CellEditTemplate != null || DataMemberBinding == null) return base.CreateCellEditElement(cell, dataItem);
            var combo = new RadComboBox { ItemsSource = ItemsSource, DisplayMemberPath = DisplayMemberPath, SelectedValuePath = SelectedValueMemberPath };
            combo.SetBinding(Selector.SelectedValueProperty, DataMemberBinding);
            return combo;
        }
    }

    public enum GridViewToggleButtonPresentationMode { Button, SimpleCheckBox }

    public class GridViewToggleButton : ToggleButton
    {
        public GridViewToggleButtonPresentationMode PresentationMode { get; set; }
    }

    /// <summary>A column of toggle buttons that open and close each row's details.</summary>
    public class GridViewToggleRowDetailsColumn : GridViewColumn
    {
        public GridViewToggleRowDetailsColumn() { EditTriggers = GridViewEditTriggers.None; IsReadOnly = true; }

        public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            var button = new GridViewToggleButton { Content = "+" };
            cell.ParentRow?.SetBinding(DataGridRow.DetailsVisibilityProperty, new Binding(nameof(ToggleButton.IsChecked))
            { Source = button, Converter = new BooleanToVisibilityConverter(), Mode = BindingMode.TwoWay });
            return button;
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewDataLoadingEventArgs : EventArgs
    {
        public IEnumerable ItemsSource { get; set; }
    }

    /// <summary>A grid row; its template shows GridViewCells.</summary>
    public class GridViewRow : DataGridRow
    {
        static GridViewRow() => DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewRow), new FrameworkPropertyMetadata(typeof(GridViewRow)));
    }

    public class GridViewCellsPresenter : DataGridCellsPresenter
    {
        protected override DependencyObject GetContainerForItemOverride() => new GridViewCell();
    }

    /// <summary>A grid cell; enters edit mode on a click where its column's EditTriggers has CellClick.</summary>
    public class GridViewCell : DataGridCell
    {
        public DataGridRow ParentRow => DataGridRow.GetRowContainingElement(this);

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // CellClick is the only EditTriggers flag this stub reads. DataGrid's own F2, typing
            // and current-cell click still begin an edit whatever the flags say, so None does not
            // stop editing here, unlike Telerik, which honours each flag.
            if (!IsEditing && !IsReadOnly && Column is GridViewColumn c && c.EditTriggers.HasFlag(GridViewEditTriggers.CellClick)
                && ItemsControl.ItemsControlFromItemContainer(ParentRow) is DataGrid grid)
            {
                Focus();
                grid.BeginEdit(e);
            }
        }

        /// <summary>Setting it begins or commits the edit of this (current) cell.</summary>
        public bool IsInEditMode
        {
            get => IsEditing;
            // The grid's BeginEdit edits the grid's current cell, so setting true on a cell that
            // is not current edits the current cell instead. In Telerik, setting it puts this cell
            // itself into edit mode.
            set
            {
                if (value == IsEditing || !(ItemsControl.ItemsControlFromItemContainer(ParentRow) is DataGrid grid)) return;
                if (value) grid.BeginEdit(); else grid.CommitEdit(DataGridEditingUnit.Cell, true);
            }
        }
    }
}
