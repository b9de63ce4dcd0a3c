/*
 * Describes a service coverage period in years and keeps its display name and image in step with
 * the year count.
 */
using System;
using VallaNo.Data;

namespace VallaNo.StoreOnce.Data
{
    [Serializable]
    public class ServicePeriod : Descriptive
    {
        public ServicePeriod()
        {
        }

        public ServicePeriod(uint years)
        {
            Years = years;
            // The pack URI picks an image named after the count, so 3 years gives 3y.png.
            ImageUri = new Uri(string.Format("pack://application:,,,/VallaNo.Modules.StoreOnce;component/Resources/ServiceLevels/{0}y.png", years));
        }

        private uint _Years;
        public uint Years
        {
            get { return _Years; }
            set
            {
                SetProperty<uint>(ref _Years, value, nameof(Years));
                // Name follows every set: 1 uses the singular resource, and any other count,
                // including 0, uses the plural one.
                Name = FormatName(value);
            }
        }

        private static string FormatName(uint years)
        {
            return years.ToString() + (years == 1 ? ServiceLevelResources.Year : ServiceLevelResources.Years);
        }
    }
}
