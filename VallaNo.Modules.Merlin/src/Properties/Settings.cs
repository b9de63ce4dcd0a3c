/*
 * Per-user preferences of the module, each stored under its property name with the default shown
 * in its attribute. They are read and written through the ApplicationSettingsBase indexer. Changes
 * persist only when Save is called.
 */
using System.Configuration;

namespace VallaNo.Modules.Merlin.Properties
{
    /// <summary>
    /// The module's user preferences (per-user application settings).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// There is one shared instance, wrapped by Synchronized so it can be used from several
        /// threads.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The indexer returns object, so each getter casts to the property's declared type.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int PreferredAvailability { get => (int)this[nameof(PreferredAvailability)]; set => this[nameof(PreferredAvailability)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UseDriveEncryption { get => (bool)this[nameof(UseDriveEncryption)]; set => this[nameof(UseDriveEncryption)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UseCapacityWizard { get => (bool)this[nameof(UseCapacityWizard)]; set => this[nameof(UseCapacityWizard)] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int ArraySeriesSelection { get => (int)this[nameof(ArraySeriesSelection)]; set => this[nameof(ArraySeriesSelection)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowHAMagOverrideWarning { get => (bool)this[nameof(ShowHAMagOverrideWarning)]; set => this[nameof(ShowHAMagOverrideWarning)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ShowPricing { get => (bool)this[nameof(ShowPricing)]; set => this[nameof(ShowPricing)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PriceFilePath { get => (string)this[nameof(PriceFilePath)]; set => this[nameof(PriceFilePath)] = value; }

        [UserScopedSetting, DefaultSettingValue("8192")]
        public int DefaultBlockSizeRandom { get => (int)this[nameof(DefaultBlockSizeRandom)]; set => this[nameof(DefaultBlockSizeRandom)] = value; }

        [UserScopedSetting, DefaultSettingValue("262144")]
        public int DefaultBlockSizeSequential { get => (int)this[nameof(DefaultBlockSizeSequential)]; set => this[nameof(DefaultBlockSizeSequential)] = value; }
    }
}
