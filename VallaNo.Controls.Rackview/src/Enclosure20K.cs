/*
 * Enclosure with its own default style key and no preset drive bays, since DriveBays defaults to
 * null.
 */
using System.Windows;

namespace RackViewer
{
    public class Enclosure20K : EnclosureControl
    {
        static Enclosure20K()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Enclosure20K), new FrameworkPropertyMetadata(typeof(Enclosure20K)));

            DriveBaysProperty.OverrideMetadata(
              typeof(Enclosure20K),
              new PropertyMetadata(null)
          );

        }

        public Enclosure20K()
        {
        }
    }
}
