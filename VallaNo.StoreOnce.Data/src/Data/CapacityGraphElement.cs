/*
 * Bindable chart point holding a value with either a date or a category; the value-taking
 * constructors round the value to a whole number, while the Value setter stores it unrounded.
 */
using VallaNo.Data;
using System;

namespace VallaNo.StoreOnce.Data
{
  [Serializable]
  public class CapacityGraphElement : Bindable
  {
    private string 
      _Category;
    private DateTime
      _Date;
    private double 
      _Value;

    public CapacityGraphElement() : this(DateTime.MinValue, 0.0)
    {
    }

    public CapacityGraphElement(DateTime time, double value)
    {
      Date = time;
      // Math.Round defaults to banker's rounding, so 12.5 becomes 12 and 13.5 becomes 14.
      Value = Math.Round(value, 0);
    }

    public CapacityGraphElement(string category, double value)
    {
      Category = category;
      Value = Math.Round(value, 0);
    }

    public DateTime Date
    {
      get
      {
        return _Date;
      }
      set
      {
        this.SetProperty(ref this._Date, value, nameof(this.Date));
      }
    }

    public string Category
    {
      get
      {
        return _Category;
      }
      set
      {
        this.SetProperty(ref this._Category, value, nameof(this.Category));
      }
    }

    public double Value
    {
      get
      {
        return _Value;
      }
      set
      {
        this.SetProperty(ref this._Value, value, nameof(this.Value));
      }
    }

  }
}
