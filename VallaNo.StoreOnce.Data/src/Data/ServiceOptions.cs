/*
 * ServiceLevel describes one selectable service level with a name, description, arbitrary tag and
 * image; ServiceOptions records the chosen level number, years and digital media retention flag.
 * Scenario.Services creates a ServiceOptions on first read, and Scenario.ApplyTo copies its
 * reference rather than cloning it.
 */
using System;
using VallaNo.Data;

namespace VallaNo.StoreOnce.Data {
  [Serializable]
  public class ServiceLevel : Descriptive {
    private String _Description;

    public ServiceLevel() { }

    public ServiceLevel(String name, String imageName, String description, Object tag) {
      Name = name;
      Description = description;
      Tag = tag;
      // The image URI is a pack URI into the StoreOnce module's service-level resource folder,
      // with imageName appended unchecked; a null imageName leaves only the folder path.
      ImageUri = new Uri("pack://application:,,,/VallaNo.Modules.StoreOnce;component/Resources/ServiceLevels/" + imageName);
    }

    public String Description {
      get { return this._Description; }
      set { SetProperty(ref _Description, value, nameof(Description)); }
    }
  }

  [Serializable]
  public class ServiceOptions : Bindable {
    private Int32 _Level;
    private UInt32 _Years;
    private Boolean _DigitalMediaRetention;

    /// <summary>
    /// Defaults are level zero, zero years and retention off.
    /// </summary>
    public ServiceOptions() { }

    public ServiceOptions(Int32 level, UInt32 years, Boolean includeDigitalMediaRetention) {
      Level = level;
      Years = years;
      DigitalMediaRetention = includeDigitalMediaRetention;
    }

    public Int32 Level {
      get { return this._Level; }
      set { SetProperty(ref _Level, value, nameof(Level)); }
    }
    public UInt32 Years {
      get { return this._Years; }
      set { SetProperty(ref _Years, value, nameof(Years)); }
    }
    public Boolean DigitalMediaRetention {
      get { return this._DigitalMediaRetention; }
      set { SetProperty(ref _DigitalMediaRetention, value, nameof(DigitalMediaRetention)); }
    }
  }
}
