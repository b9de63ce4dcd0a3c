/*
 * Holds three UI state flags: editing, expanded and editable. Each setter raises PropertyChanged
 * with its literal property name only when the value actually differs, so assigning the same value
 * raises nothing. The event's backing field is NonSerialized, which keeps subscribers out of
 * binary serialization. OnPropertyChanged is public, so outside code can raise a notification for
 * any name.
 */
using System;
using System.Xml.Serialization;
using VallaNo.StoreServ.Data;
using Newtonsoft.Json;
using System.ComponentModel;
using VallaNo.StoreServ.Model;
using PEM.Data;
using static VallaNo.StoreServ.QuickSpecs;

namespace VallaNo.StoreServ
{
  public class StorageBase : INotifyPropertyChanged
  {
    #region fields
    [XmlIgnore]
    private bool _isEditing;
    [XmlIgnore]
    private bool _isExpanded;
    [XmlIgnore]
    private bool _isEditable;
    #endregion

    #region properties

    public bool IsEditing
    {
      get { return _isEditing; }
      set
      {
        if (_isEditing != value)
        {
          _isEditing = value;
          OnPropertyChanged("IsEditing");
        }
      }
    }
    public bool IsExpanded
    {
      get { return _isExpanded; }
      set
      {
        if (_isExpanded != value)
        {
          _isExpanded = value;
          OnPropertyChanged("IsExpanded");
        }
      }
    }
    public bool IsEditable
    {
      get { return _isEditable; }
      set
      {
        if (_isEditable != value)
        {
          _isEditable = value;
          OnPropertyChanged("IsEditable");
        }
      }
    }
    #endregion

    #region events

    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;
    public void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion
  }
}
