/*
 * Bindable chart point pairing a target emulation with a transfer rate and a display label.
 */
using VallaNo.Data;
using VallaNo.Text;

namespace VallaNo.StoreOnce.Data
{
  public class EmulationDataPoint : Bindable
  {
    private TargetEmulation 
      _TargetEmulation;
    private double 
      _TransferRate;
    private string
      _DisplayName;

    public EmulationDataPoint(TargetEmulation emulation, double transferRate)
    {
      this.TargetEmulation = emulation;
      this.TransferRate = transferRate;
      // The label is built once from the emulation's ToString text through TextUtility.Spacify, so
      // setting TargetEmulation later leaves DisplayName unchanged.
      DisplayName = TextUtility.Spacify(emulation.ToString());
    }

    public TargetEmulation TargetEmulation
    {
      get
      {
        return _TargetEmulation;
      }
      set
      {
        this.SetProperty(ref this._TargetEmulation, value, nameof(this.TargetEmulation));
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

    public string DisplayName
    {
      get
      {
        return _DisplayName;
      }
      set
      {
        this.SetProperty(ref this._DisplayName, value, nameof(this.DisplayName));
      }
    }
  }
}
