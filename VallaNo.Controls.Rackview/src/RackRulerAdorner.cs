using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace RackViewer
{
    /// <summary>
    /// RackRulerAdorner
    /// </summary>
    public class RackRulerAdorner : Adorner
    {
        #region Public Properties

        /// <summary>
        /// The number of rack units shown; at 0, the spacing worked out in OnRender becomes
        /// infinite.
        /// </summary>
        public static readonly DependencyProperty SizeUProperty =
  DependencyProperty.Register("SizeU", typeof(int), typeof(RackRulerAdorner),
      new FrameworkPropertyMetadata(0));

        /// <summary>
        /// Gets or sets the size in U.
        /// </summary>
        /// <value>The size in U.</value>
        public int SizeU
        {
            get { return (int)GetValue(SizeUProperty); }
            set { SetValue(SizeUProperty, value); }
        }
        /// <summary>
        /// Height in pixels kept out of the unit spacing, so the labels cover only the rest of the
        /// height.
        /// </summary>
        public static readonly DependencyProperty RackSpaceProperty =
    DependencyProperty.Register("RackSpace", typeof(double), typeof(RackRulerAdorner),
        new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// Gets or sets the rack space.
        /// </summary>
        /// <value>The rack space.</value>
        public double RackSpace
        {
            get { return (double)GetValue(RackSpaceProperty); }
            set { SetValue(RackSpaceProperty, value); }
        }
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="RackRulerAdorner"/> class.
        /// </summary>
        /// <param name="adornedElement">The adorned element.</param>
        public RackRulerAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        #region Overrides
        /// <summary>
        /// Implement this method to connect the child UIElement to the
        /// adorner.
        /// </summary>
        /// <value></value>
        protected Visual Child
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Implement this method to control perform layout during the
        /// arrange pass.
        /// </summary>
        /// <param name="finalSize"></param>
        /// <returns>The actual ink size.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            
            return finalSize;
        }

        /// <summary>
        /// Override this method to control the visual appearance of the
        /// adorner.
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.Transparent, new Pen(Brushes.Black, 1), new Rect(0, 0, ActualWidth, ActualHeight));
            int startU = 1;

            double emptyRackSpace = RackSpace;
            double emptyRackSpaceOffset = 0;
            // For example, a height of 420, RackSpace 0 and SizeU 42 give 10 px per unit. If SizeU
            // is 0 the spacing is infinite and only one label is drawn before the last one.
            double ULineOffset = (ActualHeight - emptyRackSpace) / SizeU;
 
            // Draws labels from the top down, numbering from 1. The label after the loop adds one
            // more at the bottom edge, which can repeat a position the loop already used.
            for (double i = emptyRackSpaceOffset; ULineOffset > 0 && i <= ActualHeight; i += ULineOffset)
            {
                DrawText(drawingContext, startU.ToString(), new Point(ActualWidth / 2, i));
                startU++;
            }
            DrawText(drawingContext, startU.ToString(), new Point(ActualWidth / 2, ActualHeight));

        }

        private void DrawText(DrawingContext drawingContext, string text, Point pt)
        {
           var formattedText = new FormattedText(text, new System.Globalization.CultureInfo("en-us"),
                System.Windows.FlowDirection.LeftToRight,
                new Typeface(new FontFamily("Arial"),
                FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                14, Brushes.Black);

            // The text is centred on pt both across and down.
            drawingContext.DrawText(formattedText, new Point(pt.X - (formattedText.Width / 2), pt.Y - (formattedText.Height / 2)));
        }
        #endregion
    }
}
