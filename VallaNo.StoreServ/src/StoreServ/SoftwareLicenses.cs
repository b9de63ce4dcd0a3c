/*
 * Holds the fixed set of three software licenses offered for a storage array. The first license
 * starts selected and disabled. The constructor subscribes to every license so that any IsSelected
 * change raises a "Licenses" change on the owning array.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace VallaNo.StoreServ
{
  [Serializable]
  public class SoftwareLicenses : ObservableCollection<ArrayLicense>
  {
    public StorageArray Parent { get; private set; }

    public SoftwareLicenses(StorageArray storagearray)
    {
      Parent = storagearray;

      Add(new ArrayLicense() { Key = "All-Inclusive Single-System Software LTU", Title = "All-Inclusive Single-System Software", IsSelected = true, IsEnabled = false });
      Add(new ArrayLicense() { Key = "All-Inclusive Multi-System Software LTU", Title = "All-Inclusive Multi-System Software" });
      Add(new ArrayLicense() { Key = "Data Encryption LTU", Title = "Data at Rest Encryption" });

      // Only the three licenses added above get this handler. Items added later, including those
      // Clone adds, are not wired here.
      foreach (var f in this)
      {
        f.PropertyChanged += (s, a) =>
        {
          if (a.PropertyName == "IsSelected")
          {
            Parent?.OnChanged(new PropertyChangedEventArgs("Licenses"));
          }
        };
      }
    }

    public object Clone()
    {
      var clone = new SoftwareLicenses(Parent);
      // ClearItems drops the three defaults the constructor just created, so the clone holds only
      // the copies added below. Those copies keep the subscribers copied by MemberwiseClone.
      clone.ClearItems();

      foreach (var a in from ArrayLicense x in this select (ArrayLicense)x.Clone())
      {
        clone.Add(a);
      }

      return clone;
    }
  }
}
