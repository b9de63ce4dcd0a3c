/*
 * Models one chassis in a storage array: its Chassis specifications, a DrivePack of capacity
 * drives and an optional CachePack of cache drives. Capacity, cache size, hybrid status and the
 * drive list are read through from the packs on every access. Setting either pack or the SAS cable
 * length notifies the owning StorageArray through Parent. The constructors and CachePackProxy
 * assign fields directly and notify nothing.
 */
using Newtonsoft.Json;
using VallaNo.Modules.Nimble.Events;
using Nimble.Data;
using Nimble.Data.Model;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using VallaNo.Infrastructure.Constants;

namespace VallaNo.Modules.Nimble.Models
{
    [Serializable]
    public class Enclosure : BindableBase, ICapacity
    {
        /// <summary>
        /// Excluded from JSON, so a deserialized enclosure receives a fresh value from the
        /// initializer.
        /// </summary>
        [JsonIgnore]
        public Guid uid { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Back reference excluded from JSON; configuration changes reach the array only once it is
        /// assigned.
        /// </summary>
        [JsonIgnore]
        public StorageArray Parent { get; set; }

        public string Name
        {
            get
            {
                return this.Specifications?.Name;
            }
        }
        /// <summary>
        /// returns the type as defined in the data, ex: AFA, AHA chassis
        /// </summary>
        public string Type
        {
            get
            {
                return this.Specifications?.ComponentType ?? "unknown";
            }
        }

        public string SKU
        {
            get { return _specifications?.SKU; }
        }

        private Chassis _specifications;
        public Chassis Specifications
        {
            get { return _specifications; }
            // The empty-name change makes bindings re-read Name, Type, SKU and DisplayName, which
            // all come from the specifications.
            set { SetProperty(ref _specifications, value); this.RaisePropertyChanged(string.Empty); }
        }

        public string DisplayName
        {
            get { return this.Specifications?.Name; }
            set { }
        }

        /// <summary>
        /// The setter discards any value; the getter always reads the drive pack and gives 0 when
        /// there is none.
        /// </summary>
        public double RawTB
        {
            get { return this._drivePack?.RawTB ?? 0; }
            set { }
        }

        public double RawTiB
        {
            get { return this._drivePack?.RawTiB ?? 0; }
            set { }
        }

        public double UsableTB
        {
            get { return this._drivePack?.UsableTB ?? 0; }
            set { }
        }

        public double UsableTiB
        {
            get { return this._drivePack?.UsableTiB ?? 0; }
            set { }
        }
        public bool IsHybrid
        {
            get
            {
                // Hybrid means at least one drive in the drive pack has component type HDD; cache
                // pack drives are not checked.
                if (this._drivePack?.Drives != null)
                    return this._drivePack.Drives.Any(x => x.ComponentType == "HDD");

                return false;
            }
            
        }

        private DrivePack _drivePack;
        
        /// <summary>
        /// Contains all components of storage drives
        /// </summary>
        public DrivePack DrivePack
        {
            get { return _drivePack; }
            set { SetProperty(ref _drivePack, value, OnDrivePackChanged); }
        }
        private DrivePack _cachePack;

        /// <summary>
        /// Contains all components of flash cache drives
        /// </summary>
        public DrivePack CachePack
        {
            get { return _cachePack; }
            set { SetProperty(ref _cachePack, value, OnCachePackChanged); }
        }
        /// <summary>
        /// Sets the cache pack without raising change notifications or informing Parent, unlike
        /// CachePack.
        /// </summary>
        [JsonIgnore]
        public DrivePack CachePackProxy
        {
            get { return _cachePack; }
            set { _cachePack = value; }
        }

        private int sasCableLength = 1;
        public int SASCableLength
        {
            get { return sasCableLength; }
            set { SetProperty(ref sasCableLength, value); Parent?.OnConfigurationChanged(); }
        }

        private double maxCapacityTB;

        public double MaxCapacityTB
        {
            get { return maxCapacityTB; }
            set { SetProperty(ref maxCapacityTB, value); }
        }

        public double CapacityPercent
        {
            get
            {
                // Reports 1 when no maximum is known or no drive pack is set; otherwise, e.g., 46
                // raw TB of a 92 TB maximum gives 0.5.
                if (maxCapacityTB <= 0 || this.DrivePack == null)
                    return 1;


                return this.RawTB / maxCapacityTB;
            }
        }

        /// <summary>
        /// capacity Gigabytes
        /// </summary>
        public double CacheGB
        {
            get
            {
                if (DrivePack != null)
                {
                    // Cache is counted only for hybrid drive packs, summing cache from both packs;
                    // all-flash packs report 0.
                    if (DrivePack.Drives.Any(x => x.ComponentType == "HDD"))
                        return (DrivePack?.CacheGB ?? 0) + (CachePack?.CacheGB ?? 0);
                }
                return 0;
            }

        }

        /// <summary>
        /// capacity Gibibytes
        /// </summary>
        public double CacheGiB { get { return this.CacheGB * Capacity.GBtoGiB; } }

        /// <summary>
        /// returns all drives from chassis, drive pack and cache
        /// </summary>
        public List<Drive> Drives
        {
            get
            {
                List<Drive> drives = new List<Drive>();

                if (this.DrivePack?.Drives != null)
                {
                    // Capacity drives come first, in ascending raw TB order, followed by cache
                    // drives in their stored order.
                    drives.AddRange(DrivePack.Drives.OrderBy(x => x.RawTB));
                }

                if (this.CachePack?.Drives != null)
                {
                    drives.AddRange(CachePack.Drives);
                }

                return drives.ToList();
            }
        }


        public Enclosure()
        {

        }

        /// <summary>
        /// Assigns fields directly, so no notifications fire and Parent is not told.
        /// </summary>
        public Enclosure(Chassis chassis, DrivePack drivePack) : this()
        {
            this._specifications = chassis;
            this._drivePack = drivePack;

        }
        public Enclosure(Chassis chassis, DrivePack drivePack, DrivePack cachePack) : this(chassis, drivePack)
        {
            this._cachePack = cachePack;
        }

        /// <summary>
        /// Tells the parent which component changed, then refreshes every bound property.
        /// </summary>
        private void OnDrivePackChanged()
        {
            this.Parent?.OnConfigurationChanged(NimbleComponent.DrivePack);
            this.RaisePropertyChanged(string.Empty);
        }

        private void OnCachePackChanged()
        {
            this.Parent?.OnConfigurationChanged(NimbleComponent.CachePack);
            this.RaisePropertyChanged(string.Empty);
        }

        public override string ToString()
        {
            return this.Type + " " + this.Name;
        }

        [JsonIgnore]
        public string Key
        {
            get
            {
                // Builds "Name#count". Hybrid enclosures use 2 when their drives report more than
                // 3 SSDs in total and 1 otherwise. Other enclosures use the drive count, so 24
                // drives give Name#24. With no drives the count stays 1.
                int num_other_drives = 1;
                if (Drives != null && Drives.Any())
                {
                    if (IsHybrid)
                    {
                        int num_ssd = Drives.Sum(x => x.num_ssd);
                        num_other_drives = ((num_ssd > 3)) ? 2 : 1;
                    }
                    else
                        num_other_drives = Drives.Count();
                }


                return string.Format("{0}#{1}", Name, num_other_drives);
            }
        }

    }
}
