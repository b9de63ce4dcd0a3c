/*
 * Picks a row style for grid items. Material rows with Highlight set get HighLightStyle, and every
 * other item gets NormalStyle.
 */
using System.Windows;
using System.Windows.Controls;
using VallaNo.Infrastructure.Helpers;
using VallaNo.StoreServ;

namespace VallaNo.Modules.Merlin.Views
{
    internal class RowStyleSelector : StyleSelector
    {
        public Style NormalStyle { get; set; }
        public Style HighLightStyle { get; set; }
        
        public override Style SelectStyle(object item, DependencyObject container)
        {
            var itemSource = item as Material;

            // Check whether item is not null and has Highlight property
            if (itemSource != null && itemSource.Highlight)
                return HighLightStyle;

            // Non-Material items also fall through to this line, so the result is null only when
            // NormalStyle was never set.
            return NormalStyle;
        }
    }
}
