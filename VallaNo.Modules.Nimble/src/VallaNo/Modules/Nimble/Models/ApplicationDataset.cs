/*
 * Holds one application's capacity entry for data-reduction sizing. The chosen compression
 * profile, savings level and thin-provisioning flag together yield ReductionRatio, and
 * CapacityRequired divides the entered capacity by that ratio. Changing App, SavingsLevel or
 * IncludeThinP runs OnAppChanged, which recomputes ReductionRatio. The Capacity and ReductionRatio
 * setters then raise a change for CapacityRequired, so bound views refresh.
 */
using VallaNo.Infrastructure;
using Nimble.Data.Model;
using Prism.Mvvm;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace VallaNo.Modules.Nimble.Models
{
    [Serializable]
    public class ApplicationDataset : BindableBase, ICloneable
    {
        /// <summary>
        /// Multiplier applied to the selected ratio when IncludeThinP is set; a ratio of 2.0
        /// becomes 3.0.
        /// </summary>
        const double ThinRatio = 1.50;

        private ApplicationCompression app;

        public ApplicationCompression App
        {
            get { return app; }
            set { SetProperty(ref app, value, OnAppChanged); }
        }

        public string Name => app?.Name;

        /// <summary>
        /// Recomputes only when an application is set, so with App null ReductionRatio keeps its
        /// last value, which is 1 by default.
        /// </summary>
        private void OnAppChanged()
        {
            if (app != null)
            {
                ReductionRatio = IncludeThinP ? SelectedReductionRatio * ThinRatio : SelectedReductionRatio;
            }
                
        }

        private bool isEdit;

        [Newtonsoft.Json.JsonIgnore]
        [XmlIgnore]
        public bool IsEdit
        {
            get { return this.isEdit; }
            set { SetProperty(ref isEdit, value); }
        }

        private string description;

        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }

        private double capacity = 1;

        public double Capacity
        {
            get { return capacity; }
            set {SetProperty(ref capacity, value); RaisePropertyChanged("CapacityRequired"); }
        }


        /// <summary>
        /// Falls back to the raw capacity when no application is set or the ratio is zero or below,
        /// so it never divides by zero; e.g. capacity 10 with ratio 2.5 gives 4.
        /// </summary>
        public double CapacityRequired => (app == null || this.ReductionRatio <= 0) ? capacity : (capacity / this.ReductionRatio);

        /// <summary>
        /// Id 0 makes SelectedReductionRatio use App.GuaranteedRatio.
        /// </summary>
        private GenericDropDownItem savingsLevel = new GenericDropDownItem() { Id = 0, Text = "Recommended" };

        public GenericDropDownItem SavingsLevel
        {
            get { return this.savingsLevel; }
            set { SetProperty(ref savingsLevel, value, OnAppChanged); }
        }

        public double SelectedReductionRatio
        {
            get 
            {
                if (this.App == null)
                    return 1;

                // Ids 1 to 5 pick the application's percentile ratios; any other Id, including 0,
                // uses the guaranteed ratio.
                switch (SavingsLevel.Id)
                {
                    case 1: return this.App.Pctl_10;
                    case 2: return this.App.Pctl_20;
                    case 3: return this.App.Pctl_50;
                    case 4: return this.App.Pctl_80;
                    case 5: return this.App.Pctl_90;
                    default:
                        return App.GuaranteedRatio;
                }
            }
        }

        private double reductionRatio = 1;

        public double ReductionRatio
        {
            get { return reductionRatio; }
            set { SetProperty(ref reductionRatio, value); RaisePropertyChanged("CapacityRequired"); }
        }

        private bool includeThinP = false;
        /// <summary>
        /// Include 50% savings for thin provisioning
        /// </summary>
        public bool IncludeThinP
        {
            get { return this.includeThinP; }
            set { SetProperty(ref includeThinP, value, OnAppChanged); }
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares the same App and SavingsLevel
        /// instances.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
