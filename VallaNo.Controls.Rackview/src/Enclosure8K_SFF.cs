/*
 * Gives the 8K small form factor enclosure 24 bays, 2U height and the SFF form factor. Each
 * non-empty DriveBays is split into two row lists of twelve by Id.
 */
using System.Linq;
using System.Windows;

namespace RackViewer
{
    public class Enclosure8K_SFF : EnclosureControl
    {
        private const int NumSlots = 24;

        static Enclosure8K_SFF()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Enclosure8K_SFF), new FrameworkPropertyMetadata(typeof(Enclosure8K_SFF)));
            DriveBaysProperty.OverrideMetadata(
              typeof(Enclosure8K_SFF),
              new PropertyMetadata(new DriveSlots(NumSlots), OnDriveBaysChanged)
            );

            SizeUProperty.OverrideMetadata(
              typeof(Enclosure8K_SFF),
              new PropertyMetadata(2)
            );

            DriveFormFactorProperty.OverrideMetadata(
             typeof(Enclosure8K_SFF),
             new PropertyMetadata("SFF")
            );
        }

        public Enclosure8K_SFF()
        {
            // Assigning a new DriveSlots gives this enclosure its own bays instead of the shared
            // metadata default.
            DriveBays = new DriveSlots(NumSlots);
        }

        private static void OnDriveBaysChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var enclosure = d as Enclosure8K_SFF;
            if (enclosure != null)
            {
                if (enclosure.DriveBays.Any())
                {
                    // Ids 1 to 12 fill SlotsA and 13 to 24 fill SlotsB, in DriveBays order. An
                    // empty DriveBays skips this, and Ids above 24 are dropped.
                    enclosure.SlotsA = enclosure.DriveBays.Where(x => x.Id <= 12).ToList();
                    enclosure.SlotsB = enclosure.DriveBays.Where(x => x.Id > 12 && x.Id <= NumSlots ).ToList();
                }
            }
        }
    }
}
