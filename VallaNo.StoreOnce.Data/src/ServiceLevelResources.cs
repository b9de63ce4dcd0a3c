/*
 * Serves the Year and Years strings from the embedded resources. Each property looks up the key
 * named after itself, in Culture or, when that is null, in the current UI culture.
 */
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace VallaNo.StoreOnce
{
    /// <summary>Strings of the service periods, from ServiceLevelResources.resx.</summary>
    public static class ServiceLevelResources
    {
        private static readonly ResourceManager Manager = new ResourceManager("VallaNo.StoreOnce.ServiceLevelResources", typeof(ServiceLevelResources).Assembly);

        public static CultureInfo Culture { get; set; }

        private static string Get([CallerMemberName] string key = null) => Manager.GetString(key, Culture);

        public static string Year => Get();
        public static string Years => Get();
    }
}
