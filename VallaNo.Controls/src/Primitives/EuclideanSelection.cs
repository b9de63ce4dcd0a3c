namespace VallaNo.Windows.Primitives
{
  using System;
  
  using System.Windows;

  /// <summary>
  /// A rectangle selection in points. The constructor and Track normalize it so that StartPoint is
  /// the top-left corner.
  /// </summary>
  public class EuclideanSelection
  {
    #region Constructors and Destructors

    /// <summary>
    ///   Initializes a new instance of the <see cref="EuclideanSelection" /> class.
    /// </summary>
    public EuclideanSelection() : this(0, 0, 0, 0)
    { }

    /// <summary>
    ///   Initializes a new instance of the <see cref="EuclideanSelection" /> class.
    /// </summary>
    /// <param name="x1"> The x1. </param>
    /// <param name="y1"> The y1. </param>
    /// <param name="x2"> The x2. </param>
    /// <param name="y2"> The y2. </param>
    public EuclideanSelection(int x1, int y1, int x2, int y2)
    {
      this.StartPoint = new Point(x1, y1);
      this.EndPoint = new Point(x2, y2);
      this.Normalize();
    }
    #endregion
    
    #region Public Properties
    /// <summary>
    ///   Gets a value indicating whether IsEmpty.
    ///   </summary>
    public bool IsEmpty
    {
      get
      {
        // A selection with zero width or zero height counts as empty, so a single click selects
        // nothing.
        return (Math.Abs(this.StartPoint.X - this.EndPoint.X) == 0 || Math.Abs(this.StartPoint.Y - this.EndPoint.Y) == 0);
      }
    }

    /// <summary>
    /// Returns an empty selection.
    /// </summary>
    public static EuclideanSelection Empty
    {
      get { return new EuclideanSelection(); }
    }
    #endregion
    
    #region Public Methods
    /// <summary>
    /// Applies the selection tracking.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    public void Begin(double x, double y)
    {
      // Both points are set to the anchor. The first Track call then normalizes against this
      // anchor.
      this.IsTracking = true;
      Point pt = new Point(x, y);
      this.EndPoint = pt;
      this.StartPoint = pt;
    }
    
  /// <summary>
    /// Ends the selection tracking.
    /// </summary>
    public void End()
    {
      this.IsTracking = false;
      Point pt = new Point(0, 0);
      this.EndPoint = pt;
      this.StartPoint = pt;
    }

    /// <summary>
    /// Applies the selection tracking.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    public void Track(double x, double y)
    {
      // After normalizing, StartPoint holds the minimums and no longer the original anchor. Later
      // Track calls extend from the current corner, not from the press point.
      this.IsTracking = true;
      this.EndPoint = new Point(x, y);
      this.Normalize();
    }

    #endregion
    
    #region Public Properties
    /// <summary>
    /// Gets or sets a value indicating whether the selection is being tracked.
    /// </summary>
    public bool IsTracking { get; set; }
    #endregion
    
    #region Public Properties
    /// <summary>
    /// Start Point within PackageRenderControl where selection began
    /// </summary>
    public Point StartPoint { get; set; }

    /// <summary>
    /// End Point within PackageRenderControl where selection ended
    /// </summary>
    public Point EndPoint { get; set; }
    #endregion


    #region Private Methods

    private void Normalize()
    {
      Point newStartPoint = new Point(
        Math.Min(this.StartPoint.X, this.EndPoint.X),
        Math.Min(this.StartPoint.Y, this.EndPoint.Y));

      Point newEndPoint = new Point(
        Math.Max(this.StartPoint.X, this.EndPoint.X),
        Math.Max(this.StartPoint.Y, this.EndPoint.Y));

      this.StartPoint = newStartPoint;
      this.EndPoint = newEndPoint;
    }
    #endregion
  }
}
