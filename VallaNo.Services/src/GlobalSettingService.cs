/*
 * Reads and writes named user settings through an ISettings store; each service instance creates
 * its own NinjaSettings. Update replaces a setting only when it already holds a non-null value of
 * exactly the same runtime type, and then saves at once. The typed getters turn the raw value into
 * text and parse it back.
 */
using System;

namespace VallaNo.Services
{
    public class GlobalSettingService : IGlobalSettingService
    {
        protected ISettings _Settings;

        public GlobalSettingService()
        {
            _Settings = new NinjaSettings();
        }

        public void Update(string SettingName, object value)
        {
            if (string.IsNullOrEmpty(SettingName))
            {
                throw new ArgumentNullException("Setting name must be provided");
            }

            var currentValue = _Settings[SettingName];

            // NinjaSettings returns null for an unknown name, so a missing setting ends here.
            if (currentValue == null)
            {
                throw new ArgumentException("Setting " + SettingName + " not found.");
            }

            // Types must match exactly: writing the int 1 to a bool setting throws here instead of
            // converting.
            if (currentValue.GetType() != value.GetType())
            {
                throw new InvalidCastException("Unable to cast value to " + currentValue.GetType()?.ToString());
            }

            _Settings[SettingName] = value;
            _Settings.Save();
        }

        public object Get(string SettingName)
        {
            if (string.IsNullOrEmpty(SettingName))
            {
                throw new ArgumentNullException("Setting name must be provided");
            }

            return _Settings[SettingName];
        }

        public string GetString(string SettingName)
        {
            // Returns null when the setting is missing or holds null.
            return Get(SettingName)?.ToString();
        }

        public double? GetDouble(string SettingName)
        {
            // Both ToString and TryParse here follow the current culture, so a stored double goes
            // through text formatted for that culture.
            if (!double.TryParse(GetString(SettingName), out double result))
                return null;
            else
                return result;
        }

        /// <summary>
        /// Unlike the nullable getters, a missing or unparsable value gives false. A stored bool
        /// true becomes "True" and parses back to true.
        /// </summary>
        public bool GetBool(string SettingName)
        {
            if (!bool.TryParse(GetString(SettingName), out bool result))
                return false;

            return result;
        }

        public decimal? GetDecimal(string SettingName)
        {
            if (!decimal.TryParse(GetString(SettingName), out decimal result))
                return null;

            return result;
        }

        public int? GetInt(string SettingName)
        {
            if (!int.TryParse(GetString(SettingName), out int result))
                return null;

            return result;
        }
    }
}
