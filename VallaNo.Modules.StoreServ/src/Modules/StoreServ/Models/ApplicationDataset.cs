using System;
using Prism.Mvvm;

namespace VallaNo.Modules.StoreServ.Models
{
    /// <summary>
    /// One application's capacity and its expected data reduction ratio; the data reduction
    /// dialog works out the project's overall ratio from these.
    /// </summary>
    [Serializable]
    public class ApplicationDataset : BindableBase, ICloneable
    {
        string _name;
        double _capacity = 1;
        double _reductionRatio = 1;

        public string Name { get => _name; set => SetProperty(ref _name, value); }

        public double Capacity
        {
            get => _capacity;
            set { SetProperty(ref _capacity, value); RaisePropertyChanged(nameof(CapacityRequired)); }
        }

        public double ReductionRatio
        {
            get => _reductionRatio;
            set { SetProperty(ref _reductionRatio, value); RaisePropertyChanged(nameof(CapacityRequired)); }
        }

        /// <summary>
        /// Capacity after reduction; a ratio of 1 or less leaves it unchanged.
        /// </summary>
        public double CapacityRequired => ReductionRatio > 1 ? Capacity / ReductionRatio : Capacity;

        public object Clone() => MemberwiseClone();
    }
}
