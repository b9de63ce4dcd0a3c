/*
 * Gives the large form factor enclosure 24 bays and overrides SizeU and DriveFormFactor defaults.
 * Whenever DriveBays gets a non-empty value, the bays are regrouped by Id into the three row lists
 * the style binds to.
 */
using System.Linq;
using System.Windows;

namespace RackViewer
{
    /// <summary>
    /// 24-bay large form factor enclosure, 2U tall, whose bays are split into three rows of eight.
    /// </summary>
    public class Enclosure20K_LFF  : EnclosureControl
    {
        private const int NumSlots = 24;

        static Enclosure20K_LFF()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Enclosure20K_LFF), new FrameworkPropertyMetadata(typeof(Enclosure20K_LFF)));
            DriveBaysProperty.OverrideMetadata(
              typeof(Enclosure20K_LFF),
              new PropertyMetadata(new DriveSlots(NumSlots), OnDriveBaysChanged)
          );

            SizeUProperty.OverrideMetadata(
             typeof(Enclosure20K_LFF),
             new PropertyMetadata(2)
          );

            DriveFormFactorProperty.OverrideMetadata(
             typeof(Enclosure20K_LFF),
             new PropertyMetadata("LFF")
          );
        }

        public Enclosure20K_LFF()
        {
            // The metadata default is one DriveSlots object shared by every instance, so each
            // enclosure is given its own here.
            DriveBays = new DriveSlots(NumSlots);
        }

        private static void OnDriveBaysChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var enclosure = d as Enclosure20K_LFF;
            if (enclosure != null)
            {
                // An empty DriveBays leaves the previous SlotsA to SlotsC untouched.
                if (enclosure.DriveBays.Any())
                {
                    // Rows go by Id: 1 to 8 go to SlotsA, 9 to 16 to SlotsB, 17 to 24 to SlotsC.
                    // An Id of 9 lands in SlotsB, an Id of 0 or below lands in SlotsA, and Ids
                    // above 24 appear in no row.
                    enclosure.SlotsA = enclosure.DriveBays.Where(x => x.Id <= 8).ToList();
                    enclosure.SlotsB = enclosure.DriveBays.Where(x => x.Id > 8 && x.Id <= 16).ToList();
                    enclosure.SlotsC = enclosure.DriveBays.Where(x => x.Id > 16 && x.Id <= NumSlots).ToList();
                }
            }
        }
    }
}
