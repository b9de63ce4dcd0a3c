/*
 * Models one selectable software license with a key, title and description, and raises
 * PropertyChanged only when IsSelected or IsEnabled actually changes value. A new license starts
 * enabled. Clone makes a shallow copy.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace VallaNo.StoreServ
{
  public class ArrayLicense : INotifyPropertyChanged, ILicenseItem, ICloneable
  {
    #region properties

    public string Key { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }

    private bool _isSelected;
    public bool IsSelected
    {
      get { return _isSelected; }
      set
      {
        if (_isSelected != value)
        {
          _isSelected = value;
          NotifyPropertyChanged();
        }
      }
    }
    private bool _isEnabled;
    public bool IsEnabled
    {
      get { return _isEnabled; }
      set
      {
        if (_isEnabled != value)
        {
          _isEnabled = value;
          NotifyPropertyChanged();
        }
      }
    }
    #endregion

    #region constructors

    public ArrayLicense()
    {
      IsEnabled = true;
    }
    #endregion

    #region methods
    /// <summary>
    /// MemberwiseClone copies every field, including the PropertyChanged delegate, so the copy
    /// keeps the source's current subscribers.
    /// </summary>
    public object Clone()
    {
      return MemberwiseClone() as ArrayLicense;
    }
    #endregion

    #region events

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// CallerMemberName fills in the calling property's name, so the setters above raise
    /// "IsSelected" or "IsEnabled" without passing a string.
    /// </summary>
    protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion
  }
}
