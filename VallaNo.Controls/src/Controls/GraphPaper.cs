/*
 * Draws a graph-paper background of evenly spaced horizontal and vertical lines onto a Canvas
 * taken from the control's template. Every redraw clears the canvas and rebuilds all lines from
 * the current size, spacings and brushes. A redraw runs when the template is applied, when the
 * control is resized and when any of the four grid properties changes. Minor lines are added first
 * and major lines after them, so majors lie above minors where they coincide.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace VallaNo.Windows.Controls
{
    public class GraphPaper : ContentControl
    {
        /// <summary>
        /// Spacings are in device-independent units. With the defaults 16 and 64, every fourth
        /// minor line coincides with a major line.
        /// </summary>
        public static readonly DependencyProperty MinorLineFrequencyProperty = ContentControl.RegisterProperty<double, GraphPaper>(nameof(MinorLineFrequency), 16);
        public static readonly DependencyProperty MinorLineBrushProperty = ContentControl.RegisterProperty<Brush, GraphPaper>(nameof(MinorLineBrush), new SolidColorBrush(Colors.LightGray));
        public static readonly DependencyProperty MajorLineFrequencyProperty = ContentControl.RegisterProperty<double, GraphPaper>(nameof(MajorLineFrequency), 64);
        public static readonly DependencyProperty MajorLineBrushProperty = ContentControl.RegisterProperty<Brush, GraphPaper>(nameof(MajorLineBrush), new SolidColorBrush(Colors.Gray));

        private Canvas canvas;

        public GraphPaper()
        {
            this.SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            DoLayout();
        }

        public double MinorLineFrequency
        {
            get => (double)GetValue(MinorLineFrequencyProperty);
            // The CLR setter clamps negatives to 0, and any spacing below 8 then suppresses that
            // set of lines in DoLayout.
            set => SetValue(MinorLineFrequencyProperty, System.Math.Max(0, value));
        }

        public Brush MinorLineBrush
        {
            get => (Brush)GetValue(MinorLineBrushProperty);
            set => SetValue(MinorLineBrushProperty, value);
        }

        public double MajorLineFrequency
        {
            get => (double)GetValue(MajorLineFrequencyProperty);
            set => SetValue(MajorLineFrequencyProperty, System.Math.Max(0, value));
        }

        public Brush MajorLineBrush
        {
            get => (Brush)GetValue(MajorLineBrushProperty);
            set => SetValue(MajorLineBrushProperty, value);
        }

        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);

            if (e.Property == MinorLineBrushProperty || e.Property == MinorLineFrequencyProperty ||
                e.Property == MajorLineFrequencyProperty || e.Property == MajorLineBrushProperty)
            {
                DoLayout();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // DoLayout draws nothing while canvas is null, so the grid appears only once the
            // template supplies this Canvas.
            canvas = this.GetTemplateChild<Canvas>("Canvas", false);

            DoLayout();
        }

        protected void DoLayout()
        {
            if (canvas is not null)
            {
                // Clearing first keeps redraws from stacking duplicate lines, since every pass
                // adds a fresh full set.
                canvas.Children.Clear();


                // A spacing under 8 skips the pass entirely, which also keeps a zero spacing out
                // of the division below.
                if (ActualWidth > 0 && MinorLineFrequency >= 8)
                {
                    // Lines start one spacing in from the edge and stop at or before the far edge.
                    // Width 100 with spacing 16 gives floor(6.25)=6 lines at x=16,32,...,96, and
                    // none at 0.
                    uint count = (uint)System.Math.Floor(ActualWidth / MinorLineFrequency);

                    for (uint i = 0; i < count; i++)
                    {
                        double x = MinorLineFrequency + i * MinorLineFrequency;

                        canvas.Children.Add(new Line()
                        {
                            Stroke = MinorLineBrush,
                            X1 = x, X2 = x, Y1 = 0, Y2 = ActualHeight
                        });
                    }
                }

                // The horizontal lines follow the same pattern, using ActualHeight for the count
                // and spanning the full width.
                if (ActualHeight > 0 && MinorLineFrequency >= 8)
                {
                    uint count = (uint)System.Math.Floor(ActualHeight / MinorLineFrequency);

                    for (uint i = 0; i < count; i++)
                    {
                        double y = MinorLineFrequency + i * MinorLineFrequency;

                        canvas.Children.Add(new Line()
                        {
                            Stroke = MinorLineBrush,
                            Y1 = y, Y2 = y, X1 = 0, X2 = ActualWidth
                        });
                    }
                }

                // Major lines are added after the minor ones and so draw over them. Width 200 with
                // spacing 64 gives lines at 64, 128 and 192.
                if (ActualWidth > 0 && MajorLineFrequency >= 8)
                {
                    uint count = (uint)System.Math.Floor(ActualWidth / MajorLineFrequency);

                    for (uint i = 0; i < count; i++)
                    {
                        double x = MajorLineFrequency + i * MajorLineFrequency;

                        canvas.Children.Add(new Line()
                        {
                            Stroke = MajorLineBrush,
                            X1 = x, X2 = x, Y1 = 0, Y2 = ActualHeight
                        });
                    }
                }

                if (ActualHeight > 0 && MajorLineFrequency >= 8)
                {
                    uint count = (uint)System.Math.Floor(ActualHeight / MajorLineFrequency);

                    for (uint i = 0; i < count; i++)
                    {
                        double y = MajorLineFrequency + i * MajorLineFrequency;

                        canvas.Children.Add(new Line()
                        {
                            Stroke = MajorLineBrush,
                            Y1 = y, Y2 = y, X1 = 0, X2 = ActualWidth
                        });
                    }
                }
            }
        }
    }
}
