/*
 * Draws a backdrop shape behind its items and content: a rectangle whose two right-hand corners
 * are cut diagonally. The shape is built as a PathGeometry and put into the template's backPath
 * element when the template is applied and on every resize. Each ProductVisualizerItem asks for
 * its Active visual state when it is loaded.
 */
using VallaNo.Windows.Animation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VallaNo.Windows.Controls
{
  public class ProductVisualizer : ItemsControl<ProductVisualizerItem>
  {
    public static readonly DependencyProperty ContentProperty = RegisterProperty<object, ProductVisualizer>(nameof(Content), null);
    public static readonly DependencyProperty ContentTemplateProperty = RegisterProperty<DataTemplate, ProductVisualizer>(nameof(ContentTemplate), null);
    /// <summary>
    /// The horizontal length of the cut corners on the right side of the back shape.
    /// </summary>
    public static readonly DependencyProperty FauxDepthProperty = RegisterProperty<double, ProductVisualizer>(nameof(FauxDepth), 32.0);

    private System.Windows.Shapes.Path path;
    public ProductVisualizer()
    {
      DefaultStyleKey = typeof(ProductVisualizer);
    }
    public object Content
    {
      get { return GetValue(ContentProperty); }
      set { SetValue(ContentProperty, value); }
    }
    public DataTemplate ContentTemplate
    {
      get { return (DataTemplate)GetValue(ContentTemplateProperty); }
      set { SetValue(ContentTemplateProperty, value); }
    }
    public double FauxDepth
    {
      get { return (double)GetValue(FauxDepthProperty); }
      set { SetValue(FauxDepthProperty, value); }
    }
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      path = GetTemplateChild<System.Windows.Shapes.Path>("backPath");
      GeneratePath();
    }
    protected override void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
      base.OnSizeChanged(sender, e);
      // The shape follows ActualWidth and ActualHeight, so it is rebuilt on every resize.
      // FauxDepth has no change handler, so a new FauxDepth is used at the next rebuild.
      GeneratePath();
    }
    private void GeneratePath()
    {
      if (path != null)
      {
        PathGeometry geometry = new PathGeometry();
        PathFigure figure = new PathFigure();
        geometry.Figures.Add(figure);
        // The cut is one eighth of the height on each corner. With width 200, height 80 and
        // FauxDepth 32, the cut is 10 and the points run (0,0), (168,0), (200,10), (200,70),
        // (168,80), (0,80), (0,0).
        var arrowWidth = ActualHeight / 2 * 0.25;
        figure.StartPoint = new Point(0, 0);
        figure.Segments.Add(new LineSegment(new Point(ActualWidth - FauxDepth, 0), true));
        figure.Segments.Add(new LineSegment(new Point(ActualWidth, arrowWidth), true));
        figure.Segments.Add(new LineSegment(new Point(ActualWidth, ActualHeight - arrowWidth), true));
        figure.Segments.Add(new LineSegment(new Point(ActualWidth - FauxDepth, ActualHeight), true));
        figure.Segments.Add(new LineSegment(new Point(0, ActualHeight), true));
        // The last segment returns to the start point explicitly, because the figure's IsClosed is
        // left at its default of false.
        figure.Segments.Add(new LineSegment(new Point(0, 0), true));
        path.Data = geometry;
      }
    }
  }


  public class ProductVisualizerItem : ContentControl
  {
    public ProductVisualizerItem()
    {
      DefaultStyleKey = typeof(ProductVisualizerItem);
      Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // Loaded can be raised more than once, for example when the item is added to the tree again,
      // and each time the item requests the Active state.
      GoToState(true, "Active");
    }
  }
}
