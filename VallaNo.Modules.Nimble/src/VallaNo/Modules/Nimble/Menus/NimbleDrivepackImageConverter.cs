/*
 * Picks one of three image URIs for a drive pack. The choice depends on its component type and,
 * for SSD packs, on the total SSD count across its drives. A value that is not a DrivePack, or one
 * with any other component type, gives null.
 */
using Nimble.Data.Model;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace VallaNo.Modules.Nimble.Menus
{
    public class NimbleDrivepackImageConverter : IValueConverter
    {
        public Uri SSD1 { get; set; }
        public Uri SSD2 { get; set; }
        public Uri HDD { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Uri result = null;
            if (value is DrivePack drivePack)
            {
                switch(drivePack.ComponentType)
                {
                    // Component type names match exactly and with case.
                    case "HDD":
                        result = HDD;
                    break;

                    case "SSD":
                        // Adds num_ssd over every drive entry in the pack.
                        int totalSSD = drivePack.Drives.Sum(x => x.num_ssd);

                        // Above 6 SSDs the entry count decides: two entries of 4 make 8 and give
                        // SSD2, while one entry of 8 gives SSD1.
                        if(totalSSD > 6)
                        {
                            result = drivePack.Drives.Count() > 1 ? SSD2 : SSD1;
                        }
                        else
                        {
                            // At 6 or fewer, more than 3 gives SSD2. For example, a total of 5
                            // gives SSD2 and a total of 3 gives SSD1.
                            result = totalSSD > 3 ? SSD2 : SSD1;
                        }
                    break;
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
