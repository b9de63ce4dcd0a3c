/*
 * Holds process-wide sizing defaults, 3% for each overhead, in one lazily created instance; the
 * private constructor makes Instance the only way to get it.
 */
namespace VallaNo.StoreOnce.Data
{
    public class SizingSettings
    {
        private static SizingSettings _Instance;
        public static SizingSettings Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new SizingSettings();
                }
                return _Instance;
            }
        }

        public double ISVOverhead { get; set; } = 0.03;
        public double DeduplicationInefficiency { get; set; } = 0.03;
      
        private SizingSettings() { }

    }

 
}
