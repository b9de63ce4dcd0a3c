/*
 * Enclosure with its own style key; every other default comes from EnclosureControl.
 */
using System.Windows;

namespace RackViewer
{
    public class EnclosureGeneric : EnclosureControl
    {
        static EnclosureGeneric()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EnclosureGeneric), new FrameworkPropertyMetadata(typeof(EnclosureGeneric)));
        }
    }
}
