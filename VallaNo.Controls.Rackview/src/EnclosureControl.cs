using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;


namespace RackViewer
{
    /// <summary>
    /// Enclosure Control
    /// </summary>
    [TemplateVisualState(Name = "ShowWatermarkState", GroupName = "WatermarkGroup")]
    [TemplateVisualState(Name = "HideWatermarkState", GroupName = "WatermarkGroup")]
    [TemplateVisualState(Name = "ShowFrontState", GroupName = "ShowGroup")]
    [TemplateVisualState(Name = "ShowBackState", GroupName = "ShowGroup")]
    public class EnclosureControl : ContentControl, Enclosures.IEnclosure
    {
        /// <summary>
        /// Gets or sets a value indicating whether this is the controller enclosure.
        /// </summary>
        /// <value><c>true</c> if this is the controller enclosure; otherwise, <c>false</c>.</value>
        public static readonly DependencyProperty IsControllerEnclosureProperty =
            DependencyProperty.Register("IsControllerEnclosure", typeof(bool), typeof(EnclosureControl),
                new PropertyMetadata(false)
                );

        /// <summary>
        /// Read by code that treats this enclosure specially; setting it has no effect on the
        /// visual state, because no change callback is registered.
        /// </summary>
        public bool IsControllerEnclosure
        {
            get
            {
                return (bool)this.GetValue(IsControllerEnclosureProperty);
            }
            set
            {
                this.SetValue(IsControllerEnclosureProperty, value);
            }

        }
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register("ErrorMessage", typeof(string), typeof(EnclosureControl),
                new PropertyMetadata(null, OnErrorMessageChanged));

        /// <summary>
        /// Setting this runs OnErrorMessageChanged, which re-applies only the front/back state. The
        /// WatermarkGroup states declared on the class are never entered from here.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return (string)this.GetValue(ErrorMessageProperty);
            }
            set
            {
                this.SetValue(ErrorMessageProperty, value);
            }

        }

        private static void OnErrorMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast guards against the callback firing for another DependencyObject type; for
            // any other type nothing happens.
            EnclosureControl item = d as EnclosureControl;
            if (item != null)
            {
                item.UpdateState();
            }
        }

        /// <summary>
        /// Gets or sets the tooltip.
        /// </summary>
        /// <value>The tooltip.</value>
        public static readonly DependencyProperty TooltipProperty =
            DependencyProperty.Register("Tooltip", typeof(string), typeof(EnclosureControl),
                new PropertyMetadata(null));

        public string Tooltip
        {
            get
            {
                return (string)this.GetValue(TooltipProperty);
            }
            set
            {
                this.SetValue(TooltipProperty, value);
            }

        }

        #region Header Properties
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(EnclosureControl),
                new PropertyMetadata(null));

        /// <summary>
        /// Header data for the template to bind to. Title, Description and SKU have no change
        /// callbacks, so changing them alters no visual state.
        /// </summary>
        public string Title
        {
            get
            {
                return (string)this.GetValue(TitleProperty);
            }
            set
            {
                this.SetValue(TitleProperty, value);
            }

        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(EnclosureControl),
                new PropertyMetadata(null));

        public string Description
        {
            get
            {
                return (string)this.GetValue(DescriptionProperty);
            }
            set
            {
                this.SetValue(DescriptionProperty, value);
            }

        }

        /// <summary>
        /// Gets or sets the SKU.
        /// </summary>
        /// <value>The SKU.</value>
        public static readonly DependencyProperty SKUProperty =
            DependencyProperty.Register("SKU", typeof(string), typeof(EnclosureControl),
                new PropertyMetadata(null));

        public string SKU
        {
            get
            {
                return (string)this.GetValue(SKUProperty);
            }
            set
            {
                this.SetValue(SKUProperty, value);
            }

        }

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>The model.</value>
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(string), typeof(EnclosureControl),
                new PropertyMetadata(null, OnModelChanged));

        /// <summary>
        /// Setting a non-empty model also rewrites both image paths. Setting null or "" leaves the
        /// previous ImageSource and BackImageSource as they were.
        /// </summary>
        public string Model
        {
            get
            {
                return (string)this.GetValue(ModelProperty);
            }
            set
            {
                this.SetValue(ModelProperty, value);
            }

        }

        /// <summary>
        /// Defaults to "SFF" and is stored as free text; no code here checks it against a fixed set
        /// of values.
        /// </summary>
        public static readonly DependencyProperty DriveFormFactorProperty =
            DependencyProperty.Register("DriveFormFactor", typeof(string), typeof(EnclosureControl),
                new PropertyMetadata("SFF"));

        /// <summary>
        /// Gets or sets the drive form factor.
        /// </summary>
        /// <value>The drive form factor.</value>
        public string DriveFormFactor
        {
            get
            {
                return (string)this.GetValue(DriveFormFactorProperty);

            }
            set
            {
                this.SetValue(DriveFormFactorProperty, value);
            }

        }

        /// <summary>
        /// Gets or sets the U.
        /// </summary>
        /// <value>The U.</value>
        public static readonly DependencyProperty SizeUProperty =
            DependencyProperty.Register("SizeU", typeof(int), typeof(EnclosureControl),
                new PropertyMetadata(2));

        /// <summary>
        /// Height of this enclosure in rack units, default 2. Rack.UsedU and Rack.NetUsedU add this
        /// value up across all enclosures.
        /// </summary>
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
        #region Front

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        /// <value>The image.</value>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(string), typeof(EnclosureControl));

        /// <summary>
        /// A pack URI string, normally set by OnModelChanged rather than by hand. It has no
        /// default, so it stays null until a model is given.
        /// </summary>
        public string ImageSource
        {
            get
            {
                return (string)this.GetValue(ImageSourceProperty);

            }
            set
            {
                this.SetValue(ImageSourceProperty, value);
            }

        }

        #endregion

        #region Back

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        /// <value>The image.</value>
        public static readonly DependencyProperty BackImageSourceProperty =
            DependencyProperty.Register("BackImageSource", typeof(string), typeof(EnclosureControl));

        /// <summary>
        /// The rear-view counterpart of ImageSource, filled from the same model name with a "_Back"
        /// suffix.
        /// </summary>
        public string BackImageSource
        {
            get
            {
                return (string)this.GetValue(BackImageSourceProperty);

            }
            set
            {
                this.SetValue(BackImageSourceProperty, value);
            }

        }

        /// <summary>
        /// Gets or sets a value indicating whether [show back view].
        /// </summary>
        /// <value><c>true</c> if [show back view]; otherwise, <c>false</c>.</value>
        public static readonly DependencyProperty ShowBackProperty =
            DependencyProperty.Register("ShowBack", typeof(bool), typeof(EnclosureControl),
                new PropertyMetadata(false, OnShowBackChanged));

        /// <summary>
        /// Toggling this switches the template between ShowFrontState and ShowBackState.
        /// </summary>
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

        private static void OnShowBackChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EnclosureControl item = d as EnclosureControl;
            // The new-versus-old check skips UpdateState when the value has not really changed.
            if (item != null && (bool)e.NewValue != (bool)e.OldValue)
            {
                item.UpdateState();
            }
        }

        #endregion

        #region Drives

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as EnclosureControl;
            // With a null or empty model no path is built, since the result would be an asset name
            // with no model part.
            if (item != null && !String.IsNullOrEmpty(item.Model))
            {
                // The paths are built purely from the model name, e.g. Model "X" gives
                // ".../Assets/X_Back.png" and ".../Assets/X.png". Whether the file exists is not
                // checked here, and this code does not report a missing asset.
                item.BackImageSource = "pack://application:,,,/VallaNo.Controls.Rackview;component/Assets/" + item.Model + "_Back.png";
                item.ImageSource = "pack://application:,,,/VallaNo.Controls.Rackview;component/Assets/" + item.Model + ".png";
                // The images are assigned first so that the state transition shows the new
                // pictures.
                item.UpdateState();
            }
        }

        /// <summary>
        /// Gets or sets the number of sample drives.
        /// </summary>
        /// <value>The number of sample drives.</value>
        public static readonly DependencyProperty SampleDrivesProperty =
            DependencyProperty.Register("SampleDrives", typeof(int), typeof(EnclosureControl),
                new PropertyMetadata(0, OnSampleDrivesChanged));

        /// <summary>
        /// Replaces DriveBays with a new set of the given size rather than resizing the old one, so
        /// any drives already placed are lost.
        /// </summary>
        private static void OnSampleDrivesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as EnclosureControl;
            if (item != null)
            {
                // A count of 0 gives an empty DriveSlots, and the loop below then does nothing.
                item.DriveBays = new DriveSlots((int)e.NewValue);
                for (int i = 0; i < item.DriveBays.Count; i++)
                {
                    // Each sample bay gets the same SKU; Name stays empty, so DriveSlots.Free
                    // still counts these bays as free.
                    item.DriveBays[i].SKU = "1234";
                }

            }
        }
        /// <summary>
        /// Gets or sets the number of sample drives.
        /// </summary>
        /// <value>The number of sample drives.</value>
        public int SampleDrives
        {
            get
            {
                return (int)this.GetValue(SampleDrivesProperty);

            }
            set
            {
                this.SetValue(SampleDrivesProperty, value);
            }

        }




        /// <summary>
        /// Gets or sets the drives items source.
        /// </summary>
        /// <value>The drives items source.</value>
        public static readonly DependencyProperty DriveBaysProperty =
            DependencyProperty.Register("DriveBays", typeof(DriveSlots), typeof(EnclosureControl));

        /// <summary>
        /// No default value: DriveBays is null until it is set or SampleDrives changes.
        /// </summary>
        public DriveSlots DriveBays
        {
            get
            {
                return (DriveSlots)this.GetValue(DriveBaysProperty);

            }
            set
            {
                this.SetValue(DriveBaysProperty, value);
            }

        }

        /// <summary>
        /// Gets or sets the slots A.
        /// </summary>
        /// <value>The slots A.</value>
        public static readonly DependencyProperty SlotsAProperty =
            DependencyProperty.Register("SlotsA", typeof(List<Drive>), typeof(EnclosureControl),
            new PropertyMetadata(new List<Drive>()));

        /// <summary>
        /// Each EnclosureControl is given its own List in the constructor, so adding to it
        /// through one control does not show up in the others. The same holds for SlotsB to SlotsE.
        /// </summary>
        public List<Drive> SlotsA
        {
            get
            {
                return (List<Drive>)this.GetValue(SlotsAProperty);

            }
            set
            {
                this.SetValue(SlotsAProperty, value);
            }

        }

        /// <summary>
        /// Gets or sets the slots B.
        /// </summary>
        /// <value>The slots B.</value>
        public static readonly DependencyProperty SlotsBProperty =
            DependencyProperty.Register("SlotsB", typeof(List<Drive>), typeof(EnclosureControl),
            new PropertyMetadata(new List<Drive>()));

        public List<Drive> SlotsB
        {
            get
            {
                return (List<Drive>)this.GetValue(SlotsBProperty);

            }
            set
            {
                this.SetValue(SlotsBProperty, value);
            }

        }

        /// <summary>
        /// Gets or sets the slots C.
        /// </summary>
        /// <value>The slots C.</value>
        public static readonly DependencyProperty SlotsCProperty =
            DependencyProperty.Register("SlotsC", typeof(List<Drive>), typeof(EnclosureControl),
            new PropertyMetadata(new List<Drive>()));

        public List<Drive> SlotsC
        {
            get
            {
                return (List<Drive>)this.GetValue(SlotsCProperty);

            }
            set
            {
                this.SetValue(SlotsCProperty, value);
            }

        }

        /// <summary>
        /// Gets or sets the slots D.
        /// </summary>
        /// <value>The slots D.</value>
        public static readonly DependencyProperty SlotsDProperty =
            DependencyProperty.Register("SlotsD", typeof(List<Drive>), typeof(EnclosureControl),
            new PropertyMetadata(new List<Drive>()));

        public List<Drive> SlotsD
        {
            get
            {
                return (List<Drive>)this.GetValue(SlotsDProperty);

            }
            set
            {
                this.SetValue(SlotsDProperty, value);
            }

        }

        /// <summary>
        /// Gets or sets the slots E.
        /// </summary>
        /// <value>The slots E.</value>
        public static readonly DependencyProperty SlotsEProperty =
            DependencyProperty.Register("SlotsE", typeof(List<Drive>), typeof(EnclosureControl),
            new PropertyMetadata(new List<Drive>()));

        public List<Drive> SlotsE
        {
            get
            {
                return (List<Drive>)this.GetValue(SlotsEProperty);

            }
            set
            {
                this.SetValue(SlotsEProperty, value);
            }

        }
        #endregion

        #region IEnclosure
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the group id.
        /// </summary>
        /// <value>The group.</value>
        public int GroupId { get; set; }

        #endregion


        /// <summary>
        /// Loads the bitmap from resource.
        /// </summary>
        /// <param name="pathInApplication">The path in application.</param>
        /// <param name="assembly">The assembly.</param>
        /// <returns>BitmapImage.</returns>
        public static BitmapImage LoadBitmapFromResource(string pathInApplication, System.Reflection.Assembly assembly = null)
        {
            // GetCallingAssembly is the method that called this one, so with no assembly given the
            // resource is looked up in the caller's assembly, not in this control's.
            if (assembly == null)
            {
                assembly = System.Reflection.Assembly.GetCallingAssembly();
            }

            // A leading slash is stripped so the path joins ";component/" without a double slash.
            // An empty string throws IndexOutOfRange here, before the try block.
            if (pathInApplication[0] == '/')
            {
                pathInApplication = pathInApplication.Substring(1);
            }
            try
            {
                // Only failures raised while building the Uri or the BitmapImage become a null
                // return.
                return new BitmapImage(new Uri(@"pack://application:,,,/" + assembly.GetName().Name + ";component/" + pathInApplication, UriKind.Absolute));
            }
            catch (Exception)
            {
                return null;
            }
        }
        public EnclosureControl()
        {
            this.SetValue(SlotsAProperty, new List<Drive>());
            this.SetValue(SlotsBProperty, new List<Drive>());
            this.SetValue(SlotsCProperty, new List<Drive>());
            this.SetValue(SlotsDProperty, new List<Drive>());
            this.SetValue(SlotsEProperty, new List<Drive>());
        }

        #region Public Methods

        /// <summary>
        /// Runs once the template parts exist, so the first GoToState has states to find; before
        /// this, GoToState returns false.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            UpdateState();
        }

        private void UpdateState()
        {
            // This method touches only ShowGroup; WatermarkGroup is never changed here.
            string stateName = ShowBack ? "ShowBackState" : "ShowFrontState";
            VisualStateManager.GoToState(this, stateName, true);
        }
        /// <summary>
        /// Called before the <see cref="E:System.Windows.UIElement.GotFocus" /> event occurs.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // Re-applies the front/back state after a focus change; focus itself does not change
            // which state is chosen.
            UpdateState();
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            UpdateState();
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // "MouseOver" and "Normal" are not among the states declared on this class. GoToState
            // simply returns false if the template does not define them.
            VisualStateManager.GoToState(this, "MouseOver", true);
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            VisualStateManager.GoToState(this, "Normal", true);
        }


        #endregion
    }

}
