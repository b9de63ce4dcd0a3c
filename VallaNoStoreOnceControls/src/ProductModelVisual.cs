/*
 * Draws a product as stacked images: a head image above a top panel and a bottom panel. Whenever
 * Item changes, OnItemChanged clears both panels and rebuilds them. OnApplyTemplate finds the
 * panels and calls OnItemChanged again, so an Item set before the template existed is still drawn.
 * Drawers alternate between the bottom and top panels by index. When the first drawer is a
 * NullDrawer, its kits are drawn instead, placed according to the product's family name. Last, a
 * topper image is inserted at the front of the top panel.
 */
using System.Windows;
using System.Windows.Controls;
using VallaNo.StoreOnce.Data;
using VallaNo.StoreOnce.IO;
using VallaNo.StoreOnce.Media;
using VallaNo.Windows;
using VallaNo.Windows.Controls;

namespace VallaNo.StoreOnce.Controls
{
    public class ProductModelVisual : VallaNo.Windows.Controls.Control
    {
        public static readonly DependencyProperty ItemProperty = RegisterProperty<ProductModel, ProductModelVisual>("Item", null);

        private StackPanel TopPanel;
        private StackPanel BottomPanel;
        private Image HeadImage;

        public ProductModelVisual()
        {
            this.DefaultStyleKey = typeof(ProductModelVisual);
        }

        public ProductModel Item
        {
            get
            {
                return (ProductModel)GetValue(ItemProperty);
            }
            set
            {
                SetValue(ItemProperty, value);
            }
        }

        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);
            if (e.Property == ItemProperty)
            {
                this.OnItemChanged((ProductModel)e.OldValue, (ProductModel)e.NewValue);
            }
        }

        protected virtual void OnItemChanged(ProductModel oldValue, ProductModel newValue)
        {
            // A null item returns before the panels are cleared, so the previous images stay in
            // place.
            if (newValue == null)
            {
                return;
            }

            if (this.HeadImage != null)
            {
                this.HeadImage.Source = ProductMedia.GetHeadImage(newValue);
            }

            if(this.TopPanel != null)
            {
                this.TopPanel.Children.Clear();
            }

            if (this.BottomPanel != null)
            {
                this.BottomPanel.Children.Clear();
            }

            // NullDrawer isn't really a drawer, so we display differently
            if (newValue.Drawers != null && newValue.Drawers.Count > 0)
            {
                // Only the first drawer is checked to choose between drawing kits and drawing
                // drawers.
                if (newValue.Drawers[0] is NullDrawer null_drawer)
                {
                    // For the family name "3620", no kit images are added.
                    if (newValue.FamilyName != "3620")
                    {
                        // 5200 has alternating drives between top and bottom
                        bool orderAlternatingly = newValue.FamilyName == "5200";

                        // List kits in drawer
                        for (int i = 0; i < null_drawer.Kits.Count; i++)
                        {
                            CapacityKit kit = null_drawer.Kits[i];
                            // In alternating mode, even indices go to the bottom panel and odd
                            // ones to the top: kits 0, 1, 2 land bottom, top, bottom. Otherwise
                            // every kit goes to the bottom panel.
                            StackPanel itemControl = orderAlternatingly ? (i % 2 == 0 ? BottomPanel : TopPanel) : BottomPanel;
                            if (itemControl != null)
                            {
                                Image visual = new Image()
                                {
                                    Stretch = System.Windows.Media.Stretch.UniformToFill,
                                    Source = ProductMedia.GetKitImage(kit),
                                };

                                itemControl.Children.Add(visual);
                            }
                        }
                    }
                }
                else
                {
                    // List drawers in product
                    for (int i = 0; i < newValue.Drawers.Count; i++)
                    {
                        Drawer drawer = newValue.Drawers[i];
                        // Drawer 0 goes to the bottom panel, drawer 1 to the top, and so on
                        // alternately.
                        StackPanel itemControl = i % 2 == 0 ? BottomPanel : TopPanel;
                        if (itemControl != null)
                        {
                            Image visual = new Image()
                            {
                                Stretch = System.Windows.Media.Stretch.UniformToFill,
                                Source = ProductMedia.GetDrawerImage(drawer),
                            };

                            itemControl.Children.Add(visual);
                        }
                    }
                }
            }

            // Insert topper if present
            if (this.TopPanel != null)
            {
                Image visual = new Image()
                {
                    Stretch = System.Windows.Media.Stretch.UniformToFill,
                    Source = ProductMedia.GetTopperImage(newValue),
                };

                // Inserted after the loops at index 0, so the topper comes before every drawer or
                // kit image in the top panel.
                TopPanel.Children.Insert(0, visual);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.TopPanel = this.GetTemplateChild<StackPanel>("TopPanel");
            this.BottomPanel = this.GetTemplateChild<StackPanel>("BottomPanel");
            this.HeadImage = this.GetTemplateChild<Image>("HeadImage");

            // Force refresh of content
            this.OnItemChanged(null, this.Item);
        }
    }
}
