using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using Newtonsoft.Json;
using VallaNo.StoreServ.Events;

namespace VallaNo.StoreServ {

    /// <summary>
    /// A collection of DiskGroup tiers and spare algorithm.  Also encapsulates
    /// additional tier calcuations that require spanning multiple tiers.
    /// </summary>
    [Serializable()]
    public class StorageDiskGroups : ObservableCollection<StorageDiskGroup>, INotifyPropertyChanged
    {
        /// <summary>
        /// Minimum spare fraction for SSD tiers whose first-tier drive is 1787 GiB or smaller;
        /// Math.Max keeps whichever is larger, this or the drive-count share.
        /// </summary>
        private const double AdaptiveSparingV1 = 0.10;
        /// <summary>
        /// Minimum spare fraction for SSD tiers whose first-tier drive is larger than 1787 GiB.
        /// </summary>
        private const double AdaptiveSparingV2 = 0.07;
        /// <summary>
        /// One spare drive per this many drives in a media class, rounded up: 25 drives give 2
        /// spares, 48 give 2, 49 give 3.
        /// </summary>
        private const int SparingRate = 24;
        private StorageDiskGroup _selectedItem;
        private SparePolicy _sparingAlgorithm;

        public StorageDiskGroups() : base()
        {
            // Wired in every constructor path so tiers added after construction or deserialization
            // still get their parent set and trigger a capacity update.
            this.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnStorageDiskGroups_CollectionChanged);
        }

        public StorageDiskGroups(StorageArray parent) : this()
        {
            this.Parent = parent;
        }

        /// <summary>
        /// The parent class that this collection will be assigned to (logical child)
        /// </summary>
        [JsonIgnore]
        public StorageArray Parent { get; private set; }

        /// <summary>
        /// Specifies the sparing algorithm for this collection of tiers (minimum or maximum)
        /// </summary>
        public SparePolicy SparingAlgorithm
        {
            get { return _sparingAlgorithm; }
            set
            {
                // Changing the policy recalculates spare capacity at once, so readers of
                // SpareCapacityGiB never see values from the old policy.
                if (_sparingAlgorithm != value)
                {
                    _sparingAlgorithm = value;
                    RaisePropertyChanged("SparingAlgorithm");
                    CalcSpareCapacity();
                }
            }
        }

        [JsonIgnore]
        public StorageDiskGroup SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    RaisePropertyChanged("SelectedItem");
                }
            }
        }

        private void OnStorageDiskGroups_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Until a parent is assigned, adding or removing tiers neither sets their parent nor
            // updates capacity.
            if (Parent != null)
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    if (e.NewItems.Count > 0)
                    {

                        // Only the first new item gets its parent set; a multi-item add leaves the
                        // rest with whatever parent they already had.
                        var dg = e.NewItems[0] as StorageDiskGroup;
                        if (dg != null) { dg.Parent = Parent; }
                    }
                }

                if (Parent != null) { Parent.UpdateCapacity(); }
                if (Parent != null) { Parent.OnChanged(new System.ComponentModel.PropertyChangedEventArgs("DiskGroups")); }
            }
        }

        /// <summary>
        /// Adds a Disk Group object that has been pre-defined.
        /// </summary>
        /// <param name="name">Required.  The name of the disk group</param>
        /// <param name="drivecount">Required. Total Number of Drives within this disk group</param>
        /// <param name="specs">Specifications of the drive.  Model type and speed shall be set properly</param>
        /// <param name="raid">The RAID configuration to use</param>
        /// <param name="haCage">Specifies whether or not to span Drive Cages</param>
        /// <param name="preferredAvailability">Specifies the preferred Availability setting (AUTO, CAGE, or MAG)</param>
        /// <returns>A reference to the new disk group.</returns>
        public StorageDiskGroup Add(string name, int drivecount, Data.DriveSpecifications specs, string raid = null, bool haCage = false, Availability preferredAvailability = Availability.AUTO)
        {
            var tier = new StorageDiskGroup(Parent, name, drivecount, specs, raid, haCage, preferredAvailability);
            this.Add(tier);
            return tier;
        }

        public StorageDiskGroup Add(string name, int drivecount, string driveModel, string raid = null, bool haCage = false, Availability preferredHA = Availability.AUTO)
        {
            var tier = new StorageDiskGroup(Parent, name, drivecount, driveModel, raid, haCage, preferredHA);
            this.Add(tier);
            return tier;
        }

        /// <summary>
        /// Calculates the capacity the spare algorithm will reserve on this parent storage array.
        /// </summary>
        public void CalcSpareCapacity()
        {
            // Only do this is tiers have been assigned
            if (this.Any())
            {
                // Zero out the spare capacity on each tier
                foreach (StorageDiskGroup diskGroup in this)
                    diskGroup.SpareCapacityGiB = 0;

                // Calculate the spare capacity
                long totalSSDSpareGiB = 0, total10kSpareGiB = 0, totalNLSpareGiB = 0;
                // Largest tiers first, so the first tier in each class sets the drive size used to
                // size the spares. Tiers with no specifications or no drives are left out and keep
                // the zero set above.
                var orderedTiers = (from x in this where (x.Specifications != null && x.DriveCount > 0) orderby x.TotalCapacityRawTiB descending select x);
                // Adaptive flash cache SSD tiers are excluded, so their spare capacity stays zero.
                var tiersSSD = (from x in orderedTiers where (!x.IsAdaptiveFlashCache && x.Type == "SSD") select x);
                // 10K and 15K drives share one spare pool.
                var tiers10k = (from x in orderedTiers where (x.Type == "10K" || x.Type == "15K") select x);
                var tiersNL = (from x in orderedTiers where x.Type == "NL" select x);

                if (tiersSSD.Any())
                {
                    // Space consumed by the spare algorithm
                    long firstDriveGiB = tiersSSD.FirstOrDefault()?.Specifications?.CapacityGiB ?? 0;
                    // Example: 30 SSDs under the Maximum policy need max(ceil(30/24), 2) = 2
                    // spares; with 3840 GiB drives that is 7680 GiB.
                    totalSSDSpareGiB = GetRequiredNumberOfSpareDrives(tiersSSD) * firstDriveGiB;

                    // Percentage of ssd including system reserve
                    double totalSSDRawGiB = tiersSSD.Sum(x => x.TotalCapacityRawTiB * 1024);
                    // Integer spare GiB over double raw GiB gives a fraction; an empty raw total
                    // gives 0 rather than dividing by zero.
                    double percentSSDSpareGiB = totalSSDRawGiB > 0 ? totalSSDSpareGiB / totalSSDRawGiB : 0;

                    // Calculate the amount of system capacity per tier of the ssd media
                    double adaptiveSpareFactor = (Math.Max(firstDriveGiB > 1787 ? AdaptiveSparingV2 : AdaptiveSparingV1, percentSSDSpareGiB));
                    foreach (StorageDiskGroup tier in tiersSSD)
                    {
                        tier.SpareCapacityGiB = Math.Round(tier.TotalCapacityRawTiB * 1024 * adaptiveSpareFactor);
                    }
                }

                if (tiers10k.Any())
                {
                    // Unlike the SSD branch, this dereferences Specifications directly; the
                    // orderedTiers filter guarantees it is not null.
                    total10kSpareGiB = (GetRequiredNumberOfSpareDrives(tiers10k) * tiers10k.First().Specifications.CapacityGiB);

                    double total10kRawGiB = tiers10k.Sum(x => x.TotalCapacityRawTiB * 1024);
                    double percent10kSpareGiB = total10kRawGiB > 0 ? total10kSpareGiB / total10kRawGiB : 0;

                    foreach (StorageDiskGroup tier in tiers10k)
                    {
                        // Each tier gets the pooled spare space in proportion to its raw capacity.
                        tier.SpareCapacityGiB = Math.Round(tier.TotalCapacityRawTiB * 1024 * percent10kSpareGiB);
                    }
                }

                if (tiersNL.Any())
                {
                    // Spare space already reserved by the 10K/15K pool is subtracted and the
                    // result is floored at zero. Example: NL needs 2 x 8192 = 16384 GiB, 10K
                    // already has 2400 GiB, so NL reserves 13984 GiB.
                    totalNLSpareGiB = Math.Max(((GetRequiredNumberOfSpareDrives(tiersNL) * tiersNL.First().Specifications.CapacityGiB) - total10kSpareGiB), 0);

                    double totalNLRawGiB = tiersNL.Sum(x => x.TotalCapacityRawTiB * 1024);
                    double percentNLSpareGiB = totalNLRawGiB > 0 ? totalNLSpareGiB / totalNLRawGiB : 0;

                    foreach (StorageDiskGroup tier in tiersNL)
                    {
                        tier.SpareCapacityGiB = Math.Round(tier.TotalCapacityRawTiB * 1024 * percentNLSpareGiB);
                    }
                }
            }
        }

        /// <summary>
        /// Revalidates and calculates the tier capacity, redundancy, and RAW
        /// Parent StorageArray notified of any changes.
        /// </summary>
        public void Invalidate()
        {
            foreach (StorageDiskGroup diskGroup in this)
                diskGroup.Invalidate(false);

            // Per-tier invalidation is done without notification (false); the single parent update
            // afterwards collects every change.
            Parent?.UpdateCapacity();
        }

        /// <summary>
        /// Updates performance data without having to recalculate the entire object.
        /// </summary>
        public void UpdatePerformance()
        {
            foreach (StorageDiskGroup diskGroup in this)
                diskGroup.UpdatePerformance();
        }

        /// <summary>
        /// Based on the tiers specified in the parameters and the current SparingAlgorithm setting
        /// The drives are allocated on a pro-rata basis.
        /// </summary>
        /// <param name="tiers">A storage tier object collection</param>
        /// <returns>Returns the required number of spare drives</returns>
        private int GetRequiredNumberOfSpareDrives(IEnumerable<StorageDiskGroup> tiers)
        {
            // Determine sparing type
            int drives = SparingAlgorithm == SparePolicy.Minimum ? 1 : 2;
            int spares = drives;
            int totalDrives = tiers.Sum(x => x.DriveCount);
            // Small SSD sets are capped regardless of policy: exactly 2 drives get no spare, and
            // 1, 3 or 4 drives get one.
            if (totalDrives <= 4 && tiers.FirstOrDefault().Specifications.Type == "SSD")
            {
                // Little bit of sparing logic when rebuilds are a SPOF
                spares = (totalDrives == 2) ? 0 : 1;
            }
            else
            {
                // The fixed floor applies only outside the small-SSD case. Example: 60 drives give
                // ceil(2.5) = 3 spares.
                spares = (int)Math.Max(Math.Ceiling(totalDrives / (double)SparingRate), drives);
            }

            return spares;
        }

        public void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }
}
