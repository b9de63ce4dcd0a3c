/*
 * Gives the 8K large form factor enclosure 24 bays, 4U height and the LFF form factor. Each
 * non-empty DriveBays is split into four rows of six, each listed from the highest Id down.
 */
using System.Linq;
using System.Windows;

namespace RackViewer
{
    public class Enclosure8K_LFF : EnclosureControl
    {
        private const int NumSlots = 24;

        static Enclosure8K_LFF()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Enclosure8K_LFF), new FrameworkPropertyMetadata(typeof(Enclosure8K_LFF)));
            DriveBaysProperty.OverrideMetadata(
              typeof(Enclosure8K_LFF),
              new PropertyMetadata(new DriveSlots(NumSlots), OnDriveBaysChanged)
            );

            SizeUProperty.OverrideMetadata(
              typeof(Enclosure8K_LFF),
              new PropertyMetadata(4)
            );

            DriveFormFactorProperty.OverrideMetadata(
             typeof(Enclosure8K_LFF),
             new PropertyMetadata("LFF")
            );
        }

        public Enclosure8K_LFF()
        {
            // A fresh DriveSlots per instance avoids sharing the one metadata default object.
            DriveBays = new DriveSlots(NumSlots);
        }

        private static void OnDriveBaysChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var enclosure = d as Enclosure8K_LFF;
            if (enclosure != null)
            {
                if (enclosure.DriveBays.Any())
                {
                    // Each row is reversed, so SlotsA runs 6, 5, 4, 3, 2, 1. SlotsB covers 7 to 12
                    // and SlotsC covers 13 to 18.
                    enclosure.SlotsA = enclosure.DriveBays.Where(x => x.Id <= 6).OrderByDescending(x => x.Id).ToList();
                    enclosure.SlotsB = enclosure.DriveBays.Where(x => x.Id > 6 && x.Id <= 12).OrderByDescending(x => x.Id).ToList();
                    enclosure.SlotsC = enclosure.DriveBays.Where(x => x.Id > 12 && x.Id <= 18).OrderByDescending(x => x.Id).ToList();
                    // SlotsD has no upper bound: Ids 19 to 24 and any Id above 24 all go here,
                    // highest first.
                    enclosure.SlotsD = enclosure.DriveBays.Where(x => x.Id > 18).OrderByDescending(x => x.Id).ToList();
                }
            }
        }
    }
}
