/*
 * Typed access to the designer's localized strings. Each property passes its own name as the
 * resource key, which is looked up in the embedded resource set for Culture.
 */
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace VallaNo.StoreOnce.Controls
{
    /// <summary>Strings of the appliance designer, from DesignerResources.resx.</summary>
    public static class DesignerResources
    {
        private static readonly ResourceManager Manager = new ResourceManager("VallaNo.StoreOnce.Controls.DesignerResources", typeof(DesignerResources).Assembly);

        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// CallerMemberName fills key with the calling property's name, so each property must match
        /// its resx entry exactly. A null Culture means the current UI culture, and a missing key
        /// gives null.
        /// </summary>
        private static string Get([CallerMemberName] string key = null) => Manager.GetString(key, Culture);

        public static string AddDrawer => Get();
        public static string AddKit => Get();
        public static string ERROR_CantRemoveMinimumDrawer => Get();
        public static string ERROR_CantRemoveMinimumKit => Get();
        public static string Validation => Get();
    }
}
