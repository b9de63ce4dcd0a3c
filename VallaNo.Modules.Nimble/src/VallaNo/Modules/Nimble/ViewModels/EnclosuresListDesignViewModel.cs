/*
 * Supplies a fixed set of sample enclosures, each holding drive rows, for design-time previews of
 * an enclosure list. The view model builds the collection once in its constructor and exposes it
 * through a bindable property. Each enclosure sums its drives' decimal figures on every read and
 * converts them to binary units through the shared Capacity factors, and each drive converts its
 * own stored values the same way.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using VallaNo.Infrastructure.Constants;

namespace VallaNo.Modules.Nimble.ViewModels
{
    /// <summary>
    /// Sample data for design-time previews of the enclosure list.
    /// </summary>
    public class EnclosuresListDesignViewModel : BindableBase
    {
        private System.Collections.ObjectModel.ObservableCollection<DummyEnclosure> enclosures;

        public EnclosuresListDesignViewModel()
        {
            // The last enclosure's usable figure is computed inline: 124.1972 / 2 = 62.0986. No
            // drive sets CacheGB, so every cache total here reads as 0.
            Enclosures = new System.Collections.ObjectModel.ObservableCollection<DummyEnclosure>()
            {
                new DummyEnclosure(){Name = "AF80", Drives = new List<DummyDrive>()
                {
                    new DummyDrive(){Name = "24 x 480GB SSD", RawTB = 11, UsableTB = 7.699999999999999},
                    new DummyDrive(){Name = "24 x 960GB SSD", RawTB = 34, UsableTB = 7.699999999999999}
                }},
                
                new DummyEnclosure(){Name = "AFS3", Drives = new List<DummyDrive>()
                {
                    new DummyDrive(){Name = "24 x 7680GB SSD", RawTB = 184, UsableTB = 124.1972},
                    new DummyDrive(){Name = "24 x 7680GB SSD", RawTB = 184, UsableTB = 124.1972}
                }},                
                
                new DummyEnclosure(){Name = "AFS3", Drives = new List<DummyDrive>()
                {
                    new DummyDrive(){Name = "24 x 3840GB SSD", RawTB = 92, UsableTB = 124.1972/2}
                }}
            };
        }

        public System.Collections.ObjectModel.ObservableCollection<DummyEnclosure> Enclosures
        {
            get => enclosures;
            // SetProperty raises a change notification only when the new collection differs from
            // the current one, so bindings refresh when the whole list is replaced.
            set => SetProperty(ref enclosures, value);
        }
    }

    /// <summary>
    /// Totals are summed from the drives each time they are read; Drives must not be null.
    /// </summary>
    public class DummyEnclosure
    {
        public string Name { get; set; }

        /// <summary>
        /// An empty Drives list sums to 0 rather than failing.
        /// </summary>
        public double RawTB => Drives.Sum(x => x.RawTB);
        /// <summary>
        /// TB to TiB: 10^12 / 2^40 ≈ 0.909495, so 11 TB ≈ 10.0 TiB.
        /// </summary>
        public double RawTiB => Capacity.TBtoTiB * RawTB;

        public double UsableTB => Drives.Sum(x => x.UsableTB);
        public double UsableTiB => Capacity.TBtoTiB * UsableTB;

        public double CacheGB => Drives.Sum(x => x.CacheGB);
        /// <summary>
        /// GB to GiB: 10^9 / 2^30 ≈ 0.931323, so 100 GB ≈ 93.1 GiB.
        /// </summary>
        public double CacheGiB => Capacity.GBtoGiB * CacheGB;

        public List<DummyDrive> Drives { get; set; }
    }

    /// <summary>
    /// Holds the stored decimal values for one drive row; its binary-unit properties are recomputed
    /// from them on every read, so changing RawTB, UsableTB or CacheGB updates them.
    /// </summary>
    public class DummyDrive
    {
        public string Name { get; set; }
        public double RawTB { get; set; }
        public double RawTiB => Capacity.TBtoTiB * RawTB;
        public double UsableTB { get; set; }
        public double UsableTiB => Capacity.TBtoTiB * UsableTB;
        public double CacheGB { get; set; }
        public double CacheGiB => Capacity.GBtoGiB * CacheGB;
    }
}
