/*
 * Adapts the generated Settings class to ISettings: string-keyed reads and writes go to
 * Settings.Default, and Save persists them. Constructing an instance carries user settings over
 * from a previous version once, guarded by the persisted Upgraded flag.
 */
using VallaNo.Services.Properties;
using System;

namespace VallaNo.Services
{
    public class NinjaSettings : ISettings
    {
        public NinjaSettings()
        {
            SettingsUpgrade();
        }

        public object this[string propertyName]
        {
            get
            {
                object value = null;
                try
                {
                    // An unknown name makes the settings base class throw, and the read returns
                    // null. The setter has no such guard.
                    value = Settings.Default[propertyName];
                }
                catch (Exception)
                {
                    // Nothing to do. Return null;
                }
                return value;
            }
            set
            {
                Settings.Default[propertyName] = value;
            }
        }

        public void Save()
        {
            Settings.Default.Save();
        }

        private void SettingsUpgrade()
        {
            // Upgrade settings from previous versions on the first run.
            if (!Settings.Default.Upgraded)
            {
                Settings.Default.Upgrade();
                // The flag is saved straight away, so the upgrade is not repeated on the next run.
                Settings.Default.Upgraded = true;
                Settings.Default.Save();
            }
        }
    }
}
