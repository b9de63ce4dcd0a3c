using System.Resources;

namespace VallaNo.Modules.Merlin.Properties
{
    /// <summary>
    /// The module's strings (UIStrings.resx); the localizer reads the same resources by key.
    /// </summary>
    internal static class UIStrings
    {
        static readonly ResourceManager Resources = new ResourceManager("VallaNo.Modules.Merlin.Properties.UIStrings", typeof(UIStrings).Assembly);

        internal static string AddCapacity => Resources.GetString(nameof(AddCapacity));
        internal static string Year => Resources.GetString(nameof(Year));
        internal static string Years => Resources.GetString(nameof(Years));
    }
}
