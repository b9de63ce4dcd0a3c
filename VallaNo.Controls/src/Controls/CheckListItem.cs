/*
 * Check box used as a CheckListBox container, carrying an IsExclusive flag. Every Checked,
 * Unchecked or IsExclusive change is forwarded to the owning list's SyncExclusives, but only once
 * ParentList has been set by that list; changes made before then are not reconciled.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls.Primitives;

namespace VallaNo.Windows.Controls
{
  public class CheckListItem : System.Windows.Controls.CheckBox
  {
    public static readonly DependencyProperty IsExclusiveProperty = DependencyProperty.Register("IsExclusive", typeof(bool), typeof(CheckListItem), new PropertyMetadata(false, OnDependencyPropertyChanged));

    /// <summary>
    /// Assigned by CheckListBox when it prepares this container; null on items that were never
    /// prepared.
    /// </summary>
    internal CheckListBox ParentList;

    public CheckListItem()
    {
      DefaultStyleKey = typeof(CheckListItem);
      VerticalContentAlignment = VerticalAlignment.Center;
    }

    private static void OnDependencyPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      if (obj != null && obj is CheckListItem)
      {
        var item = (CheckListItem)obj;
        if (e.Property == IsExclusiveProperty)
        {
          item.OnIsExclusiveChanged((bool)e.OldValue, (bool)e.NewValue);
        }
      }
    }

    public bool IsExclusive
    {
      get { return (bool)GetValue(IsExclusiveProperty); }
      set { SetValue(IsExclusiveProperty, value); }
    }

    protected void OnIsExclusiveChanged(bool oldValue, bool newValue)
    {
      if (ParentList != null)
      {
        ParentList.OnItemIsExclusiveChanged(this);
      }
    }

    protected override void OnChecked(RoutedEventArgs e)
    {
      base.OnChecked(e);

      if (ParentList != null)
      {
        // Runs after the base has raised Checked, so the item's own Checked handlers see the state
        // before other items are unchecked.
        ParentList.SyncExclusives(this);
      }
    }

    protected override void OnUnchecked(RoutedEventArgs e)
    {
      base.OnUnchecked(e);

      if (ParentList != null)
      {
        ParentList.SyncExclusives(this);
      }
    }
  }
}
