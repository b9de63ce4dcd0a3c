/*
 * Shows a rack as a user control with a numbered ruler drawn over it and lets the user save or
 * copy a picture of it. When the control loads, it creates a RackRulerAdorner bound to SizeU and
 * puts it on the adorner layer. ShowRuler then shows or hides it through its change callback. The
 * save, copy and export paths all follow the same order: widen the control, run UpdateLayout,
 * capture _LayoutRoot through ImageCapturer, then restore the old width.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using VallaNo.Infrastructure.Helpers;

namespace RackViewer
{
    public partial class RackControl : UserControl
    {
        /// <summary>
        /// Stays null until RackView_Loaded runs, so the ShowRuler callback and the Loaded handler
        /// both have to handle the case where the ruler does not exist yet.
        /// </summary>
        private RackRulerAdorner adorner;

        #region Dependency properties

        /// <summary>
        /// Gets or sets a value indicating whether the ruler is shown.
        /// </summary>
        /// <value><c>true</c> if the ruler is shown; otherwise, <c>false</c>.</value>
        public static readonly DependencyProperty ShowRulerProperty =
            DependencyProperty.Register("ShowRuler", typeof(bool), typeof(RackControl),
                new PropertyMetadata(false, OnShowRulerChanged));

        private static void OnShowRulerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RackControl itemControl = d as RackControl;
            // If ShowRuler changes before the control has loaded, nothing happens here;
            // RackView_Loaded reads ShowRuler itself when it creates the ruler.
            if ((itemControl != null) && (itemControl.adorner != null))
            {
                itemControl.adorner.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool ShowRuler
        {
            get
            {
                return (bool)this.GetValue(ShowRulerProperty);

            }
            set
            {
                this.SetValue(ShowRulerProperty, value);
            }

        }

        /// <summary>
        /// Gets or sets a value indicating whether drive colors are shown.
        /// </summary>
        /// <value><c>true</c> if drive colors are shown; otherwise, <c>false</c>.</value>
        public static readonly DependencyProperty ShowDriveColorProperty =
            DependencyProperty.Register("ShowDriveColor", typeof(bool), typeof(RackControl),
                new PropertyMetadata(true, OnShowDriveColorChanged));

        private static void OnShowDriveColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool ShowDriveColor
        {
            get
            {
                return (bool)this.GetValue(ShowDriveColorProperty);

            }
            set
            {
                this.SetValue(ShowDriveColorProperty, value);
            }

        }

        #region ShowBackProperty

        /// <summary>
        /// Gets or sets a value indicating whether the back view is shown.
        /// </summary>
        /// <value><c>true</c> if the back view is shown; otherwise, <c>false</c>.</value>
        public static readonly DependencyProperty ShowBackProperty =
            DependencyProperty.Register("ShowBack", typeof(bool), typeof(RackControl),
                new PropertyMetadata(false));

        public bool ShowBack
        {
            get
            {
                return (bool)this.GetValue(ShowBackProperty);

            }
            set
            {
                this.SetValue(ShowBackProperty, value);
            }

        }

        #endregion
        
        #region SizeUProperty 
        /// <summary>
        /// Gets or sets the U value.
        /// </summary>
        /// <value>The U.</value>
        public static readonly DependencyProperty SizeUProperty =
            DependencyProperty.Register("SizeU", typeof(int), typeof(RackControl),
                new PropertyMetadata(0));

        /// <summary>
        /// Gets or sets the u.
        /// </summary>
        /// <value>The u.</value>
        public int SizeU
        {
            get
            {
                return (int)this.GetValue(SizeUProperty);

            }
            set
            {
                this.SetValue(SizeUProperty, value);
            }

        }
        #endregion
        #endregion
        #region Construction

        public RackControl()
        {
            this.InitializeComponent();
            // A context menu lives in its own visual tree and does not inherit the control's
            // DataContext, so menu bindings to this control's properties only resolve once it is
            // set here.
            this.contextMenu.DataContext = this;

            this.Loaded += new RoutedEventHandler(RackView_Loaded);
        }

        private void RackView_Loaded(object sender, RoutedEventArgs args)
        {
            // This call can return null when no ancestor provides an adorner layer; the ruler is
            // still created and bound but is never shown.
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
            adorner = new RackRulerAdorner(this);
            // The binding sets Source to this so the ruler's U count follows this control's SizeU,
            // whatever the adorner's DataContext is.
            Binding sizeBinding = new Binding("SizeU") { Source = this };
            adorner.SetBinding(RackRulerAdorner.SizeUProperty, sizeBinding);
            Binding visibilityBinding = new Binding("ShowRuler");
            adorner.SetBinding(UIElement.VisibilityProperty, visibilityBinding);
            // Sets the starting visibility from the current ShowRuler value, because a ShowRuler
            // change made before loading was skipped by the callback.
            adorner.Visibility = ShowRuler ? Visibility.Visible : Visibility.Collapsed;
            if (adornerLayer != null)
            {
                adornerLayer.Add(adorner);
            }
        }
        #endregion

        #region Save
        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog saveFile = new SaveFileDialog();
                saveFile.FileName = "Config";
                saveFile.DefaultExt = ".png";
                saveFile.Filter = "PNG Portable Network Graphic Format (*.png)|*.png" +
    "|JPEG File Interchange Format (*.jpg))|*.jpg" +
    "|Device Independent Bitmap (*.bmp)|*.bmp";

                if (saveFile.ShowDialog() == true)
                {
                    // Width is often NaN for an auto-sized control, and putting NaN back later
                    // returns it to auto sizing.
                    double width = this.Width;
                    // The capture is taken at a fixed width of 1024, so the saved image does not
                    // depend on how wide the control is on screen.
                    this.Width = 1024;
                    // UpdateLayout runs layout straight away, so the capture below sees the new
                    // width instead of the old arrangement.
                    this.UpdateLayout();

                    string path = saveFile.FileName;
                    string extension = Path.GetExtension(path);
                    // Extensions are compared exactly as written, so ".BMP", ".jpeg" or any other
                    // extension falls through to the PNG case.
                    switch (extension)
                    {
                        case ".bmp":
                            ImageCapturer.SaveToBmp(this._LayoutRoot, path);
                            break;
                        case ".jpg":
                            ImageCapturer.SaveToJpeg(this._LayoutRoot, path);
                            break;
                        default:
                            ImageCapturer.SaveToPng(this._LayoutRoot, path);
                            break;
                    }
                    this.Width = width;
                    this.UpdateLayout();
                }
            }
            catch (Exception ex)
            {
                // Any failure from the dialog or the capture is shown as a message instead of
                // being passed to the caller.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Like SaveAs, a capture failure is shown in a message box, and the width is put back
        /// either way.
        /// </summary>
        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            double width = this.Width;
            this.Width = 1024;
            this.UpdateLayout();

            try
            {
                ImageCapturer.CopyToClipboard(this._LayoutRoot);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                this.Width = width;
                this.UpdateLayout();
            }

        }
        /// <summary>
        /// Exports the picture.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <returns>Stream.</returns>
        public Stream ExportPicture(int width)
        {
            // Uses the same width-then-layout order as SaveAs, but with a width the caller
            // chooses; for example, a width of 800 captures _LayoutRoot laid out 800 wide, then
            // restores the old width.
            double originalWidth = this.Width;
            this.Width = width;
            this.UpdateLayout();

            // Any exception from the capture goes to the caller; unlike the click handlers, there
            // is no message box here.
            var image = ImageCapturer.ExportToPng(this._LayoutRoot);

            this.Width = originalWidth;
            this.UpdateLayout();
            return image;
        }

        #endregion

    }
}
