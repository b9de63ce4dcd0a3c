namespace VallaNo.Windows.Primitives
{
  /// <summary>
  /// A grid selection by column and row. Its bounds are normalized only in End.
  /// </summary>
  public class RowColumnSelection
  {
    #region Constructors and Destructors

    /// <summary>
    ///   Initializes a new instance of the <see cref="RowColumnSelection" /> class.
    /// </summary>
    public RowColumnSelection() : this(0, 0, 0, 0)
    { }

    /// <summary>
    ///   Initializes a new instance of the <see cref="RowColumnSelection" /> class.
    /// </summary>
    /// <param name="startColumn">
    /// The start Column. 
    /// </param>
    /// <param name="startRow">
    /// The start Row. 
    /// </param>
    /// <param name="endColumn">
    /// The end Column. 
    /// </param>
    /// <param name="endRow">
    /// The end Row. 
    /// </param>
    public RowColumnSelection(int startColumn, int startRow, int endColumn, int endRow)
    {
      this.StartColumn = startColumn;
      this.StartRow = startRow;
      this.EndColumn = endColumn;
      this.EndRow = endRow;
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
        // A selection where start equals end on either axis is empty. For example, a single cell
        // (3,3)-(3,3) is empty.
        return 
            ((this.StartColumn - this.EndColumn == 0) || 
            (this.StartRow - this.EndRow == 0));
      }
    }

    /// <summary>
    /// Returns an empty selection.
    /// </summary>
    public static RowColumnSelection Empty
    {
      get { return new RowColumnSelection(); }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Begins the selection tracking.
    /// </summary>
    /// <param name="column">The column.</param>
    /// <param name="row">The row.</param>
    public void Begin(int column, int row)
    {
      // The end values are kept from before, so until End is called the selection spans from the
      // new start to the old end.
      this.IsTracking = true;
      this.StartColumn = column;
      this.StartRow = row;
    }

    /// <summary>
    /// Ends the selection tracking.
    /// </summary>
    /// <param name="column">The column.</param>
    /// <param name="row">The row.</param>
    public void End(int column, int row)
    {
      this.IsTracking = false;
      this.EndColumn = column;
      this.EndRow = row;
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
    /// Gets or sets the start column.
    /// </summary>
    /// <value>The start column.</value>
    public int StartColumn { get; set; }

    /// <summary>
    /// Gets or sets the start row.
    /// </summary>
    /// <value>The start row.</value>
    public int StartRow { get; set; }

    /// <summary>
    /// Gets or sets the end column.
    /// </summary>
    /// <value>The end column.</value>
    public int EndColumn { get; set; }

    /// <summary>
    /// Gets or sets the end row.
    /// </summary>
    /// <value>The end row.</value>
    public int EndRow { get; set; }
    #endregion


    #region Private Methods

    private void Normalize()
    {
      if (this.EndRow < this.StartRow)
      {
        int temp = this.StartRow;
        this.StartRow = this.EndRow;
        this.EndRow = temp;
      }
      
      if (this.EndColumn < this.StartColumn)
      {
        int temp = this.StartColumn;
        this.StartColumn = this.EndColumn;
        this.EndColumn = temp;
      }
    }
    #endregion
  }
}
