/*
 * Models one configurable array as an ordered list of shelves plus its network, services and bill
 * of materials. Its capacity, cache and SKU figures are derived from the shelves and from the
 * first shelf's chassis. Changes to the shelves, the controller, the performance mode or the
 * reduction ratio all pass through OnConfigurationChanged. That method re-raises every derived
 * property, then publishes on the static aggregator when one is set. Only JsonProperty members are
 * saved, so an array read from a file or cloned needs EndInit to relink its parts and announce
 * itself.
 */
using Newtonsoft.Json;
using Nimble.Data.Model;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using VallaNo.Modules.Nimble.Events;

namespace VallaNo.Modules.Nimble.Models
{
    /// <summary>
    /// One array configuration: the controller shelf first, then expansion shelves, with its
    /// network, services and bill of materials. Every change is published as a
    /// <see cref="ConfigurationChangedEvent"/>.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class StorageArray : BindableBase, ICloneable
    {
        /// <summary>The module's event aggregator, set when the module starts.</summary>
        public static IEventAggregator EventAggregator { get; set; }

        private string name;
        private string description;
        private Enclosure selectedEnclosure;
        private PerfMode performanceMode;
        /// <summary>
        /// Starts at 1, so an array built without a ratio shows an effective capacity of 90% of
        /// usable.
        /// </summary>
        private double reductionRatio = 1;
        private BOM billOfMaterials;
        private bool isEditing;

        /// <summary>
        /// The collection handler is attached before any shelf is added, so shelves added by the
        /// other constructors are parented at once and publish a DrivePack change.
        /// </summary>
        public StorageArray()
        {
            Network = new NetworkConfiguration(this);
            Services = new Service(this);
            Enclosures = new ObservableCollection<Enclosure>();
            Enclosures.CollectionChanged += OnEnclosuresChanged;
        }

        public StorageArray(Enclosure controllerShelf) : this()
        {
            Enclosures.Add(controllerShelf);
            // Set through the field, not the property, so no SelectedEnclosure notification is
            // raised while the array is being built.
            selectedEnclosure = controllerShelf;
        }

        public StorageArray(Enclosure controllerShelf, double reductionRatio) : this(controllerShelf)
        {
            // Also set through the field, so the ratio raises no event of its own; the Add above
            // has already published with the default ratio of 1.
            this.reductionRatio = reductionRatio;
        }

        [JsonProperty]
        public string Name { get => name; set => SetProperty(ref name, value); }

        /// <summary>Falls back to the controller's description.</summary>
        [JsonProperty]
        public string Description { get => description ?? Controller?.Description; set => SetProperty(ref description, value); }

        /// <summary>
        /// Order matters: index 0 is the controller shelf, the source of Controller, Model,
        /// NimbleSKU and the hybrid and Gen5 flags.
        /// </summary>
        [JsonProperty]
        public ObservableCollection<Enclosure> Enclosures { get; private set; }

        [JsonProperty]
        public NetworkConfiguration Network { get; private set; }

        [JsonProperty]
        public Service Services { get; private set; }

        /// <summary>
        /// The callback runs only when SetProperty stores a different value, so assigning the
        /// current mode publishes nothing.
        /// </summary>
        [JsonProperty]
        public PerfMode PerformanceMode { get => performanceMode; set => SetProperty(ref performanceMode, value, OnConfigurationChanged); }

        [JsonProperty]
        public double ReductionRatio { get => reductionRatio; set => SetProperty(ref reductionRatio, value, OnConfigurationChanged); }

        /// <summary>
        /// Replacing the bill of materials raises only its own notification, not a configuration
        /// event.
        /// </summary>
        [JsonProperty]
        public BOM BillOfMaterials { get => billOfMaterials; set => SetProperty(ref billOfMaterials, value); }

        public StorageArrayAlert Alert { get; } = new StorageArrayAlert();

        public Enclosure SelectedEnclosure { get => selectedEnclosure; set => SetProperty(ref selectedEnclosure, value); }

        public bool IsEditing { get => isEditing; set => SetProperty(ref isEditing, value); }

        public bool IsEditable { get; set; } = true;

        /// <summary>
        /// Null when there are no shelves; the figures built on Controller then read as null or
        /// false.
        /// </summary>
        public Enclosure ControllerShelf => Enclosures.FirstOrDefault();

        public Chassis Controller => ControllerShelf?.Specifications;

        public string Model => Controller?.Name;

        public bool IsHybrid => Controller?.IsHybrid == true;

        public bool IsGen5 => Controller?.IsGen5 == true;

        /// <summary>"Gen5" or "Legacy", the product family of cords and cables.</summary>
        public string GenType => IsGen5 ? "Gen5" : "Legacy";

        public bool CanDedup => Controller?.MaxDedupCapacityTB > 0;

        public double RawTB => Enclosures.Sum(x => x.RawTB);

        public double UsableTB => Enclosures.Sum(x => x.UsableTB);

        public double UsableTiB => Enclosures.Sum(x => x.UsableTiB);

        public double TotalCacheGB => Enclosures.Sum(x => x.CacheGB);

        /// <summary>
        /// GB to TB by 1000, e.g. 1600 GB of cache is 1.6 TB.
        /// </summary>
        public double CacheTB => TotalCacheGB / 1000;

        /// <summary>Cache as a percentage of usable capacity.</summary>
        public double FlashToDiskRatio => UsableTB > 0 ? CacheTB / UsableTB * 100 : 0;

        /// <summary>Dedupable capacity in GB: usable capacity up to the controller's dedup limit.</summary>
        public double CDC => CanDedup ? Math.Min(UsableTB, Controller.MaxDedupCapacityTB) * 1000 : 0;

        /// <summary>Effective capacity at 90% fill with the data reduction ratio.</summary>
        public double MaxRecommendedEffectiveUsableTB => UsableTB * 0.9 * ReductionRatio;

        /// <summary>
        /// The same 90% fill and ratio in binary units, e.g. 20 TiB usable at ratio 2 gives 36 TiB.
        /// </summary>
        public double MaxRecommendedEffectiveUsableTiB => UsableTiB * 0.9 * ReductionRatio;

        /// <summary>Product, network, drive pack and cache keys, as <see cref="DynamicSKU"/> reads them.</summary>
        public string NimbleSKU
        {
            get
            {
                // A missing part leaves an empty segment, so two dashes can follow each other. The
                // cache segment is appended only when the controller shelf has a cache pack, which
                // gives the four parts DynamicSKU separates.
                var sku = $"{Controller?.SKU}-{Network?.NetworkKey}-{ControllerShelf?.DrivePack?.Name}";
                return ControllerShelf?.CachePack == null ? sku : $"{sku}-{ControllerShelf.CachePack.Name}";
            }
        }

        public void ChangeController(Chassis controller)
        {
            // Needs at least one shelf. The change is announced as an Array change.
            ControllerShelf.Specifications = controller;
            OnConfigurationChanged(NimbleComponent.Array);
        }

        /// <summary>Links the parts to this array once it is built or read, and publishes it.</summary>
        public void EndInit()
        {
            // Re-sets the parent of the network, the services and every shelf, so parts read from
            // a file or made by Clone point at this array.
            Network.Parent = this;
            Services.Parent = this;
            foreach (var enclosure in Enclosures)
            {
                enclosure.Parent = this;
            }
            // A selection already made, such as the one the controller-shelf constructors set, is
            // kept. Otherwise the first shelf is selected, or null when there are none.
            if (selectedEnclosure == null)
            {
                SelectedEnclosure = ControllerShelf;
            }
            OnConfigurationChanged();
        }

        public void OnConfigurationChanged() => OnConfigurationChanged(NimbleComponent.Array);

        /// <summary>
        /// Raises every derived figure in one pass, then publishes with the given component, so
        /// subscribers can tell a drive-pack change from an array change. Nothing is published
        /// while EventAggregator is null.
        /// </summary>
        public void OnConfigurationChanged(NimbleComponent component)
        {
            // The derived figures by name: the page observes ReductionRatio and Services for user edits only.
            foreach (var derived in new[] { nameof(ControllerShelf), nameof(Controller), nameof(Model), nameof(Description), nameof(NimbleSKU), nameof(Network), nameof(IsHybrid), nameof(IsGen5), nameof(GenType), nameof(CanDedup), nameof(RawTB), nameof(UsableTB), nameof(UsableTiB), nameof(TotalCacheGB), nameof(CacheTB), nameof(FlashToDiskRatio), nameof(CDC), nameof(MaxRecommendedEffectiveUsableTB), nameof(MaxRecommendedEffectiveUsableTiB) })
                RaisePropertyChanged(derived);
            EventAggregator?.GetEvent<ConfigurationChangedEvent>().Publish(new ConfigurationChangedEventArg(component, this));
        }

        public void OnServicesConfigurationChanged()
        {
            // Raises Services by name before the general refresh, because that refresh leaves
            // Services out of its list.
            RaisePropertyChanged(nameof(Services));
            OnConfigurationChanged();
        }

        /// <summary>A deep copy made through the project file form.</summary>
        public object Clone()
        {
            // Only JsonProperty members survive the round trip, so Alert, IsEditing, IsEditable
            // and SelectedEnclosure start fresh in the copy, and EndInit selects the copy's first
            // shelf.
            var copy = JsonConvert.DeserializeObject<StorageArray>(JsonConvert.SerializeObject(this));
            copy.EndInit();
            return copy;
        }

        private void OnEnclosuresChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NewItems is null for removals and resets, so those only republish; added shelves are
            // parented first. Every collection change, removals included, is reported as a
            // DrivePack change.
            foreach (var enclosure in e.NewItems?.OfType<Enclosure>() ?? Enumerable.Empty<Enclosure>())
            {
                enclosure.Parent = this;
            }
            OnConfigurationChanged(NimbleComponent.DrivePack);
        }
    }
}
