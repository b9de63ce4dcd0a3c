using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using VallaNo.Data;
using VallaNo.IO;

namespace VallaNo.Configuration
{
    /// <summary>
    /// Describes common settings relevant to the current session of the application.
    /// </summary>
    public class AmbientSettings : Bindable
    {
        #region Constants
        /// <summary>
        /// Describes the built-in default language within VallaNo.
        /// </summary>
        public const String DEFAULT_LANGUAGE = "en-US";

        /// <summary>
        /// Describes the built-in default theme within VallaNo.
        /// </summary>
        public const String DEFAULT_THEME = "Default";

        /// <summary>
        /// Describes the built-in default palette within VallaNo.
        /// </summary>
        public const String DEFAULT_PALETTE = "Default";
        #endregion

        #region Construction
        /// <summary>
        /// Constructs a new instance of the VallaNo.Configuration.AmbientSettings class.
        /// </summary>
        public AmbientSettings()
            : base()
        {

        }
        #endregion

        #region Fields
        /// <summary>
        /// Stays null until something assigns it; nothing in this class stamps the time when a save
        /// happens.
        /// </summary>
        private DateTime? _LastUpdate;
        /// <summary>
        /// The string fields start at the built-in defaults, so a settings file that omits a value
        /// still yields a usable one.
        /// </summary>
        private String _Language = DEFAULT_LANGUAGE;
        private String _Theme = DEFAULT_THEME;
        private String _ColorPalette = DEFAULT_PALETTE;
        /// <summary>
        /// Created eagerly so SetProperty and GetProperty can enumerate it without a null check on
        /// a fresh instance.
        /// </summary>
        private List<PropertyItem> _Properties = new List<PropertyItem>();
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the display language of the application.
        /// </summary>
        public String Language
        {
            get { return this._Language; }
            // Each setter passes OnSettingsChanged to SetProperty, so changing any of these
            // properties writes the whole object to disk.
            set { this.SetProperty(ref this._Language, value, this.OnSettingsChanged); }
        }

        /// <summary>
        /// Gets or sets the visual theme of the application.
        /// </summary>
        public String Theme
        {
            get { return this._Theme; }
            set { this.SetProperty(ref this._Theme, value, this.OnSettingsChanged); }
        }

        /// <summary>
        /// Gets or sets the color palette of the application.
        /// </summary>
        public String ColorPalette
        {
            get { return this._ColorPalette; }
            set { this.SetProperty(ref this._ColorPalette, value, this.OnSettingsChanged); }
        }

        /// <summary>
        /// Gets or sets the last time the ambient settings were updated, or NULL if 
        /// they have never been updated.
        /// </summary>
        public DateTime? LastUpdate
        {
            get { return this._LastUpdate; }
            set { this.SetProperty<DateTime?>(ref this._LastUpdate, value, this.OnSettingsChanged); }
        }

        /// <summary>
        /// Gets or sets a collection of named user-defined properties.
        /// </summary>
        public List<PropertyItem> Properties
        {
            get { return this._Properties; }
            // Replacing the list triggers a save, but adding to it or editing its items does not,
            // so SetProperty(name, value) saves explicitly.
            set { this.SetProperty<List<PropertyItem>>(ref this._Properties, value, this.OnSettingsChanged); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets a named user-defined property item.
        /// </summary>
        /// <param name="name">The name of the property to set.</param>
        /// <param name="value">The value of the property to set.</param>
        public void SetProperty(String name, Object value)
        {
            // Names are compared with ordinal ==, so "Theme" and "theme" are different entries. If
            // duplicates exist, the first one wins for both reads and writes.
            PropertyItem item = this.Properties.Where(e => e.Name == name).FirstOrDefault();

            // An unknown name appends a new item, and a known name overwrites it in place, so a
            // name is never added twice through this method.
            if (item == null)
            {
                this.Properties.Add(new PropertyItem(name, value));
            }
            else
            {
                // This mutates the existing item rather than replacing the list, so the save is
                // triggered explicitly below.
                item.Value = value;
            }

            this.OnSettingsChanged();
        }

        /// <summary>
        /// Retrieves a named user-defined property item.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        public PropertyItem GetProperty(String name)
        {
            // Returns null when the name is absent. Every typed getter below depends on that null
            // to choose its default.
            return this.Properties.Where(e => e.Name == name).FirstOrDefault();
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        public Boolean GetBoolean(String name)
        {
            // When the property is absent, the one-argument getters fall back to the type's zero
            // value: false, 0, an empty Guid, TimeSpan.Zero or DateTime.MinValue.
            return this.GetBoolean(name, false);
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        /// <param name="defaultValue">The default value to declare, if the
        /// property isn't found.</param>
        public Boolean GetBoolean(String name, Boolean defaultValue)
        {
            PropertyItem item = this.GetProperty(name);
            // The default covers two cases: the name is missing, or it is passed to the item's own
            // conversion to use when the stored value can't be read as this type.
            if (item != null)
                return item.GetBoolean(defaultValue);
            else
                return defaultValue;
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        public Byte GetByte(String name)
        {
            return this.GetByte(name, 0);
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        /// <param name="defaultValue">The default value to declare, if the
        /// property isn't found.</param>
        public Byte GetByte(String name, Byte defaultValue)
        {
            PropertyItem item = this.GetProperty(name);
            if (item != null)
                return item.GetByte(defaultValue);
            else
                return defaultValue;
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        public SByte GetSByte(String name)
        {
            return this.GetSByte(name, 0);
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        /// <param name="defaultValue">The default value to declare, if the
        /// property isn't found.</param>
        public SByte GetSByte(String name, SByte defaultValue)
        {
            PropertyItem item = this.GetProperty(name);
            if (item != null)
                return item.GetSByte(defaultValue);
            else
                return defaultValue;
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        public short GetInt16(String name)
        {
            return this.GetInt16(name, 0);
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        /// <param name="defaultValue">The default value to declare, if the
        /// property isn't found.</param>
        public short GetInt16(String name, short defaultValue)
        {
            PropertyItem item = this.GetProperty(name);
            if (item != null)
                return item.GetInt16(defaultValue);
            else
                return defaultValue;
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        public UInt16 GetUInt16(String name)
        {
            return this.GetUInt16(name, 0);
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        /// <param name="defaultValue">The default value to declare, if the
        /// property isn't found.</param>
        public UInt16 GetUInt16(String name, UInt16 defaultValue)
        {
            PropertyItem item = this.GetProperty(name);
            if (item != null)
                return item.GetUInt16(defaultValue);
            else
                return defaultValue;
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        public int GetInt32(String name)
        {
            return this.GetInt32(name, 0);
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        /// <param name="defaultValue">The default value to declare, if the
        /// property isn't found.</param>
        public int GetInt32(String name, int defaultValue)
        {
            PropertyItem item = this.GetProperty(name);
            if (item != null)
                return item.GetInt32(defaultValue);
            else
                return defaultValue;
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        public UInt32 GetUInt32(String name)
        {
            return this.GetUInt32(name, 0);
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        /// <param name="defaultValue">The default value to declare, if the
        /// property isn't found.</param>
        public UInt32 GetUInt32(String name, UInt32 defaultValue)
        {
            PropertyItem item = this.GetProperty(name);
            if (item != null)
                return item.GetUInt32(defaultValue);
            else
                return defaultValue;
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        public Int64 GetInt64(String name)
        {
            return this.GetInt64(name, 0);
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        /// <param name="defaultValue">The default value to declare, if the
        /// property isn't found.</param>
        public Int64 GetInt64(String name, Int64 defaultValue)
        {
            PropertyItem item = this.GetProperty(name);
            if (item != null)
                return item.GetInt64(defaultValue);
            else
                return defaultValue;
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        public UInt64 GetUInt64(String name)
        {
            return this.GetUInt64(name, 0);
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        /// <param name="defaultValue">The default value to declare, if the
        /// property isn't found.</param>
        public UInt64 GetUInt64(String name, UInt64 defaultValue)
        {
            PropertyItem item = this.GetProperty(name);
            if (item != null)
                return item.GetUInt64(defaultValue);
            else
                return defaultValue;
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        public DateTime GetDateTime(String name)
        {
            // new DateTime() is DateTime.MinValue (0001-01-01), not the current time.
            return this.GetDateTime(name, new DateTime());
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        /// <param name="defaultValue">The default value to declare, if the
        /// property isn't found.</param>
        public DateTime GetDateTime(String name, DateTime defaultValue)
        {
            PropertyItem item = this.GetProperty(name);
            if (item != null)
                return item.GetDateTime(defaultValue);
            else
                return defaultValue;
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        public TimeSpan GetTimeSpan(String name)
        {
            return this.GetTimeSpan(name, new TimeSpan());
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        /// <param name="defaultValue">The default value to declare, if the
        /// property isn't found.</param>
        public TimeSpan GetTimeSpan(String name, TimeSpan defaultValue)
        {
            PropertyItem item = this.GetProperty(name);
            if (item != null)
                return item.GetTimeSpan(defaultValue);
            else
                return defaultValue;
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        public Guid GetGuid(String name)
        {
            // new Guid() is Guid.Empty, which is all zeros.
            return this.GetGuid(name, new Guid());
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        /// <param name="defaultValue">The default value to declare, if the
        /// property isn't found.</param>
        public Guid GetGuid(String name, Guid defaultValue)
        {
            PropertyItem item = this.GetProperty(name);
            if (item != null)
                return item.GetGuid(defaultValue);
            else
                return defaultValue;
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        public Single GetSingle(String name)
        {
            return this.GetSingle(name, 0.0f);
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        /// <param name="defaultValue">The default value to declare, if the
        /// property isn't found.</param>
        public Single GetSingle(String name, Single defaultValue)
        {
            PropertyItem item = this.GetProperty(name);
            if (item != null)
                return item.GetSingle(defaultValue);
            else
                return defaultValue;
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        public Double GetDouble(String name)
        {
            return this.GetDouble(name, 0.0);
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        /// <param name="defaultValue">The default value to declare, if the
        /// property isn't found.</param>
        public Double GetDouble(String name, Double defaultValue)
        {
            PropertyItem item = this.GetProperty(name);
            if (item != null)
                return item.GetDouble(defaultValue);
            else
                return defaultValue;
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        public Decimal GetDecimal(String name)
        {
            // new Decimal() is 0m.
            return this.GetDecimal(name, new Decimal());
        }

        /// <summary>
        /// Retrieves a named user-defined property item's value.
        /// </summary>
        /// <param name="name">The name of the property to retrieve.</param>
        /// <param name="defaultValue">The default value to declare, if the
        /// property isn't found.</param>
        public Decimal GetDecimal(String name, Decimal defaultValue)
        {
            PropertyItem item = this.GetProperty(name);
            if (item != null)
                return item.GetDecimal(defaultValue);
            else
                return defaultValue;
        }
        #endregion

        #region Eventing
        /// <summary>
        /// This runs on every property change, so each setter call costs a full serialize and file
        /// write on the calling thread.
        /// </summary>
        private void OnSettingsChanged()
        {
            try
            {
                String assemblyName = System.Reflection.Assembly.GetEntryAssembly().FullName;
                // Read uses this same path. The two must stay identical or saved settings won't
                // load.
                String assemblyPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), assemblyName);

                String jsonString = String.Empty;
                // If serialization fails, nothing is written and the previous file is kept.
                if (JsonObjectSerializer.TrySerialize<AmbientSettings>(this, out jsonString))
                {
                    File.WriteAllText(assemblyPath, jsonString);
                }
            }
            catch (Exception ex)
            {
                // Failures are reported without being rethrown, so a property setter never throws
                // because of disk or serialization problems.
                Error.PublishQuietly(ex);
            }
        }
        #endregion

        #region Static
        /// <summary>
        /// Gets the currently-active collection of ambient settings.
        /// </summary>
        public static AmbientSettings Current
        {
            // Null until Initialize has been called.
            get { return _Current; }
        }

        /// <summary>
        /// Initializes the currently-active collection of ambient settings.
        /// </summary>
        public static void Initialize()
        {
            // Initialize replaces any earlier instance. Bindings to the old object do not follow
            // the new one.
            _Current = AmbientSettings.Read();
        }

        /// <summary>
        /// Reads a collection of ambient settings from durable storage.
        /// </summary>
        public static AmbientSettings Read()
        {
            // Defaults are returned when the file is missing, can't be read or won't deserialize,
            // so Read never returns null on these paths.
            AmbientSettings settings = new AmbientSettings();

            try
            {
                String assemblyName = System.Reflection.Assembly.GetEntryAssembly().FullName;
                String assemblyPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), assemblyName);

                if (File.Exists(assemblyPath))
                {
                    String jsonString = File.ReadAllText(assemblyPath);
                    AmbientSettings deserialized = null;
                    // When deserialization fails, the unreadable file stays on disk until the next
                    // save overwrites it.
                    if (JsonObjectSerializer.TryDeserialize<AmbientSettings>(jsonString, out deserialized))
                    {
                        // The deserializer may call the setters while filling the object, and each
                        // setter call can fire the save handler.
                        return deserialized;
                    }
                }
            }
            catch (Exception ex)
            {
                Error.PublishQuietly(ex);
            }

            return settings;
        }

        private static AmbientSettings _Current;
        #endregion
    }
}
