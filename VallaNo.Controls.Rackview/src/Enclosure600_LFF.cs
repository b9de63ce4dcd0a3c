/*
 * Gives the 600 large form factor enclosure 12 bays, 2U height and the LFF form factor. Each
 * non-empty DriveBays is split into three row lists of four bays by Id.
 */
using System.Linq;
using System.Windows;

namespace RackViewer
{
    public class Enclosure600_LFF : EnclosureControl
    {
        private const int NumSlots = 12;
        static Enclosure600_LFF()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Enclosure600_LFF), new FrameworkPropertyMetadata(typeof(Enclosure600_LFF)));
            DriveBaysProperty.OverrideMetadata(
              typeof(Enclosure600_LFF),
              new PropertyMetadata(new DriveSlots(NumSlots), OnDriveBaysChanged)
          );
            SizeUProperty.OverrideMetadata(
             typeof(Enclosure600_LFF),
             new PropertyMetadata(2)
          );

            DriveFormFactorProperty.OverrideMetadata(
             typeof(Enclosure600_LFF),
             new PropertyMetadata("LFF")
          );
        }

        public Enclosure600_LFF()
        {
            // Replaces the metadata default, which is one DriveSlots shared by all instances, with
            // a collection owned by this enclosure.
            DriveBays = new DriveSlots(NumSlots);
        }

        private static void OnDriveBaysChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var enclosure = d as Enclosure600_LFF;
            if (enclosure != null)
            {
                // When DriveBays is empty, the row lists keep their earlier contents.
                if (enclosure.DriveBays.Any())
                {
                    // Ids 1 to 4 go to SlotsA, 5 to 8 to SlotsB, 9 to 12 to SlotsC. Id 7 lands in
                    // SlotsB, and Ids above 12 are dropped.
                    enclosure.SlotsA = enclosure.DriveBays.Where(x => x.Id <= 4).ToList();
                    enclosure.SlotsB = enclosure.DriveBays.Where(x => x.Id > 4 && x.Id <= 8).ToList();
                    enclosure.SlotsC = enclosure.DriveBays.Where(x => x.Id > 8 && x.Id <= NumSlots).ToList();
                }
            }
        }

    }
}
