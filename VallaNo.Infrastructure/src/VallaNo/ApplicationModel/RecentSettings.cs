using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Windows;
using VallaNo.IO;


namespace VallaNo.ApplicationModel
{
    /// <summary>
    /// The application settings class.
    /// </summary>
    public class RecentSettings
    {
        #region Public Constants

        /// <summary>
        /// Every key built without an explicit context falls under this context. For example,
        /// "Theme" in an entry assembly named "App" becomes "App.General.Theme".
        /// </summary>
        public const string GENERAL_CONTEXT = "General";

        #endregion Public Constants
        #region Private Static Fields

        /// <summary>
        /// This flag is set before Read runs and outside the lock. A failed read therefore never
        /// retries, and two first callers on different threads can both read.
        /// </summary>
        private static bool _initialized = false;

        private static bool _readFailed = false;

        private static object syncRoot = new object();
        /// <summary>
        /// This map holds the whole settings store as strings keyed by
        /// "EntryAssembly.Context.Name". Every access is guarded by syncRoot.
        /// </summary>
        private static Dictionary<string, string> map = new Dictionary<string, string>();

        #endregion Private Static Fields

        #region Static RecentSettings()

        /// <summary>
        /// The handler hooks only when a WPF Application exists at type initialisation. Without
        /// one, nothing writes the file on exit unless Write is called another way.
        /// </summary>
        static RecentSettings()
        {
            if (Application.Current != null)
            {
                Application.Current.Exit += new ExitEventHandler(OnApplicationExit);
            }
        }

        #endregion Static RecentSettings()

        #region Private Methods

        /// <summary>
        /// The handler unsubscribes before writing the settings, so exit persists them only once.
        /// </summary>
        private static void OnApplicationExit(object sender, ExitEventArgs e)
        {
            if (Application.Current != null)
            {
                Application.Current.Exit -= new ExitEventHandler(OnApplicationExit);
            }

            Write();
        }

        /// <summary>
        /// The file is per user and per entry assembly. For example, "App.exe" stores its settings
        /// in LocalApplicationData\App.Settings.xml.
        /// </summary>
        private static string GetSettingsPath()
        {
            string assemblyName = Assembly.GetEntryAssembly().GetName().Name;
            string fileName = assemblyName + ".Settings.xml";
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName);
        }


        /// <summary>
        /// The whole map is serialized as a list of name/value pairs, and the file is overwritten
        /// in full. Any failure is published quietly and never thrown to the caller.
        /// </summary>
        private static void Write()
        {
            try
            {
                lock (syncRoot)
                {
                    if (_readFailed)
                    {
                        return;
                    }

                    string fileName = GetSettingsPath();

                    // The pairs are copied out under the lock so that serialization sees a stable
                    // snapshot of the map.
                    List<SettingItem> settingItems = new List<SettingItem>();
                    foreach (string key in map.Keys)
                    {
                        settingItems.Add(new SettingItem(key, map[key]));
                    }

                    string xml = XmlObjectSerializer.Serialize<List<SettingItem>>(settingItems);
                    File.WriteAllText(fileName, xml);
                }
            }
            catch (Exception ex)
            {
                Error.PublishQuietly(ex);
            }
        }

        /// <summary>
        /// The map is cleared first, so a missing or unreadable file leaves an empty store rather
        /// than stale values.
        /// </summary>
        private static void Read()
        {
            try
            {
                lock (syncRoot)
                {
                    map.Clear();

                    string fileName = GetSettingsPath();
                    if (File.Exists(fileName))
                    {
                        string setttings = File.ReadAllText(fileName);
                        List<SettingItem> settingItems = XmlObjectSerializer.Deserialize<List<SettingItem>>(setttings);
                        if (settingItems != null)
                        {
                            foreach (SettingItem item in settingItems)
                            {
                                // When the file holds duplicate names, the first occurrence wins
                                // and later ones are ignored.
                                if (!(map.ContainsKey(item.Name)))
                                {
                                    map.Add(item.Name, item.Value);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _readFailed = ex is IOException;
                Error.PublishQuietly(ex);
            }
        }



        /// <summary>
        /// The file loads lazily on first get or set, and at most once per process.
        /// </summary>
        private static void Initialize()
        {
            if (!(_initialized))
            {
                _initialized = true;
                Read();
            }
        }

        /// <summary>
        /// A null value is stored as an empty string, and every other value goes through ToString.
        /// The stored text is what the typed getters parse later.
        /// </summary>
        private static void InternalSet(string name, object value)
        {
            Initialize();

            lock (syncRoot)
            {
                if (!(map.ContainsKey(name)))
                {
                    map.Add(name, value != null ? value.ToString() : string.Empty);
                    return;
                }

                map[name] = value != null ? value.ToString() : string.Empty;
            }
        }

        /// <summary>
        /// The key is prefixed with the entry assembly name, so separate executables sharing a
        /// library never collide.
        /// </summary>
        private static string FormKey(string context, string name)
        {
            AssemblyName assemblyName = Assembly.GetEntryAssembly().GetName();
            return assemblyName.Name + "." + context + "." + name;
        }

        private static string FormKey(string name)
        {
            return FormKey(GENERAL_CONTEXT, name);
        }

        #endregion Private Methods
        #region Public Static Methods

        /// <summary>
        /// Adds new or update the specified application setting.
        /// </summary>
        /// <param name="context">The setting context.</param>
        /// <param name="name">The setting name.</param>
        /// <param name="value">The setting value.</param>
        public static void SetString(string context, string name, string value)
        {
            InternalSet(FormKey(context, name), value);
        }

        /// <summary>
        /// Adds new or update the specified application setting.
        /// </summary>
        /// <param name="name">The setting name.</param>
        /// <param name="value">The setting value.</param>
        public static void SetString(string name, string value)
        {
            SetString(GENERAL_CONTEXT, name, value);
        }

        /// <summary>
        /// Adds new or update the specified application setting.
        /// </summary>
        /// <param name="context">The setting context.</param>
        /// <param name="name">The setting name.</param>
        /// <param name="value">The setting value.</param>
        public static void SetDouble(string context, string name, double value)
        {
            InternalSet(FormKey(context, name), value);
        }

        /// <summary>
        /// Adds new or update the specified application setting.
        /// </summary>
        /// <param name="name">The setting name.</param>
        /// <param name="value">The setting value.</param>
        public static void SetDouble(string name, double value)
        {
            SetDouble(GENERAL_CONTEXT, name, value);
        }

        /// <summary>
        /// Adds new or update the specified application setting.
        /// </summary>
        /// <param name="context">The setting context.</param>
        /// <param name="name">The setting name.</param>
        /// <param name="value">The setting value.</param>
        public static void SetDateTime(string context, string name, DateTime value)
        {
            InternalSet(FormKey(context, name), value);
        }

        /// <summary>
        /// Adds new or update the specified application setting.
        /// </summary>
        /// <param name="name">The setting name.</param>
        /// <param name="value">The setting value.</param>
        public static void SetDateTime(string name, DateTime value)
        {
            SetDateTime(GENERAL_CONTEXT, name, value);
        }

        /// <summary>
        /// Adds new or update the specified application setting.
        /// </summary>
        /// <param name="context">The setting context.</param>
        /// <param name="name">The setting name.</param>
        /// <param name="value">The setting value.</param>
        public static void SetBoolean(string context, string name, bool value)
        {
            InternalSet(FormKey(context, name), value);
        }

        /// <summary>
        /// Adds new or update the specified application setting.
        /// </summary>
        /// <param name="name">The setting name.</param>
        /// <param name="value">The setting value.</param>
        public static void SetBoolean(string name, bool value)
        {
            SetBoolean(GENERAL_CONTEXT, name, value);
        }

        /// <summary>
        /// Adds new or update the specified application setting.
        /// </summary>
        /// <param name="context">The setting context.</param>
        /// <param name="name">The setting name.</param>
        /// <param name="value">The setting value.</param>
        public static void SetInt32(string context, string name, int value)
        {
            InternalSet(FormKey(context, name), value);
        }

        /// <summary>
        /// Adds new or update the specified application setting.
        /// </summary>
        /// <param name="name">The setting name.</param>
        /// <param name="value">The setting value.</param>
        public static void SetInt32(string name, int value)
        {
            SetInt32(GENERAL_CONTEXT, name, value);
        }

        /// <summary>
        /// Adds new or update the specified application setting.
        /// </summary>
        /// <param name="context">The setting context.</param>
        /// <param name="name">The setting name.</param>
        /// <param name="value">The setting value.</param>
        public static void SetInt64(string context, string name, long value)
        {
            InternalSet(FormKey(context, name), value);
        }

        /// <summary>
        /// Adds new or update the specified application setting.
        /// </summary>
        /// <param name="name">The setting name.</param>
        /// <param name="value">The setting value.</param>
        public static void SetInt64(string name, long value)
        {
            SetInt64(GENERAL_CONTEXT, name, value);
        }

        /// <summary>
        /// Gets a string value from the saved setting.
        /// </summary>
        /// <param name="context">The context of the setting to retrieve.</param>
        /// <param name="name">The name of the setting to retrieve.</param>
        /// <returns>A string value from the saved setting or an empty string if doesn't exist the specified key.</returns>
        public static string GetString(string context, string name)
        {
            Initialize();
            string result = string.Empty;

            lock (syncRoot)
            {
                string key = FormKey(context, name);
                // A missing key yields an empty string, never null.
                result = map.ContainsKey(key) ? map[key] : string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Gets a string value from the saved setting.
        /// </summary>
        /// <param name="name">The name of the setting to retrieve.</param>
        /// <returns>A string value from the saved setting or an empty string if doesn't exist the specified key.</returns>
        public static string GetString(string name)
        {
            return GetString(GENERAL_CONTEXT, name);
        }

        /// <summary>
        /// The stored path is returned only if it currently exists as a directory or a file.
        /// Otherwise defaultPath is returned, including when nothing is stored.
        /// </summary>
        public static string GetPath(string context, string name, string defaultPath)
        {
            Initialize();
            string path = GetString(context, name);
            if (!Directory.Exists(path) && !File.Exists(path))
            {
                return defaultPath;
            }
            return path;
        }

        public static string GetPath(string name, string defaultPath)
        {
            return GetPath(GENERAL_CONTEXT, name, defaultPath);
        }

        /// <summary>
        /// Gets a number value from the saved setting.
        /// </summary>
        /// <param name="context">The context of the setting to retrieve.</param>
        /// <param name="name">The name of the setting to retrieve.</param>
        /// <returns>A number value from the saved setting or 0 if doesn't exist the specified key or isn't a number.</returns>
        public static double GetDouble(string context, string name)
        {
            Initialize();
            string valueText = GetString(context, name);
            double result = default(double);

            // The value was written with ToString and is parsed here with TryParse, both under the
            // current culture. A culture change between runs can make the parse fail and return 0.
            if (double.TryParse(valueText, out result))
            {
                return result;
            }

            return 0;
        }

        /// <summary>
        /// Gets a number value from the saved setting.
        /// </summary>
        /// <param name="name">The name of the setting to retrieve.</param>
        /// <returns>A number value from the saved setting or 0 if doesn't exist the specified key or isn't a number.</returns>
        public static double GetDouble(string name)
        {
            return GetDouble(GENERAL_CONTEXT, name);
        }

        /// <summary>
        /// Gets a date value from the saved setting.
        /// </summary>
        /// <param name="context">The context of the setting to retrieve.</param>
        /// <param name="name">The name of the setting to retrieve.</param>
        /// <returns>A date value from the saved setting or the default date if doesn't exist the specified key or isn't a date.</returns>
        public static DateTime GetDateTime(string context, string name)
        {
            Initialize();
            string valueText = GetString(context, name);
            DateTime result = default(DateTime);

            // An unparseable or missing value gives DateTime.MinValue, which is default(DateTime).
            if (DateTime.TryParse(valueText, out result))
            {
                return result;
            }

            return default(DateTime);
        }

        /// <summary>
        /// Gets a date value from the saved setting.
        /// </summary>
        /// <param name="name">The name of the setting to retrieve.</param>
        /// <returns>A date value from the saved setting or the default date if doesn't exist the specified key or isn't a date.</returns>
        public static DateTime GetDateTime(string name)
        {
            return GetDateTime(GENERAL_CONTEXT, name);
        }

        /// <summary>
        /// Gets a boolean value from the saved setting.
        /// </summary>
        /// <param name="context">The context of the setting to retrieve.</param>
        /// <param name="name">The name of the setting to retrieve.</param>
        /// <returns>A boolean value from the saved setting or false if doesn't exist the specified key or isn't a boolean.</returns>
        public static bool GetBoolean(string context, string name)
        {
            Initialize();
            string valueText = GetString(context, name);
            bool result = default(bool);

            // bool.TryParse accepts "True" and "False" case-insensitively, which matches what
            // bool.ToString writes.
            if (bool.TryParse(valueText, out result))
            {
                return result;
            }

            return false;
        }

        /// <summary>
        /// Gets a boolean value from the saved setting.
        /// </summary>
        /// <param name="name">The name of the setting to retrieve.</param>
        /// <returns>A boolean value from the saved setting or false if doesn't exist the specified key or isn't a boolean.</returns>
        public static bool GetBoolean(string name)
        {
            return GetBoolean(GENERAL_CONTEXT, name);
        }

        /// <summary>
        /// Gets a number value from the saved setting.
        /// </summary>
        /// <param name="context">The context of the setting to retrieve.</param>
        /// <param name="name">The name of the setting to retrieve.</param>
        /// <returns>A number value from the saved setting or 0 if doesn't exist the specified key or isn't a number.</returns>
        public static int GetInt32(string context, string name)
        {
            Initialize();
            string valueText = GetString(context, name);
            int result = default(int);

            // A value stored by SetInt64 that lies outside the int range fails this parse and
            // returns 0.
            if (int.TryParse(valueText, out result))
            {
                return result;
            }

            return 0;
        }

        /// <summary>
        /// Gets a number value from the saved setting.
        /// </summary>
        /// <param name="name">The name of the setting to retrieve.</param>
        /// <returns>A number value from the saved setting or 0 if doesn't exist the specified key or isn't a number.</returns>
        public static int GetInt32(string name)
        {
            return GetInt32(GENERAL_CONTEXT, name);
        }

        /// <summary>
        /// Gets a number value from the saved setting.
        /// </summary>
        /// <param name="context">The context of the setting to retrieve.</param>
        /// <param name="name">The name of the setting to retrieve.</param>
        /// <returns>A number value from the saved setting or 0 if doesn't exist the specified key or isn't a number.</returns>
        public static long GetInt64(string context, string name)
        {
            Initialize();
            string valueText = GetString(context, name);
            long result = default(long);

            if (long.TryParse(valueText, out result))
            {
                return result;
            }

            return 0;
        }

        /// <summary>
        /// Gets a number value from the saved setting.
        /// </summary>
        /// <param name="name">The name of the setting to retrieve.</param>
        /// <returns>A number value from the saved setting or 0 if doesn't exist the specified key or isn't a number.</returns>
        public static long GetInt64(string name)
        {
            return GetInt64(GENERAL_CONTEXT, name);
        }

        #endregion Public Static Methods
        #region Public Class SettingItem

        /// <summary>
        /// Represent a serializable setting item that contains two string values: Name and Value
        /// </summary>
        [Serializable]
        public class SettingItem
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="SettingItem" /> class.
            /// </summary>
            public SettingItem()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="SettingItem" /> class.
            /// </summary>
            /// <param name="name">The setting item name value.</param>
            /// <param name="value">The setting item value value.</param>
            public SettingItem(string name, string value)
            {
                Name = name;
                Value = value;
            }

            /// <summary>
            /// Gets the name of the setting item.
            /// </summary>
            /// <value>The name.</value>
            [System.Xml.Serialization.XmlAttribute()]
            public string Name { get; set; }

            /// <summary>
            /// Gets the value of the setting item.
            /// </summary>
            /// <value>The value.</value>
            [System.Xml.Serialization.XmlAttribute()]
            public string Value { get; set; }
        }

        #endregion Public Class SettingItem
    }
}
