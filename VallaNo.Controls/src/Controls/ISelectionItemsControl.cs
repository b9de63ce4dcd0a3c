/*
 * Callback an items control receives when an item's selection state changes.
 */
using VallaNo.Windows.Controls.Diagrams;
using VallaNo.Windows.Input;
using System.Windows;

namespace VallaNo.Windows.Controls
{
    public interface ISelectionItemsControl
    {
        void OnItemSelected(DependencyObject item, bool state);
    }
}
