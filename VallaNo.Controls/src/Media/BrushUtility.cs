/*
 * Builds two-stop linear gradient brushes that blend from one color at offset 0 to another at
 * offset 1. The vertical and horizontal helpers pass fixed relative end points to the general
 * method.
 */
namespace VallaNo.Windows.Media
{
    using System.Windows;
  using System.Windows.Media;

  public class BrushUtility
  {
    public static LinearGradientBrush CreateLinearGradientBrush(Color startColor, Color endColor, Point start, Point end)
    {
      return new LinearGradientBrush()
      {
        StartPoint = start,
        EndPoint = end,
        GradientStops = 
        {
          new GradientStop()
          {
            Color = startColor,
            Offset = 0
          },
          new GradientStop()
          {
            Color = endColor,
            Offset = 1
          }
        }
      };
    }
    
    public static LinearGradientBrush CreateVerticalLinearGradientBrush(Color startColor, Color endColor)
    {
      // These points use the brush's default relative coordinates, so (0,0) to (0,1) runs top to
      // bottom and (0,0) to (1,0) runs left to right.
      return CreateLinearGradientBrush(startColor, endColor, new Point(0, 0), new Point(0, 1));
    }
    
    public static LinearGradientBrush CreateHorizontalLinearGradientBrush(Color startColor, Color endColor)
    {
      return CreateLinearGradientBrush(startColor, endColor, new Point(0, 0), new Point(1, 0));
    }

  }
}
