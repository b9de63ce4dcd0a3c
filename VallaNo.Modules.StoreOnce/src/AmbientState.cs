/*
 * Holds display preferences (sizing numeric base, language, unit system, size decimals, power
 * standard and max-power display) in one lazily created shared instance. Most setters broadcast
 * "MetricUnitsChanged" or "LanguageChanged" only when the value actually changes. Values are
 * persisted through an injected settings service only after one is assigned to Settings.
 */
using VallaNo.ComponentModel;
using VallaNo.IO;
using VallaNo.Services;
using VallaNo.StoreOnce.Data;
using VallaNo.StoreOnce.IO;
using System;
using System.Windows;
using Telerik.Windows.Controls.ChartView;

namespace VallaNo.Modules.StoreOnce.ViewModels
{
    public class AmbientState
    {
        /// <summary>
        /// Created on the first read of Instance. The constructor is private by default, so that
        /// getter is the only way to obtain an object.
        /// </summary>
        private static AmbientState _Instance = null;

        /// <summary>
        /// Stays null until a caller assigns Settings. Until then, setters still update memory and
        /// broadcast, but nothing is persisted.
        /// </summary>
        IGlobalSettingService _Settings=null;

        /// <summary>
        /// Defaults until a setter runs: decimal sizing base, en-US language, metric units and zero
        /// size decimals.
        /// </summary>
        NumBase _SizingNumericBase = NumBase.Decimal;
        String _UILanguage = "en-US";
        UnitSystem _UnitSystem = UnitSystem.Metric;
        uint _SizeDecimals = 0;

        bool _ShowMaxPowerMetrics=false;

        AmbientState()
        {

        }

        public static AmbientState Instance
        {
            get
            {
                if (_Instance == null)
                    _Instance = new AmbientState();

                return _Instance;
            }
        }


        public IGlobalSettingService Settings
        {
            get
            {
                return _Settings;
            }
            set
            {
                _Settings = value;
            }
        }

        /// <summary>
        /// The global numeric base used for capacity units
        /// </summary>
        public NumBase SizingNumericBase
        {
            get { return _SizingNumericBase; }
            set
            {
                // The broadcast fires only on a real change, but UpdateSetting runs on every
                // assignment, so re-assigning the current value still writes it to the settings
                // service.
                if (value != _SizingNumericBase)
                {
                    _SizingNumericBase = value;
                    BroadcastService.Send("MetricUnitsChanged", this);
                }

                UpdateSetting("NumBase", value);
            }
        }

        /// <summary>
        /// Has no field here. The value lives in DataRepository.Instance.ActivePowerStandard, so
        /// reads reflect changes made there directly, and no broadcast is sent.
        /// </summary>
        public PowerStandards PowerStandard
        {
            get
            {
                return DataRepository.Instance.ActivePowerStandard;
            }
            set
            {
                if (value != DataRepository.Instance.ActivePowerStandard)
                {
                    DataRepository.Instance.ActivePowerStandard = value;
                }

                UpdateSetting("PowerStandard", value);
            }
        }

        /// <summary>
        /// Broadcasts "MetricUnitsChanged" on change but, unlike the other setters, does not pass
        /// its value to UpdateSetting.
        /// </summary>
        public uint SizeDecimals
        {
            get { return _SizeDecimals; }
            set
            {
                if (value != _SizeDecimals)
                {
                    _SizeDecimals = value;
                    BroadcastService.Send("MetricUnitsChanged", this);
                }
            }
        }

        /// <summary>
        /// The units of measurement for power and cooling measurements.
        /// </summary>
        public UnitSystem UnitSystem
        {
            get { return _UnitSystem; }
            set
            {
                if (value != _UnitSystem)
                {
                    _UnitSystem = value;
                    BroadcastService.Send("MetricUnitsChanged", this);
                }

                UpdateSetting("UnitSystem", value);
            }
        }

        /// <summary>
        /// The global user interface language.
        /// </summary>
        public String UILanguage
        {
            get { return _UILanguage; }
            set
            {
                if (value != _UILanguage)
                {
                    _UILanguage = value;
                    BroadcastService.Send("LanguageChanged", this);
                }

                UpdateSetting("Language", value);
            }
        }

        /// <summary>
        /// When True the UI should display maximum power consumption metrics instead of nominal.
        /// </summary>
        public bool ShowMaxPowerMetrics
        {
            // Persisted on every assignment but sends no broadcast, so listeners must read it when
            // they need it.
            get { return _ShowMaxPowerMetrics; }
            set
            {
                if (value != _ShowMaxPowerMetrics)
                {
                    _ShowMaxPowerMetrics = value;
                }

                UpdateSetting("ShowMaxPower", value);
            }
        }

        /// <summary>
        /// Shared by the setters and does nothing when Settings is null.
        /// </summary>
        private void UpdateSetting(String name, Object value)
        {
            if (Settings != null)
            {
                Settings.Update(name, value);
            }
        }
    }
}
