/*
 * Builds and edits a visual rack layout for a ProductModel inside a templated WPF control. Setting
 * Product, or changing DispersalStyle, reloads drive types and child products from DataRepository
 * and rebuilds the visuals. The rebuild places one ProductDesignerItem for the product, then one
 * per drawer or per PNG capacity kit, split across the template's bottom and top panels. A slanted
 * "depth" outline is drawn on a canvas around the product item whenever sizes change. The edit
 * methods (AddItem, RemoveItem, ChangeDriveSize, ChangeKitCount) change the model's drawers and
 * kits, then usually replace Product with a clone so the change path runs again and the layout is
 * rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VallaNo.Windows;
using VallaNo.StoreOnce.Data;
using System.Windows.Shapes;
using System.Linq;
using VallaNo.StoreOnce.IO;


namespace VallaNo.StoreOnce.Controls
{
	public class ProductDesigner : VallaNo.Windows.Controls.Control
	{
		static ProductDesigner()
		{
			// Points the default style key at this type so the control takes its template from the
			// matching theme style.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ProductDesigner), new FrameworkPropertyMetadata(typeof(ProductDesigner)));
		}

		public ProductDesigner()
		{
			// Any size change of the control redraws the depth outline, because the product item's
			// position on the canvas may have moved.
			this.SizeChanged += OnSizeChanged;
		}


		#region Dependency Properties

		/// <summary>
		/// The DispersalStyle property is stored under the field DisperalStyleProperty; both
		/// accessors and OnDependencyPropertyChanged use that field.
		/// </summary>
		public static readonly DependencyProperty SelectionBorderBrushProperty = RegisterProperty<Brush, ProductDesigner>("SelectionBorderBrush", new SolidColorBrush(Colors.DodgerBlue));
		public static readonly DependencyProperty MaxProductWidthProperty = RegisterProperty<double?, ProductDesigner>("MaxProductWidth", null);
		public static readonly DependencyProperty ScenarioProperty = RegisterProperty<Scenario, ProductDesigner>("Scenario", null);
		public static readonly DependencyProperty ProductProperty = RegisterProperty<ProductModel, ProductDesigner>("Product", null);
		public static readonly DependencyProperty HeaderProperty = RegisterProperty<object, ProductDesigner>("Header", null);
		public static readonly DependencyProperty HeaderTemplateProperty = RegisterProperty<DataTemplate, ProductDesigner>("HeaderTemplate", null);
		public static readonly DependencyProperty DisperalStyleProperty = RegisterProperty<RackDispersalStyles, ProductDesigner>("DispersalStyle", RackDispersalStyles.Normal);

		/// <summary>
		/// Gets/sets the Brush used to draw the borders of selected items
		/// </summary>
		public Brush SelectionBorderBrush
		{
			get { return (Brush)GetValue(SelectionBorderBrushProperty); }
			set { SetValue(SelectionBorderBrushProperty, value); }
		}

		public double? MaxProductWidth
		{
			get { return (double?)GetValue(MaxProductWidthProperty); }
			set { SetValue(MaxProductWidthProperty, value); }
		}

		public Scenario Scenario
		{
			get { return (Scenario)GetValue(ScenarioProperty); }
			set { SetValue(ScenarioProperty, value); }
		}

		public ProductModel Product
		{
			get { return (ProductModel)GetValue(ProductProperty); }
			set { SetValue(ProductProperty, value); }
		}

		public RackDispersalStyles DispersalStyle
		{
			get { return (RackDispersalStyles)GetValue(DisperalStyleProperty); }
			set { SetValue(DisperalStyleProperty, value); }
		}

		/// <summary>
		/// Gets/sets the header content of the product designer
		/// </summary>
		public object Header
		{
			get { return GetValue(HeaderProperty); }
			set { SetValue(HeaderProperty, value); }
		}

		/// <summary>
		/// Gets/sets the template that is used to present ProductDesigner.Header
		/// </summary>
		public DataTemplate HeaderTemplate
		{
			get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
			set { SetValue(HeaderTemplateProperty, value); }
		}


		/// <summary>
		/// Gets/sets the currently selected ProductItem
		/// </summary>
		public ProductDesignerItem SelectedItem
		{
			get { return _SelectedItem; }
			// Keeps exactly one item flagged IsSelected: the old item is cleared before the new
			// one is stored and flagged. Assigning null only deselects.
			set
			{
				if (_SelectedItem != null)
				{
					_SelectedItem.IsSelected = false;
				}

				_SelectedItem = value;

				if (_SelectedItem != null)
				{
					_SelectedItem.IsSelected = true;
				}
			}
		}

		/// <summary>
		/// Gets the drive types available for the current product
		/// </summary>
		public List<DriveType> DriveTypes
		{
			get
			{
				// Created empty on first read so callers never get null; BindProductData later
				// replaces the list with the repository result.
				if (driveTypes == null)
				{
					driveTypes = new List<DriveType>();
				}
				return driveTypes;
			}
		}

		#endregion


		#region Private Fields

		private StackPanel TopPanel;
		private StackPanel BottomPanel;
		private ProductDesignerItem ProductItem;
		private ProductDesignerItem _SelectedItem;
		private Canvas PathCanvas;
		private Path DepthPath;
		private CatalogProduct _SourceProduct;
		private List<DriveType> driveTypes;
		private List<CatalogProduct> childProducts;
		private List<ProductDesignerItem> Items = new List<ProductDesignerItem>();
		#endregion


		#region Protected Methods

		/// <summary>
		/// Routes the two properties that affect the layout to their handlers; both handlers end in
		/// BindProductData.
		/// </summary>
		protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnDependencyPropertyChanged(e);

			if (e.Property == ProductProperty)
			{
				OnProductChanged((ProductModel)e.OldValue, (ProductModel)e.NewValue);
			}
			else if (e.Property == DisperalStyleProperty)
			{
				OnDispersalStyleChanged((RackDispersalStyles)e.OldValue, (RackDispersalStyles)e.NewValue);
			}
		}

		#endregion


		public CatalogProduct SourceProduct
		{
			get
			{
				// Fetches the catalog entry lazily and again whenever the Product SKU no longer
				// matches the cached one. If Product is null, the last cached entry is returned
				// unchanged.
				if (Product != null)
				{
					if (_SourceProduct == null)
					{
						_SourceProduct = DataRepository.Instance.GetProduct(Product.SKU);
					}
					else if (_SourceProduct.SKU != Product.SKU)
					{
						_SourceProduct = DataRepository.Instance.GetProduct(Product.SKU);
					}

				}

				return _SourceProduct;
			}
		}


		#region Visualization Members

		/// <summary>
		/// This is the method that responds when the Template is applied to the control. In it we call the
		/// createVisuals method to generate the actual object visual representation.
		/// </summary>
		public override void OnApplyTemplate()
		{
				// Panels and canvas must be resolved before GenerateDepthPath and BindProductData
				// run, because both return early or skip drawing while these fields are null.
				base.OnApplyTemplate();

				//Init the ProductItem\Kits 
				TopPanel = GetTemplateChild<StackPanel>("TopPanel", false);
				BottomPanel = GetTemplateChild<StackPanel>("BottomPanel", true);
				PathCanvas = GetTemplateChild<Canvas>("PathCanvas", false);


				// Set up an event handler for when ProductItem\Kits are added
				if (TopPanel != null) { TopPanel.SizeChanged += OnPanelResized; }
				if (BottomPanel != null) { BottomPanel.SizeChanged += OnPanelResized; }

				// Draws the outline first and then builds the items; the panel SizeChanged
				// handlers subscribed above redraw it once the new items have been laid out.
				GenerateDepthPath();

				BindProductData(Product);
		}

		#endregion


		#region Private Methods

		private void OnPanelResized(object sender, SizeChangedEventArgs e)
		{
			GenerateDepthPath();
		}


		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			GenerateDepthPath();
		}


		private void GenerateDepthPath()
		{
			// Only draws when the canvas has a child to reuse and the bottom panel holds items. A
			// non-empty bottom panel means CreateVisuals has set ProductItem.
			if( PathCanvas != null && PathCanvas.Children.Count > 0 &&
				BottomPanel != null && BottomPanel.Children.Count > 0)
			{
				if (DepthPath == null)
				{
					// The first canvas child is taken as the outline Path once and kept; later
					// calls only replace its geometry.
					DepthPath = PathCanvas.Children[0] as Path;
				}

				// Converts the product item's rectangle into canvas coordinates so the outline
				// lines up with the item wherever the panels place it.
				Rect childBounds = ProductItem.TransformToVisual(PathCanvas).TransformBounds(
					new Rect(0,0, ProductItem.ActualWidth,ProductItem.ActualHeight));

				double productWidth = childBounds.Width;
				double productheight = PathCanvas.ActualHeight;

				double depthWidth = 32;
				double depthYOffset = 16;

				// Traces a closed six-point shape: the item's top edge, a side slanting 32 wide
				// and 16 down, a straight drop, and a slant back. For example, with X=10, Y=0,
				// width 200 and canvas height 300, the points are (10,0), (210,0), (242,16),
				// (242,284), (210,300), (10,300), and back to (10,0).
				PathFigure figure = new PathFigure();
				figure.StartPoint = new Point(childBounds.X,childBounds.Y);
				figure.Segments.Add(new LineSegment(new Point(childBounds.X + productWidth,childBounds.Y), true));
				figure.Segments.Add(new LineSegment(new Point(childBounds.X + productWidth+depthWidth,childBounds.Y + depthYOffset), true));
				figure.Segments.Add(new LineSegment(new Point(childBounds.X + productWidth + depthWidth ,childBounds.Y + productheight - depthYOffset), true));
				figure.Segments.Add(new LineSegment(new Point(childBounds.X + productWidth,childBounds.Y + productheight), true));
				figure.Segments.Add(new LineSegment(new Point(childBounds.X,childBounds.Y + productheight), true));
				figure.Segments.Add(new LineSegment(new Point(childBounds.X,childBounds.Y), true));
				PathGeometry geometry = new PathGeometry();
				geometry.Figures.Add(figure);
				DepthPath.Data = geometry;
			}
		}


		#region Product-Bind Handling

		/// <summary>
		/// Called when [ProductDesigner.Product] changed.
		/// </summary>
		/// <param name="oldModel">The old model.</param>
		/// <param name="newModel">The new model.</param>
		protected void OnProductChanged(ProductModel oldModel, ProductModel newModel)
		{
			BindProductData(newModel);
		}


		protected void OnDispersalStyleChanged(RackDispersalStyles oldValue, RackDispersalStyles newValue)
		{
			BindProductData(Product);
		}

		protected virtual void RaiseProductChanged()
		{
			// clone to let it know that there were changes.
			this.Product = this.Product.Clone();
		}


		/// <summary>
		/// Binds the product data.
		/// </summary>
		/// <param name="product">The product.</param>
		private void BindProductData(ProductModel product)
		{
			// Skipped for a null product and in design mode, so the designer surface never queries
			// DataRepository.
			if (product != null && !ControlUtility.IsInDesignMode)
			{
				driveTypes = DataRepository.Instance.GetDriveTypes(product);
				childProducts = DataRepository.Instance.GetChildProducts(product);
				CreateVisuals();
			}
		}


		/// <summary>
		/// Creates the visuals.
		/// </summary>
		private void CreateVisuals()
		{
			// Rebuilds from scratch: both panels and Items are emptied first. SelectedItem is not
			// reset here, so it can still point at an item from the previous build.
			ClearVisuals();

			if (Product != null && BottomPanel != null)
			{
				// The product item always goes first in the bottom panel and first in Items.
				// InsertItem's odd/even alternation counts it as the first item.
				ProductItem = new ProductDesignerItem(this, Product);
				if (MaxProductWidth != null)
				{
					ProductItem.MaxWidth = MaxProductWidth.Value;
				}
				BottomPanel.Children.Insert(0, ProductItem);
				Items.Add(ProductItem);

				foreach (Drawer drawer in Product.Drawers)
				{
					// handle Kits
					if (drawer is NullDrawer)
					{
						foreach (CapacityKit kit in drawer.Kits)
						{
							if( kit.ImageUri.ToString().EndsWith(".png",StringComparison.CurrentCultureIgnoreCase))
							{
								ProductDesignerItem item = new ProductDesignerItem(this, Product, kit);
								this.InsertItem(item);
							}
						}
					}

					// Handle Drawer
					else
					{
						ProductDesignerItem item = new ProductDesignerItem(this, Product, drawer);
						this.InsertItem(item);
					}
				}
			}

			if (Items.Count > 0)
			{
				// A pending SelectionRestoreId selects the item whose data Id matches it. If none
				// matches, the last item is selected only when nothing is selected yet. The id is
				// used once and then cleared. Without a pending id, the last item is selected.
				if (SelectionRestoreId != Guid.Empty)
				{
					var newSelection = Items.Where((match) => match.Item.Id == SelectionRestoreId).FirstOrDefault();
					if (newSelection != null)
					{
						OnItemSelected(newSelection);
					}
					else if (SelectedItem == null)
					{
						OnItemSelected(Items[Items.Count - 1]);
					}
					SelectionRestoreId = Guid.Empty;
				}
				else
				{
					OnItemSelected(Items[Items.Count - 1]);
				}
			}
		}


		private void InsertItem(ProductDesignerItem item)
		{
			//item positioning
			StackPanel panel = BottomPanel;
			// In every other dispersal style, and when TopPanel is missing, items stay in
			// BottomPanel.
			if( DispersalStyle == RackDispersalStyles.VerticalAlternation)
			{
				// The count of all items is checked. The product item is the first item, so the
				// first added item goes to BottomPanel (count 1 is odd), the next to TopPanel
				// (count 2 is even), and so on alternately.
				if( Items.Count % 2 == 0)
				{
					panel = TopPanel;
				}
			}



			// item add
			if( panel != null)
			{
				if (MaxProductWidth != null)
				{
					item.MaxWidth = MaxProductWidth.Value;
				}
				panel.Children.Add(item);
			}

			// The item is recorded in Items even if no panel exists, so the alternation count and
			// the selection lookup still include it.
			Items.Add(item);
		}



		public void RemoveItem(object item)
		{
			if(item != null)
			{
				// A drawer is removed only if the current product holds it and the
				// minimum-configuration check allows it; the layout is then rebuilt and the
				// product change raised.
				if (item is Drawer)
				{
					Drawer d = (Drawer)item;
					if (Product.Drawers.Contains(d))
					{
						if( ValidateRemovalOf( Product, d))
						{
							Product.Drawers.Remove(d);
							BindProductData(Product);
							RaiseProductChanged();
						}
					}
				}
				else if( item is CapacityKit)
				{
					CapacityKit k = (CapacityKit)item;

					// Removes the kit from the first drawer that holds it and passes the check,
					// then stops. A drawer left with no kits is removed as well, so no empty
					// drawer remains.
					foreach (Drawer d in Product.Drawers)
					{
						if (d.Kits.Contains(k))
						{
							if( ValidateRemovalOf( Product, d , k))
							{
								d.Kits.Remove(k);
								if (d.Kits.Count == 0)
								{
									Product.Drawers.Remove(d);
								}

								BindProductData(Product);
								RaiseProductChanged();
								return;
							}
						}
					}
				}
			}
		}


		private bool ValidateRemovalOf(ProductModel product, Drawer drawer)
		{
			bool ok = true;
			try
			{
				// A drive size of 4 is used when the scenario gives none, and the minimum
				// configuration for that size decides the rule.
				var targetSize = DataRepository.Instance.EstablishDriveSize(this.Scenario, product);
				if(targetSize == null)
				{
					targetSize = 4;
				}
				ProductModel min = ModelConfigurations.GetMinimumConfigurationOf(product, targetSize.Value);

				// Blocks removing the product's only drawer when the minimum configuration starts
				// with a real drawer. Any exception is written to the trace and leaves ok true, so
				// the removal goes ahead.
				if (min.Drawers.Count > 0)
				{
					if (!(min.Drawers[0] is NullDrawer))
					{
						if (product.Drawers.Count == 1)
						{
							if (product.Drawers.Contains(drawer))
							{
								MessageBox.Show(DesignerResources.ERROR_CantRemoveMinimumDrawer, DesignerResources.Validation, MessageBoxButton.OK, MessageBoxImage.Warning);
								ok = false;
							}
						}
					}
				}
			}
			catch( Exception e)
			{
				Trace.WriteLine( e.ToString());
			}

			return ok;
		}

		private bool ValidateRemovalOf(ProductModel product, Drawer drawer, CapacityKit kit)
		{
			bool ok = true;
			try
			{
				var targetSize = DataRepository.Instance.EstablishDriveSize(this.Scenario, product);
				if(targetSize == null)
				{
					targetSize = 4;
				}
				ProductModel min = ModelConfigurations.GetMinimumConfigurationOf(product, targetSize.Value);

				// Blocks removing a kit that is the drawer's only kit entry when the minimum
				// configuration starts with a NullDrawer that has kits. The rule counts kit
				// entries, not their quantities. Exceptions are traced and allow the removal.
				if (min.Drawers.Count > 0)
				{
					if (min.Drawers[0] is NullDrawer)
					{
						if (((NullDrawer)min.Drawers[0]).Kits.Count > 0)
						{
							if (drawer.Kits.Count == 1)
							{
								if (drawer.Kits.Contains(kit))
								{
									MessageBox.Show(DesignerResources.ERROR_CantRemoveMinimumKit, DesignerResources.Validation, MessageBoxButton.OK, MessageBoxImage.Warning);
									ok = false;
								}
							}
						}
					}
				}
			}
			catch( Exception e)
			{
				Trace.WriteLine( e.ToString());
			}

			return ok;
		}


		/// <summary>
		/// Clears the visuals.
		/// </summary>
		private void ClearVisuals()
		{
			if (TopPanel != null) { TopPanel.Children.Clear(); }
			if (BottomPanel != null) { BottomPanel.Children.Clear();  }
			// Items is cleared together with the panels so that the alternation count and the
			// selection lookup start from the product item again.
			Items.Clear();
		}


		#endregion


		/// <summary>
		/// Called when [item selected].
		/// </summary>
		/// <param name="item">The item.</param>
		internal void OnItemSelected(ProductDesignerItem item)
		{
			this.SelectedItem = item;
		}


		#endregion

		/// <summary>
		/// Set by AddItem to the Id of a new kit so that the next CreateVisuals selects that kit
		/// instead of the last item.
		/// </summary>
		internal Guid SelectionRestoreId { get; set; } = Guid.Empty;

		internal void AddItem()
		{
			// Catalog children are matched on this drive size; a drawer matching it is preferred,
			// and a capacity kit is used only when no drawer matches.
			var driveSize = DataRepository.Instance.EstablishDriveSize(this.Scenario, Product);

			// First check for drawer
			var drwquery = from item in DataModel.Current.CatalogProducts
						   where item.Kind == CatalogProductKinds.Drawer && item.IsValidChildOf(Product) && item.DriveSize == driveSize
						   select item;

			if(drwquery.Count() > 0)
			{
				var newDrawer = new Drawer(drwquery.First());
				Product.Drawers.Add(newDrawer);
				// The new drawer is filled up to its minimum configuration before its item is
				// made. It is appended to Drawers, so after the rebuild it is the last item and
				// gets selected.
				ModelConfigurations.EnsureMinimumConfigurationOf(newDrawer, newDrawer.DriveSize);

				ProductDesignerItem item = new ProductDesignerItem(this, Product, newDrawer);
				this.InsertItem(item);

			}
			else
			{

				// Second check is .. can we nest a capacity kit
				var cpcquery = from item in DataModel.Current.CatalogProducts
							   where item.Kind == CatalogProductKinds.Capacitykit && item.IsValidChildOf(Product) && item.DriveSize == driveSize
							   select item;

				if (cpcquery.Count() > 0)
				{
					var newKit = new CapacityKit(cpcquery.First(), 1);
					SelectionRestoreId = newKit.Id;
					NullDrawer drw = null;


					// Kits may only live in a leading NullDrawer: an existing one is reused,
					// otherwise all real drawers are dropped and a new NullDrawer is added.
					if (Product.Drawers.Count > 0)
					{
						if (Product.Drawers[0] is NullDrawer)
						{
							drw = Product.Drawers[0] as NullDrawer;
						}
						else
						{
							Product.Drawers.Clear();
						}
					}

					if (drw == null)
					{
						drw = new NullDrawer();
						Product.Drawers.Add(drw);
					}

					// Inserting at index 0 puts the new kit first among the NullDrawer's kits.
					drw.Kits.Insert(0, newKit);

					// Cant add to model if not a png of product
					if( newKit.ImageUri.ToString().EndsWith(".png", StringComparison.CurrentCultureIgnoreCase))
					{

						ProductDesignerItem item = new ProductDesignerItem(this, Product, newKit);
						this.InsertItem(item);
					}
				}
			}

			// Runs even if neither query found anything, so the product is cloned and rebuilt in
			// that case too.
			RaiseProductChanged();

		}

		internal void ChangeDriveSize( ProductDesignerItem item, DriveType driveType)
		{
			var itemData = item.Item;
			if( itemData is Drawer)
			{
				Drawer drawer = (Drawer)itemData;
				if (drawer.DriveSize != driveType.Size.TB)
				{
					// Swaps a drawer to the catalog drawer of the requested size, keeping the same
					// total kit quantity. For example, kits with quantities 3 and 2 become five
					// kits of quantity 1 each of the new size.
					var newDrawer = DataModel.Current.CatalogProducts.Where(source => source.IsValidChildOf(this.Product) && source.Kind == CatalogProductKinds.Drawer && source.DriveSize == driveType.Size.TB).FirstOrDefault();
					if (newDrawer != null)
					{
						var newKit = DataModel.Current.CatalogProducts.Where(source => source.IsValidChildOf(newDrawer) && source.Kind == CatalogProductKinds.Capacitykit && source.DriveSize == driveType.Size.TB).FirstOrDefault();

						drawer.ApplyStateFrom(newDrawer);

						uint drawerCapacity = (uint)drawer.Kits.Sum(k => k.Quantity);
						drawer.Kits.Clear();
						for( int i = 0; i < drawerCapacity; i++)
						{
							drawer.Kits.Add(new CapacityKit(newKit, 1));
						}

						// This branch does not call RaiseProductChanged; it only marks the
						// product's image data as needing a refresh.
						Product.InvalidateVolatiles(ProductModelVolatileFlags.Images | ProductModelVolatileFlags.InstallationImages);
					}
				}
			}
			else if( itemData is CapacityKit)
			{
				CapacityKit kit = (CapacityKit)itemData;
				if (kit.DriveSize != driveType.Size.TB)
				{
					var newKit = DataModel.Current.CatalogProducts.Where(source => source.IsValidChildOf(this.Product) && source.Kind == CatalogProductKinds.Capacitykit && source.DriveSize == driveType.Size.TB).FirstOrDefault();
					if (newKit != null)
					{
						var nKit = new CapacityKit(newKit);
						if (Product.Drawers.Count > 0)
						{
							NullDrawer dnul = Product.Drawers[0] as NullDrawer;

							// Inserting the new kit at the old kit's index pushes the old kit one
							// place down; removing it then leaves the new kit in the same slot, so
							// the kit order is kept.
							int kitIndex = dnul.Kits.IndexOf(kit);

							dnul.Kits.Insert(kitIndex, nKit);
							dnul.Kits.Remove(kit);

							BindProductData(Product);
							RaiseProductChanged();
						}
					}
				}
			}
		}

		internal void ChangeKitCount(ProductDesignerItem item, uint newCount)
		{
			var itemData = item.Item;
			if (itemData is Drawer)
			{
				Drawer drawer = (Drawer)itemData;
				var drawCount = (uint)drawer.Kits.Sum(k => k.Quantity);
				if(drawCount != newCount)
				{
					// Uses the item's selected drive type, or 4 when none is selected, to pick the
					// capacity kit that is a valid child of the drawer's SKU.
					double driveSize = (item.SelectedDriveType != null) ? item.SelectedDriveType.Size.TB : 4;
					var kit = DataModel.Current.CatalogProducts.Where(source => source.IsValidChildOf(drawer.SKU)
															&& source.Kind == CatalogProductKinds.Capacitykit
															&& source.DriveSize == driveSize).FirstOrDefault();
					if( kit != null)
					{
						// All of the drawer's kit entries are replaced by one kit entry carrying
						// the whole new count. Nothing changes if the count is equal or no kit
						// matches.
						drawer.Kits.Clear();
						var ckit = new CapacityKit(kit, newCount);
						drawer.Kits.Add(ckit);

						RaiseProductChanged();
					}
				}
			}
			else if( itemData is ProductModel)
			{
				ProductModel product = (ProductModel)itemData;

				NullDrawer ndrw = null;
				// For the product item, the kits go into a leading NullDrawer. If the first drawer
				// is a real one, or there are none, all drawers are removed and a new NullDrawer
				// is added.
				if( (product.Drawers.Count > 0) && (product.Drawers[0] is NullDrawer))
				{
					ndrw = product.Drawers[0] as NullDrawer;
				}

				if(ndrw == null)
				{
						product.Drawers.Clear();
					ndrw = new NullDrawer();
					product.Drawers.Add(ndrw);
				}
				
				if( ndrw != null)
				{
					double driveSize = (item.SelectedDriveType != null) ? item.SelectedDriveType.Size.TB : 4;
					var childKit = DataModel.Current.CatalogProducts.Where(source => source.IsValidChildOf(product) && source.Kind == CatalogProductKinds.Capacitykit && source.DriveSize == driveSize).FirstOrDefault();
					if (childKit != null)
					{
						// The NullDrawer's kits become one entry of newCount, and the clone then
						// rebuilds the layout. If no kit of that size is a valid child, the drawer
						// changes above are kept but no rebuild is raised.
						ndrw.Kits.Clear();
						var kit = new CapacityKit(childKit, newCount);
						ndrw.Kits.Add(kit);

						RaiseProductChanged();
					}
				}
			}
		}

	}
}
