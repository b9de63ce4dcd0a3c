/*
 * Chooses a cell style for StorageDiskGroup rows. The read-only style is used when the group's
 * parent has IsAutoRaid set; otherwise the standard style is used. Both styles are set as
 * properties, usually from XAML.
 */
using System.Windows;
using System.Windows.Controls;
using VallaNo.Extensions;
using VallaNo.Infrastructure.Helpers;
using VallaNo.StoreServ;

namespace VallaNo.Modules.Merlin.Views
{
    public class HACellStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            var itemSource = item as StorageDiskGroup;
            if (itemSource != null)
            {
                if (itemSource.Parent.IsAutoRaid == true)
                {
                    return ReadOnlyStyle;
                }
                else
                {
                    return StandardStyle;
                }
            }

            // Items that are not a StorageDiskGroup get null, so no style is chosen for their
            // container.
            return null;
        }
        public Style StandardStyle { get; set; }

        public Style ReadOnlyStyle { get; set; }
    }
}
