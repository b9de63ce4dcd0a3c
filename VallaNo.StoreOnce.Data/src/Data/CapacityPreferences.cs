/*
 * Holds a scenario's capacity preferences: a year count, a rate, a digital media retention flag
 * and a capacity affinity. Every setter passes its field, the new value and its name to
 * SetProperty. Scenario.ApplyTo copies this reference, so cloned scenarios share one instance.
 */
using System;
using VallaNo.Infrastructure;
using VallaNo.Windows.Data;

namespace VallaNo.StoreOnce.Data {
  [Serializable]
  public class CapacityPreferences : Descriptive {
    private uint _Years;
    private double _Rate;
    private bool _DigitalMediaRetention;
    private ConfigurationCapacityAffinity _Affinity;

    /// <summary>
    /// Leaves every field at its default: zero years and rate, retention off, and the affinity
    /// enum's zero value.
    /// </summary>
    public CapacityPreferences() { }

    public CapacityPreferences(uint years, double rate, bool digitalMedaRetention, ConfigurationCapacityAffinity affinity) {
      Years = years;
      Rate = rate;
      Affinity = affinity;
      DigitalMediaRetention = digitalMedaRetention;
    }

    public uint Years {
      get { return _Years; }
      set { SetProperty(ref _Years, value, nameof(Years)); }
    }

    public double Rate {
      get { return _Rate; }
      set { SetProperty(ref _Rate, value, nameof(Rate)); }
    }

    public ConfigurationCapacityAffinity Affinity {
      get { return _Affinity; }
      set { SetProperty(ref _Affinity, value, nameof(Affinity)); }
    }

    public bool DigitalMediaRetention {
      get { return _DigitalMediaRetention; }
      set { SetProperty(ref _DigitalMediaRetention, value, nameof(DigitalMediaRetention)); }
    }
  }
}
