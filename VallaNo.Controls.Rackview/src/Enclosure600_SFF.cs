/*
 * Gives the 600 small form factor enclosure 24 bays, 2U height and the SFF form factor. Each
 * non-empty DriveBays is regrouped into three row lists by Id, which the style presumably lays
 * out.
 */
using System.Linq;
using System.Windows;

namespace RackViewer
{
    public class Enclosure600_SFF : EnclosureControl
    { 
        private const int NumSlots = 24;

        static Enclosure600_SFF()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Enclosure600_SFF), new FrameworkPropertyMetadata(typeof(Enclosure600_SFF)));

            DriveBaysProperty.OverrideMetadata(
              typeof(Enclosure600_SFF),
              new PropertyMetadata(new DriveSlots(NumSlots), OnDriveBaysChanged)
          );
            SizeUProperty.OverrideMetadata(
               typeof(Enclosure600_SFF),
               new PropertyMetadata(2)
            );

           DriveFormFactorProperty.OverrideMetadata(
             typeof(Enclosure600_SFF),
             new PropertyMetadata("SFF")
           );
        }

        public Enclosure600_SFF()
        {
            // Gives each instance its own bay collection, rather than the single DriveSlots stored
            // as the shared metadata default.
            DriveBays = new DriveSlots(NumSlots);
        }

        private static void OnDriveBaysChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var enclosure = d as Enclosure600_SFF;
            if (enclosure != null)
            {
                // An empty DriveBays leaves SlotsA to SlotsC holding whatever they had before.
                if (enclosure.DriveBays.Any())
                {
                    // Rows of eight: 1 to 8, 9 to 16, 17 to 24. Ids of 0 or below fall into
                    // SlotsA, and Ids above 24 go nowhere.
                    enclosure.SlotsA = enclosure.DriveBays.Where(x => x.Id <= 8).ToList();
                    enclosure.SlotsB = enclosure.DriveBays.Where(x => x.Id > 8 && x.Id <= 16).ToList();
                    enclosure.SlotsC = enclosure.DriveBays.Where(x => x.Id > 16 && x.Id <= NumSlots).ToList();
                }
            }
        }
    }
}
