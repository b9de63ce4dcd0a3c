/*
 * Enclosure that has no preset drive bays and, unlike its siblings, is styled by
 * EnclosureControl's default style.
 */
using System.Windows;

namespace RackViewer
{
    public class Enclosure9K : EnclosureControl
    {
        static Enclosure9K()
        {
            // The style key is EnclosureControl, not Enclosure9K, so the base class template is
            // used.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Enclosure9K), new FrameworkPropertyMetadata(typeof(EnclosureControl)));
            DriveBaysProperty.OverrideMetadata(
              typeof(Enclosure9K),
              new PropertyMetadata(null)
          );
        }

        public Enclosure9K()
        {
        }
    }
}
