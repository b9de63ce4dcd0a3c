/*
 * Maps a dataset or application name to the pack URI string of a 16px icon for a one-way WPF
 * binding. Convert compares the value's text exactly, with case, against a fixed set of names.
 * Three database names share one icon. Any null, empty or unlisted value falls back to the virtual
 * server icon. ConvertBack is not supported and throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace VallaNo.Modules.Nimble.Converters
{
    public class DatasetToImageConverter : IValueConverter
    {
        /// <summary>
        /// The icon paths are kept as strings and returned as strings, not as Uri objects.
        /// </summary>
        private const string Backup = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Apps/Tape Drive_16px.png";
        private const string Exchange = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Apps/Exchange_16px.png";
        private const string File_Server = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Apps/Documents_16px.png";
        private const string SharePoint = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Apps/SharePoint_16px.png";
        private const string Database = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Apps/Database_16px.png";
        private const string VirtualDeskTop = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Apps/Virtual Machine_16px.png";
        private const string VirtualServer = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Apps/VirtualBox_16px.png";
        private const string NonReducible = "pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Apps/non-reducible.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value becomes an empty string, which matches no case and so ends at the
            // fallback below.
            var key = value?.ToString() ?? string.Empty;

            switch (key)
            {
                case "Backup":
                    return Backup;
                case "Exchange":
                    return Exchange;
                case "File Server":
                    return File_Server;
                case "SharePoint":
                    return SharePoint;
                // Oracle, SQL Server and General DB fall through to the same database icon.
                case "Oracle":
                case "SQL Server":
                case "General DB":
                    return Database;
                case "Virtual Desktop":
                    return VirtualDeskTop;
                case "Virtual Server":
                    return VirtualServer;
                case "Non Reducible":
                    return NonReducible;
            }

            // The fallback for every unmatched key, so "Backup " with a trailing space or "backup"
            // in lowercase shows the virtual server icon.
            return VirtualServer;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
