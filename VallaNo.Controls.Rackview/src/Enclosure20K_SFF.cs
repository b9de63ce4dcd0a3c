/*
 * Gives the 20K small form factor enclosure 24 bays split into five row lists by Id. SizeU and
 * DriveFormFactor keep EnclosureControl's defaults.
 */
using System.Linq;
using System.Windows;

namespace RackViewer
{
    public class Enclosure20K_SFF : EnclosureControl
    {
        private const int NumSlots = 24;

        static Enclosure20K_SFF()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Enclosure20K_SFF), new FrameworkPropertyMetadata(typeof(Enclosure20K_SFF)));
            DriveBaysProperty.OverrideMetadata(
              typeof(Enclosure20K_SFF),
              new PropertyMetadata(new DriveSlots(NumSlots), OnDriveBaysChanged)
          );
        }

        public Enclosure20K_SFF()
        {
            // Each instance gets its own DriveSlots instead of the one shared metadata default.
            DriveBays = new DriveSlots(NumSlots);
        }

        private static void OnDriveBaysChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var enclosure = d as Enclosure20K_SFF;
            if (enclosure != null)
            {
                // An empty DriveBays leaves the existing row lists as they were.
                if (enclosure.DriveBays.Any())
                {
                    // Rows of five: Ids 1 to 5, 6 to 10, 11 to 15 and 16 to 20, then SlotsE takes
                    // only 21 to 24, four bays. Ids above 24 are left out.
                    enclosure.SlotsA = enclosure.DriveBays.Where(x => x.Id <= 5).ToList();
                    enclosure.SlotsB = enclosure.DriveBays.Where(x => x.Id > 5 && x.Id <= 10).ToList();
                    enclosure.SlotsC = enclosure.DriveBays.Where(x => x.Id > 10 && x.Id <= 15).ToList();
                    enclosure.SlotsD = enclosure.DriveBays.Where(x => x.Id > 15 && x.Id <= 20).ToList();
                    enclosure.SlotsE = enclosure.DriveBays.Where(x => x.Id > 20 && x.Id <= NumSlots ).ToList();
                }
            }
        }
    }
}
