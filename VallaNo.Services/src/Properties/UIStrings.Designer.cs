using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace VallaNo.Services.Properties
{
    [CompilerGenerated]
    [DebuggerNonUserCode]
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    internal class UIStrings
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("VallaNo.Services.Properties.UIStrings", typeof(UIStrings).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string Updater_NewVersionAvailable => ResourceManager.GetString("Updater_NewVersionAvailable", resourceCulture);

        internal static string Updater_NewVersionAvailableDescription => ResourceManager.GetString("Updater_NewVersionAvailableDescription", resourceCulture);

        internal static string Updater_NoNewerVersion => ResourceManager.GetString("Updater_NoNewerVersion", resourceCulture);

        internal static string Updater_NoUpdateAvail => ResourceManager.GetString("Updater_NoUpdateAvail", resourceCulture);

        internal static string Updater_ServerUnreachable => ResourceManager.GetString("Updater_ServerUnreachable", resourceCulture);

        internal static string Updater_Title => ResourceManager.GetString("Updater_Title", resourceCulture);

        internal static string Updater_UnableToContactServer => ResourceManager.GetString("Updater_UnableToContactServer", resourceCulture);

        internal UIStrings()
        {
        }
    }
}
