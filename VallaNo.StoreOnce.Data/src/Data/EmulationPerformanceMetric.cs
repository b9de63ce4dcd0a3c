/*
 * Bindable record of the transfer rate for one target emulation, with a name label. Equality looks
 * only at the emulation and the rate, and ToString reports the rate in MB/s.
 */
using VallaNo.Data;
using System;

namespace VallaNo.StoreOnce.Data
{
  public class EmulationPerformanceMetric : Bindable
  {
    /// <summary>
    /// The parameterless constructor leaves the emulation at CatalystHighBand.
    /// </summary>
    private TargetEmulation 
      _Emulation = TargetEmulation.CatalystHighBand;
    private string 
      _Name;
    private double 
      _TransferRate;

    public EmulationPerformanceMetric() { }

    public EmulationPerformanceMetric(TargetEmulation emulation, string name, double value = 0)
    {
      Emulation = emulation;
      Name = name;
      TransferRate = value;
    }

    public TargetEmulation Emulation
    {
      get
      {
        return _Emulation;
      }
      set
      {
        this.SetProperty(ref this._Emulation, value, nameof(this.Emulation));
      }
    }

    public string Name
    {
      get
      {
        return _Name;
      }
      set
      {
        this.SetProperty(ref this._Name, value, nameof(this.Name));
      }
    }

    public double TransferRate
    {
      get
      {
        return _TransferRate;
      }
      set
      {
        this.SetProperty(ref this._TransferRate, value, nameof(this.TransferRate));
      }
    }

    /// <summary>
    /// Name is ignored, so two metrics with the same emulation and exactly equal rates are equal
    /// under different labels; any other object type defers to base.Equals.
    /// </summary>
    public override bool Equals(object obj)
    {
      bool retVal = false;
      if (obj is EmulationPerformanceMetric)
      {
        EmulationPerformanceMetric p = (EmulationPerformanceMetric)obj;
        retVal = p.Emulation == this.Emulation && p.TransferRate == this.TransferRate;
      }
      else
      {
        retVal = base.Equals(obj);
      }

      return retVal;
    }

    /// <summary>
    /// The hash comes from the base implementation, not from Emulation or TransferRate.
    /// </summary>
    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    public override string ToString()
    {
      return $"Emulation: {this.Emulation}, Throughput: {TransferRate} MB/s";
    }
  }
}
