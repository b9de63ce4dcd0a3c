/*
 * A templated control drawn at a connector end, rotated to Angle about its own centre. The
 * constructor builds one render transform group of a rotation then a translation and keeps both
 * transforms in fields. Later Angle changes update the existing rotation through the
 * dependency-property callback. CenterTranslation is called on load, on size change and after each
 * measure.
 */
using System.Windows;
using System.Windows.Media;

namespace VallaNo.Windows.Controls.Diagrams
{
    #region ConnectorEnd

    public class ConnectorEnd : Control
    {
        #region Dependency properties

        /// <summary>
        /// Kind defaults to Arrow and Angle defaults to 0.
        /// </summary>
        public static readonly DependencyProperty KindProperty = Control.RegisterProperty<ConnectorEndKinds, ConnectorEnd>("Kind", ConnectorEndKinds.Arrow);
        public static readonly DependencyProperty AngleProperty = Control.RegisterProperty<double, ConnectorEnd>("Angle", 0);

        #endregion
        #region Layout support

        /// <summary>
        /// The transforms are kept as fields so an angle change updates the existing
        /// RotateTransform instead of rebuilding the render transform.
        /// </summary>
        TransformGroup group;
        TranslateTransform translate;
        RotateTransform rotate;

        #endregion
        #region Creation

        public ConnectorEnd()
        {
            this.DefaultStyleKey = typeof(ConnectorEnd);
            // With the origin at (0.5, 0.5), the rotation turns the control about its centre
            // rather than its top-left corner.
            this.RenderTransformOrigin = new Point(0.5, 0.5);

            group = new TransformGroup();

            // A TransformGroup applies its children in order. The rotation is added first and the
            // translation second, so the translation offset is not itself rotated.
            rotate = new RotateTransform();
            group.Children.Add(rotate);

            translate = new TranslateTransform();
            group.Children.Add(translate);

            this.RenderTransform = group;
            this.SizeChanged += OnSizeChanged;
            this.Loaded += OnLoaded;
        }

        #endregion
        #region Object model

        public double Angle
        {
            get
            {
                return (double)this.GetValue(ConnectorEnd.AngleProperty);
            }
            set
            {
                this.SetValue(ConnectorEnd.AngleProperty, value);
            }
        }
        public ConnectorEndKinds Kind
        {
            get
            {
                return (ConnectorEndKinds)this.GetValue(ConnectorEnd.KindProperty);
            }
            set
            {
                this.SetValue(ConnectorEnd.KindProperty, value);
            }
        }

        #endregion
        #region Event management

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            CenterTranslation();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            CenterTranslation();
        }

        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);

            if (e.Property == ConnectorEnd.AngleProperty)
            {
                // Both values are cast to double because Angle is registered as a double.
                OnAngleChanged((double)e.OldValue, (double)e.NewValue);
            }
        }
        protected virtual void OnAngleChanged(double oldValue, double newValue)
        {
            // The value goes through GeometryFunctions.NormalizeAngle before it reaches the
            // rotation. The Angle property itself keeps the value exactly as it was set.
            rotate.Angle = GeometryFunctions.NormalizeAngle(newValue);
        }

        #endregion
        #region Layout 

        private void CenterTranslation()
        {
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);

            CenterTranslation();

            return size;
        }

        #endregion
    }

    #endregion

}
