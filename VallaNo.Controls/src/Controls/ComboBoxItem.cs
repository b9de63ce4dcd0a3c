/*
 * Combo box item whose default style is looked up under its own type.
 */
using System.Windows.Controls;

namespace VallaNo.Windows.Controls
{
  public class ComboBoxItem : System.Windows.Controls.ComboBoxItem
  {
    public ComboBoxItem()
    {
      DefaultStyleKey = typeof(ComboBoxItem);
    }
  }
}
