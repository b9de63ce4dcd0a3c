/*
 * Shows one entry of a product designer and lets the user edit it, handing each edit to the owning
 * ProductDesigner. The entry is the product itself, one of its drawers, or a capacity kit. Setting
 * Item runs BindModel, which picks the visible template parts and fills the drive-type and
 * kit-count selectors. OnApplyTemplate finds those parts, attaches their handlers and binds again,
 * so values set before the template existed still appear. While _LockUpdates is set, selector
 * handlers skip forwarding, so filling a selector from code is not reported back to the designer
 * as a user change.
 */
using VallaNo.Data;
using VallaNo.StoreOnce.Data;
using VallaNo.StoreOnce.IO;
using VallaNo.StoreOnce.Media;
using VallaNo.Windows;
using VallaNo.Windows.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VallaNo.StoreOnce.Controls
{
    public class ProductDesignerItem : VallaNo.Windows.Controls.Control
    {
        public static readonly DependencyProperty SelectionBrushProperty = RegisterProperty<Brush, ProductDesignerItem>("SelectionBrush", new SolidColorBrush(Colors.DodgerBlue));
        public static readonly DependencyProperty SelectionBorderBrushProperty = RegisterProperty<Brush, ProductDesignerItem>("SelectionBorderBrush", new SolidColorBrush(Colors.DarkBlue));
        public static readonly DependencyProperty ProductProperty = RegisterProperty<ProductModel, ProductDesignerItem>("Product", null);
        /// <summary>
        /// The element this visual stands for: the same ProductModel as Product, one of its
        /// Drawers, or a CapacityKit. Each change rebinds through OnDependencyPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ItemProperty = RegisterProperty<ProductElement, ProductDesignerItem>("Item", null);
        public static readonly DependencyProperty IsSelectedProperty = RegisterProperty<bool, ProductDesignerItem>("IsSelected", false);

        /// <summary>
        /// Set only by the constructors that take a designer; it stays null when the parameterless
        /// constructor is used.
        /// </summary>
        private ProductDesigner ParentDesigner;
        private System.Windows.Controls.Image ProductImage;
        private ValueSelector DriveType;
        private ValueSelector KitCount;
        private CommandButton AddButton;
        private CommandButton RemoveButton;
        private FrameworkElement DriveTypePanel;
        private FrameworkElement KitCountPanel;
        /// <summary>
        /// Raised while selectors are filled from code, so OnKitCountChanged and OnDriveTypeChanged
        /// ignore the selection changes this causes.
        /// </summary>
        private bool _LockUpdates;

        static ProductDesignerItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProductDesignerItem), new FrameworkPropertyMetadata(typeof(ProductDesignerItem)));
        }

        public ProductDesignerItem()
        {
        }

        public ProductDesignerItem(ProductDesigner designer, ProductModel product)
        {
            this.ParentDesigner = designer;
            // Product must be set before Item, because setting Item runs BindModel, which reads
            // Product.SKU and Product.Drawers.
            this.Product = product;
            this.Item = product;
        }

        public ProductDesignerItem(ProductDesigner designer, ProductModel product, Drawer drawer)
        {
            this.ParentDesigner = designer;
            this.Product = product;
            this.Item = drawer;
        }

        public ProductDesignerItem(ProductDesigner designer, ProductModel product, CapacityKit kit)
        {
            this.ParentDesigner = designer;
            this.Product = product;
            this.Item = kit;
        }

        public Brush SelectionBrush
        {
            get
            {
                return (Brush)GetValue(SelectionBrushProperty);
            }
            set
            {
                SetValue(SelectionBrushProperty, value);
            }
        }

        public Brush SelectionBorderBrush
        {
            get
            {
                return (Brush)GetValue(SelectionBorderBrushProperty);
            }
            set
            {
                SetValue(SelectionBorderBrushProperty, value);
            }
        }

        public ProductModel Product
        {
            get
            {
                return (ProductModel)GetValue(ProductProperty);
            }
            set
            {
                SetValue(ProductProperty, value);
            }
        }

        public ProductElement Item
        {
            get
            {
                return (ProductElement)GetValue(ItemProperty);
            }
            set
            {
                SetValue(ItemProperty, value);
            }
        }

        public bool IsSelected
        {
            get
            {
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {
                SetValue(IsSelectedProperty, value);
            }
        }

        /// <summary>
        /// Null before the template is applied, or when the current selection is not a DriveType.
        /// </summary>
        public DriveType SelectedDriveType
        {
            get
            {
                if (this.DriveType != null)
                {
                    return this.DriveType.SelectedItem as DriveType;
                }

                return null;
            }
        }

        /// <summary>
        /// Only IsSelected and Item are handled here; a new Product is bound through BindProduct in
        /// OnApplyTemplate.
        /// </summary>
        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);

            if (e.Property == IsSelectedProperty)
            {
                OnIsSelectedChanged((bool)e.OldValue, (bool)e.NewValue);
            }
            else if (e.Property == ItemProperty)
            {
                this.BindModel(Item);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.ProductImage = this.GetTemplateChild<System.Windows.Controls.Image>("ProductImage");

            // Drive type selection
            this.DriveType = this.GetTemplateChild<VallaNo.Windows.Controls.ValueSelector>("DriveType");
            if (this.DriveType != null)
            {
                this.DriveType.AutoSelect = false;
                this.DriveType.SelectionChanged += OnDriveTypeChanged;
            }

            // Kit selection
            this.KitCount = this.GetTemplateChild<ValueSelector>("KitCount");
            if (this.KitCount != null)
            {
                this.KitCount.AutoSelect = false;
                this.KitCount.SelectionChanged += OnKitCountChanged;
            }

            // Add/remove buttons
            this.AddButton = this.GetTemplateChild<CommandButton>("AddButton");
            if (this.AddButton != null)
            {
                this.AddButton.Click += OnAddItem;
            }

            this.RemoveButton = this.GetTemplateChild<CommandButton>("RemoveButton");
            if (this.RemoveButton != null)
            {
                this.RemoveButton.Click += OnRemoveItem;
            }

            // Drive type
            this.DriveTypePanel = this.GetTemplateChild<FrameworkElement>("DriveTypePanel");

            // Kit count
            this.KitCountPanel = this.GetTemplateChild<FrameworkElement>("KitCountPanel");

            // BindProduct first expands the product's kit counts into kits, so BindModel then
            // reads the expanded kits. Passing IsSelected as both the old and the new value
            // reapplies the visual state to the new template.
            this.BindProduct(this.Product);
            this.BindModel(this.Item);
            this.OnIsSelectedChanged(this.IsSelected, this.IsSelected);
        }

        private void OnKitCountChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection is skipped, and so are changes made from code. The cast holds
            // because BindKitRange fills the list with uint values only.
            if (this.KitCount != null && this.KitCount.SelectedItem != null && !this._LockUpdates)
            {
                uint value = (uint)this.KitCount.SelectedItem;
                ParentDesigner.ChangeKitCount(this, value);
            }
        }

        private void OnDriveTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection that is not a DriveType is forwarded to the designer as null.
            if (this.DriveType != null && !this._LockUpdates)
            {
                DriveType selectedDriveType = this.DriveType.SelectedItem as DriveType;
                ParentDesigner.ChangeDriveSize(this, selectedDriveType);
            }
        }

        private void OnAddItem(object sender, RoutedEventArgs e)
        {
            this.ParentDesigner?.AddItem();
        }

        private void OnRemoveItem(object sender, RoutedEventArgs e)
        {
            // Passes the bound Item, so the designer removes whichever drawer or kit this visual
            // shows.
            this.ParentDesigner?.RemoveItem(Item);
        }

        /// <summary>
        /// If the product's SKU has specific drawers, the button adds a drawer. It shows only on
        /// the product item, while the drawer count is below MaxChildren and every existing drawer
        /// is full. Otherwise, if the SKU has capacity kits, the button adds a kit while
        /// RawCapacityKits is below MaxChildren. If neither query returns anything, the button is
        /// left as it is.
        /// </summary>
        private void SetAddButtonState()
        {
            if (this.AddButton != null)
            {
                CatalogProduct sourceProduct = ParentDesigner.SourceProduct;

                if (DataRepository.Instance.QueryDrawers(Product.SKU, DriveSizePreferences.SpecificDrives).Items.Count > 0)
                {
                    bool canAdd = this.Product.Drawers.Count < sourceProduct.MaxChildren && this.Item is ProductModel;
                    if (this.Product.Drawers.Count > 0)
                    {
                        // Hides the button while any drawer still has room. Example: two drawers
                        // with MaxKits 3 and kit totals 3 and 2 give one match, so canAdd becomes
                        // false.
                        if ((from item in this.Product.Drawers where item.Kits.Sum(k => k.Quantity) < item.MaxKits select item).Count() > 0)
                        {
                            canAdd = false;
                        }
                    }

                    ToolTipService.SetToolTip(AddButton, DesignerResources.AddDrawer);
                    this.AddButton.Visibility = canAdd.BoolToVisibility();
                }
                else if (DataRepository.Instance.QueryCapacityKits(Product.SKU).Items.Count > 0)
                {
                    ToolTipService.SetToolTip(AddButton, DesignerResources.AddKit);
                    this.AddButton.Visibility = (this.Product.RawCapacityKits < sourceProduct.MaxChildren && this.Item is ProductModel).BoolToVisibility();
                }
            }
        }

        /// <summary>
        /// On selection, a drawer recomputes its kit-panel visibility, since drawers may have been
        /// added or removed after it was bound.
        /// </summary>
        protected virtual void OnIsSelectedChanged(bool oldValue, bool newValue)
        {
            base.GoToState(true, newValue ? "Selected" : "NotSelected");
            if (newValue)
            {
                if (this.Item is Drawer drawer)
                {
                    this.SetKitPanelVisibility(drawer);
                }
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            // Only an unselected item notifies the designer, so clicking an already selected item
            // does nothing more.
            if (!this.IsSelected)
            {
                this.ParentDesigner?.OnItemSelected(this);
            }
        }

        /// <summary>
        /// Acts only when this visual shows the product itself, so drawer and kit entries never
        /// expand the product's kits.
        /// </summary>
        private void BindProduct(ProductModel model)
        {
            if (this.Item != null && this.Item is ProductModel)
            {
                DataRepository.Instance.ExpandKitCountsToKits(model);
                this.CheckProductKitCount();
            }
        }

        private void BindModel(ProductElement model)
        {
            try
            {
                this._LockUpdates = true;
                // Runs first for every kind of item, including null.
                this.SetAddButtonState();

                if (model == null)
                {
                    this.ShowControl(ProductImage, false);
                    this.ShowControl(KitCountPanel, false);
                    this.ShowControl(DriveTypePanel, false);
                    this.ShowControl(RemoveButton, false);
                }
                else if (model is ProductModel product)
                {
                    this.SetItemName(product.Name);
                    this.SetImage(product.ImageUri);
                    this.ShowControl(ProductImage, true);
                    this.ShowControl(RemoveButton, false);
                    this.ShowControl(DriveTypePanel, false);
                    this.CheckProductKitCount();
                }
                else if (model is Drawer drawer)
                {
                    this.SetItemName(drawer.Name);
                    this.SetImage(drawer.ImageUri);
                    this.ShowControl(ProductImage, true);
                    this.ShowControl(RemoveButton, true);

                    if (this.DriveType != null)
                    {
                        this.DriveType.ItemsSource = ParentDesigner.DriveTypes;
                        // Preselects the drive type whose size in gigabytes equals
                        // drawer.DriveSize. If none matches, FirstOrDefault gives null and nothing
                        // is selected.
                        this.DriveType.SelectedItem = this.ParentDesigner.DriveTypes.Where(item => item.Size.GetScaledValue(valueUnits: MemoryUnits.Gigabytes) == drawer.DriveSize).FirstOrDefault();

                        // The choice only matters when there is more than one drive type, so
                        // otherwise the panel stays hidden.
                        this.ShowControl(DriveTypePanel, this.ParentDesigner.DriveTypes.Count > 1);
                    }

                    CatalogProduct sourceProduct = DataRepository.Instance.GetProduct(Product.SKU);
                    if (sourceProduct != null)
                    {
                        // Example: with TreatDrawersAsFirstKit, MaxKits 3 and two kits of quantity
                        // 1, the selector offers 0 to 3 with 2 selected. Without it, the list
                        // starts at 1.
                        uint minValue = drawer.TreatDrawersAsFirstKit ? 0u : 1u;
                        uint value = (uint)drawer.Kits.Sum(k => k.Quantity);

                        this.BindKitRange(
                            minValue,
                            drawer.MaxKits,
                            value);

                        this.SetKitPanelVisibility(drawer);
                    }
                }
                else if (model is CapacityKit kit)
                {
                    this.SetItemName(kit.Name);
                    this.SetImage(kit.ImageUri);
                    this.ShowControl(ProductImage, true);
                    this.ShowControl(RemoveButton, true);
                    this.ShowControl(KitCountPanel, false);
                    this.ShowControl(DriveTypePanel, false);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
            finally
            {
                this._LockUpdates = false;
            }
        }

        /// <summary>
        /// Only the last drawer shows the kit count. IndexOfDrawer returns -1 for an unknown
        /// drawer, and that matches Count - 1 only when Product has no drawers.
        /// </summary>
        private void SetKitPanelVisibility(Drawer drawer)
        {
            bool visible = this.IndexOfDrawer(drawer) == this.Product.Drawers.Count - 1;
            this.ShowControl(KitCountPanel, visible);
        }

        /// <summary>
        /// Matches by Id, not by reference, so an equal drawer from a different object instance is
        /// still found.
        /// </summary>
        private int IndexOfDrawer(Drawer drawer)
        {
            for (int i = 0; i < Product.Drawers.Count; i++)
            {
                if (Product.Drawers[i].Id == drawer.Id)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Decides whether this item shows a kit-count selector and, if so, its range. The product
        /// item shows one only for a product with a single hidden child. A drawer takes its range
        /// from the catalog entry for its SKU. Any other item hides the panel. Nothing happens
        /// until the template part, Product and Item all exist.
        /// </summary>
        private void CheckProductKitCount()
        {
            if (this.KitCountPanel != null && this.Product != null && this.Item != null)
            {
                if (this.Item is ProductModel productModel)
                {
                    // Is this a product that only has one capacity kit, but the kit itself is not visible?
                    // In that case we treat this product like it has "kit counts", and can change itself accordingly.
                    bool showKitCount = DataRepository.Instance.ProductHasSingleNonVisibleChild(productModel);
                    this.ShowControl(this.KitCountPanel, showKitCount);
                    if (showKitCount)
                    {
                        // A range of 0 to 1 makes the selector a choice between no kit and one
                        // kit, starting at the product's current RawCapacityKits.
                        this.BindKitRange(0, 1, (uint)productModel.RawCapacityKits);
                    }
                }
                else if (this.Item is Drawer drawer)
                {
                    // Only the last drawer may display the kit-count
                    SetKitPanelVisibility(drawer);
                    CatalogProduct sourceProduct = DataRepository.Instance.GetProduct(drawer.SKU);
                    if (sourceProduct != null)
                    {
                        uint minValue = drawer.TreatDrawersAsFirstKit ? 0u : 1u;
                        uint value = (uint)drawer.Kits.Sum(k => k.Quantity);

                        this.BindKitRange(
                        minValue,
                        sourceProduct.MaxKits,
                        value);
                    }
                }
                else
                {
                    this.ShowControl(this.KitCountPanel, false);
                }
            }
        }

        /// <summary>
        /// Refills the kit selector with every value from min to max inclusive, then selects value.
        /// Example: min 1, max 3 gives 1, 2, 3. If min is greater than max, the list stays empty.
        /// All of this runs under _LockUpdates, so selection events raised while clearing and
        /// refilling are not forwarded.
        /// </summary>
        private void BindKitRange(uint min, uint max, uint value)
        {
            try
            {
                this._LockUpdates = true;

                if (this.KitCount != null)
                {
                    this.KitCount.Items.Clear();

                    for (uint kitCount = min; kitCount <= max; kitCount++)
                    {
                        this.KitCount.Items.Add(kitCount);
                    }

                    this.KitCount.SelectedItem = value;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
            finally
            {
                this._LockUpdates = false;
            }
        }

        private void SetItemName(string name)
        {
            // A null or empty name gives an empty tooltip.
            ToolTipService.SetToolTip(this, string.IsNullOrEmpty(name) ? string.Empty : name);
        }

        private void SetImage(Uri imageUri)
        {
            if (this.ProductImage != null)
            {
                this.ProductImage.Source = new BitmapImage(imageUri);
            }
        }

        /// <summary>
        /// Template parts may be absent, so a null element is skipped.
        /// </summary>
        private void ShowControl(FrameworkElement element, bool show)
        {
            if (element != null)
            {
                element.Visibility = show.BoolToVisibility();
            }
        }
    }
}
