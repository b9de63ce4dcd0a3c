using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace VallaNo.Services.Properties
{
    [CompilerGenerated]
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.4.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public Settings()
        {
        }

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("Office2016")]
        public string Theme
        {
            get
            {
                return (string)this["Theme"];
            }
            set
            {
                this["Theme"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string UserId
        {
            get
            {
                return (string)this["UserId"];
            }
            set
            {
                this["UserId"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("Base10")]
        public string NumBase
        {
            get
            {
                return (string)this["NumBase"];
            }
            set
            {
                this["NumBase"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("Metric")]
        public string UnitSystem
        {
            get
            {
                return (string)this["UnitSystem"];
            }
            set
            {
                this["UnitSystem"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool SkipCapacityWizard
        {
            get
            {
                return (bool)this["SkipCapacityWizard"];
            }
            set
            {
                this["SkipCapacityWizard"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string NimblePriceFile
        {
            get
            {
                return (string)this["NimblePriceFile"];
            }
            set
            {
                this["NimblePriceFile"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public int sessions
        {
            get
            {
                return (int)this["sessions"];
            }
            set
            {
                this["sessions"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string PriceFileCurrency
        {
            get
            {
                return (string)this["PriceFileCurrency"];
            }
            set
            {
                this["PriceFileCurrency"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool ShowPrices
        {
            get
            {
                return (bool)this["ShowPrices"];
            }
            set
            {
                this["ShowPrices"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("A4")]
        public string PageSize
        {
            get
            {
                return (string)this["PageSize"];
            }
            set
            {
                this["PageSize"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool Upgraded
        {
            get
            {
                return (bool)this["Upgraded"];
            }
            set
            {
                this["Upgraded"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("AC240")]
        [DebuggerNonUserCode]
        public string PowerStandard
        {
            get
            {
                return (string)this["PowerStandard"];
            }
            set
            {
                this["PowerStandard"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool ShowPricing
        {
            get
            {
                return (bool)this["ShowPricing"];
            }
            set
            {
                this["ShowPricing"] = value;
            }
        }

        [DebuggerNonUserCode]
        [DefaultSettingValue("EN")]
        [UserScopedSetting]
        public string Language
        {
            get
            {
                return (string)this["Language"];
            }
            set
            {
                this["Language"] = value;
            }
        }


        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool ShowMaxPower
        {
            get
            {
                return (bool)this["ShowMaxPower"];
            }
            set
            {
                this["ShowMaxPower"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool ProspectiveFeatures
        {
            get
            {
                return (bool)this["ProspectiveFeatures"];
            }
            set
            {
                this["ProspectiveFeatures"] = value;
            }
        }
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        [DebuggerNonUserCode]
        public bool IncludeLegacyNimble
        {
            get
            {
                return (bool)this["IncludeLegacyNimble"];
            }
            set
            {
                this["IncludeLegacyNimble"] = value;
            }
        }

        [DefaultSettingValue("False")]
        [UserScopedSetting]
        [DebuggerNonUserCode]
        public bool AdvancedMode
        {
            get
            {
                return (bool)this["AdvancedMode"];
            }
            set
            {
                this["AdvancedMode"] = value;
            }
        }


        /// <summary>
        /// The address whose ping tells that the corporate network is reachable.
        /// </summary>
        [DefaultSettingValue("127.0.0.1")]
        [UserScopedSetting]
        [DebuggerNonUserCode]
        public string IntranetProbeAddress
        {
            get => (string)this["IntranetProbeAddress"];
            set => this["IntranetProbeAddress"] = value;
        }

        /// <summary>
        /// The issuer of the certificate that marks a corporate user.
        /// </summary>
        [DefaultSettingValue("Velvito Calmelix Enterprise Private Root CA")]
        [UserScopedSetting]
        [DebuggerNonUserCode]
        public string PrivateRootIssuer
        {
            get => (string)this["PrivateRootIssuer"];
            set => this["PrivateRootIssuer"] = value;
        }
    }
}
