/*
 * XML-serializable shell options, each read from an attribute. Current takes the Shell part of
 * Settings.Current and returns a fresh Default instance when that part is absent.
 */
using System.Xml.Serialization;

namespace VallaNo.Configuration {
    public class ShellSettings {
        public ShellSettings() {
            EnableTheming = true;
            ThemeProviderTypeName = null;
            // XmlSerializer runs this constructor first, so an UpdateServiceUri attribute in the
            // XML replaces this value.
            UpdateServiceUri = "http://127.0.0.1:8090/updates/ns_update.json";
        }

        /// <summary>
        /// Gets the application's shell settings.
        /// </summary>
        public static ShellSettings Current
        {
            get
            {
                ShellSettings settings = null;
                // Settings.Current falls back to Settings.Default when no section exists and
                // throws on a wrong section type; a configured section may still leave Shell null.
                if (Settings.Current != null)
                    settings = Settings.Current.Shell;
                if (settings != null)
                    return settings;
                // otherwise return a default object instance
                return Default;
            }
        }

        public static ShellSettings Default
        {
            get
            {
                // The initializer is empty, but the constructor still sets theming on and the
                // default update address.
                return new ShellSettings
                {
                };
            }
        }

        [XmlAttribute]
        public string ModuleAssemblies { get; set; } = string.Empty;

        [XmlAttribute]
        public bool EnableTheming {
            get;
            set;
        }

        [XmlAttribute]
        public string ThemeProviderTypeName {
            get;
            set;
        }

        [XmlAttribute]
        public string UpdateServiceUri {
            get;
            set;
        }

        [XmlAttribute]
        public string FileCatalogPath
        {
            get;
            set;
        } = string.Empty;
    }
}
