/*
 * Chooses the WPF data template for an enclosure item: HybridTemplate when its IsHybrid flag is
 * set, otherwise AllFlashTemplate. Both templates are supplied through the settable properties,
 * and every item passed in is expected to be an Enclosure.
 */
using VallaNo.Modules.Nimble.Models;
using System.Windows;
using System.Windows.Controls;

namespace VallaNo.Modules.Nimble
{
    public class EnclosureStyleSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if((item as Enclosure).IsHybrid)
            {
                return HybridTemplate;
            }
            else
            {
                return AllFlashTemplate;
            }
        }

        public DataTemplate AllFlashTemplate { get; set; }
        public DataTemplate HybridTemplate { get; set; }
    }
}
