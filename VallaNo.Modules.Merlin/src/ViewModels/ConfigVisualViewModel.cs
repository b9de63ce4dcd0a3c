/*
 * Turns a StorageArray into rack objects for a visual layout. Update fills in missing disk-group
 * colours and clears the error list. For family "600" arrays only, it then rebuilds ConfigItems
 * through BuildConfig600. That method places controller enclosures and then SFF and LFF drive
 * enclosures into numbered racks, opening a new rack when an enclosure no longer fits. It then
 * passes every enclosure with drive bays to DistributeDrives, which fills the bays disk group by
 * disk group. Build exceptions are logged; any exception in Update is recorded as text in Error
 * and rethrown.
 */
using VallaNo.Controls.ConfigView.Model;
using VallaNo.Infrastructure;
using VallaNo.StoreServ;
using VallaNo.StoreServ.Data;
using Prism.Logging;
using RackViewer;
using RackViewer.Enclosures;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace VallaNo.Modules.Merlin.ViewModels
{
    /// <summary>
    /// displays a visual representation of the storage configuration
    /// </summary>
    public class ConfigVisualViewModel : ViewModelBase
    {
        public ConfigVisualViewModel() { }

        /// <summary>
        /// Stores the logger that BuildConfig600 writes exceptions to; the parameterless
        /// constructor leaves it unset.
        /// </summary>
        public ConfigVisualViewModel(ILoggerFacade loggerFacade)
        {
            this._logger = loggerFacade;
        }

        /// <summary>
        /// Holds the racks produced by BuildConfig600; the element type is object, so readers
        /// filter with OfType&lt;Rack&gt;.
        /// </summary>
        private ObservableCollection<object> _ConfigItems;
        public ObservableCollection<object> ConfigItems
        {
            get { return this._ConfigItems; }
            set { SetProperty(ref this._ConfigItems, value); }
        }

        private ObservableCollection<LegendItem> _LegendItems;
        public ObservableCollection<LegendItem> LegendItems
        {
            get { return this._LegendItems; }
            set { SetProperty(ref this._LegendItems, value); }
        }

        private bool _ShowMeter = true;
        public bool ShowMeter
        {
            get { return this._ShowMeter; }
            set { SetProperty(ref this._ShowMeter, value); }
        }

        private bool _ShowRackFrame = false;
        public bool ShowRackFrame
        {
            get { return this._ShowRackFrame; }
            set { SetProperty(ref this._ShowRackFrame, value); }
        }

        private bool _ShowLegend = true;
        public bool ShowLegend
        {
            get { return this._ShowLegend; }
            set { SetProperty(ref this._ShowLegend, value); }
        }

        /// <summary>
        /// Created up front so Update can clear and append to it without a null check; assigning a
        /// new collection replaces it and raises a change notification through SetProperty.
        /// </summary>
        private ObservableCollection<string> _Error = new ObservableCollection<string>();
        public ObservableCollection<string> Error
        {
            get { return this._Error; }
            set { SetProperty(ref this._Error, value); }
        }

        /// <summary>
        /// A null array leaves ConfigItems as it was. An array with specifications always gets a
        /// fresh, empty ConfigItems, which stays empty unless Specifications.Family is exactly
        /// "600".
        /// </summary>
        public void Update(StorageArray StoreServ)
        {
            try
            {
                // Runs before the null check because SetDiskGroupsColor does its own; the colours
                // it assigns are written into the array's disk groups and are later read by
                // DistributeDrives as DriveColor.
                SetDiskGroupsColor(StoreServ);

                Error.Clear();

                if (StoreServ != null)
                {
                    if (StoreServ.Specifications == null)
                        throw new NotSupportedException("Invalid Array Specifications");

                    this.ConfigItems = new ObservableCollection<object>();

                    if (StoreServ.Specifications.Family == "600")
                        BuildConfig600(StoreServ);
                }
            }
            catch (Exception ex)
            {
                // The message is kept for display and the exception is still rethrown, so callers
                // must handle it as well.
                Error.Add(ex.Message);
                throw;
            }
        }

        private void SetDiskGroupsColor(StorageArray StoreServ)
        {
            if (StoreServ != null)
            {
                // Open colours are the palette entries, compared as strings, that no disk group
                // uses yet; with a ten-colour palette where two groups already hold palette
                // colours, eight are open.
                var OpenColors = ColorPalettes.Default.Select(f => f.ToString()).ToArray().Where(c => (from ds in StoreServ.DiskGroups where ds.Color != null && (ds.Color.Equals(c)) select ds).Count() == 0).ToArray();
                if (OpenColors.Length == 0)
                    OpenColors = ColorPalettes.Default.Select(f => f.ToString()).ToArray();

                int i = 0;
                int j = 0;
                foreach (var dg in StoreServ.DiskGroups)
                {
                    // Groups that already have a colour keep it; j counts only uncoloured groups,
                    // so the third uncoloured group gets OpenColors[2] even if coloured groups sit
                    // between them.
                    if (string.IsNullOrEmpty(dg.Color))
                    {
                        // Once the open colours run out, every further uncoloured group reuses the
                        // last open colour. If every palette colour is taken, the whole palette
                        // is used as the open colours.
                        i = Math.Min(j, OpenColors.Length - 1);
                        dg.Color = OpenColors[i];
                        j++;
                    }
                }
            }
        }

        /// <summary>
        /// Build the physical configuration, used for visual configuration and installation guide
        /// </summary>
        /// <param name="StoreServ"></param>
        private void BuildConfig600(StorageArray StoreServ)
        {
            try
            {
                // The family string doubles as the prefix of every enclosure model key passed to
                // NewEnclosure, such as "600_SFF".
                string enclosureModel = StoreServ.Specifications.Family;
                int rackId = 1;
                RackSize rackModel = RackSize.U42;
                Rack rack = new Rack { Id = rackId, RackName = "Rack " + rackId, Model = rackModel };
                ConfigItems.Add(rack);

                // Exactly two node pairs select the "4N" keys; any other count selects the "2N"
                // keys.
                string nodeConfig = ((StoreServ.NodePairs == 2) ? "4N" : "2N");

                /* If the chassis holds more nodes than are installed,
                   add a placeholder enclosure for the missing nodes. */
                ChassisSpecifications ChassisSpecifications = QuickSpecs.GetChassis(StoreServ.ChassisType);
                // A null chassis lookup skips the placeholder; when added, it is the first entry
                // in the rack's enclosure list.
                if (ChassisSpecifications != null && ChassisSpecifications.Nodes > StoreServ.Nodes)
                {
                    rack.Enclosures.Add(new EnclosureGeneric
                    {
                        Model = $"{enclosureModel}_4N1",
                        Description = "Nodes not installed",
                        Title = "Cage 1",
                    });
                }



                // Counts down so the highest pair is added first: with NodePairs 2 the models are
                // "600_4N1" for pair 2, then "600_4N0" for pair 1, and with NodePairs 1 the only
                // model is "600_2N0". Id 0 puts controllers before drive enclosures, numbered from
                // 1, in any ordering by Id, and GroupId ties each controller to its pair.
                for (int i = StoreServ.NodePairs; i > 0; --i)
                {
                    var controllerEnclosure = NewEnclosure($"{enclosureModel}_{nodeConfig}{i - 1}");
                    controllerEnclosure.Title = $"{StoreServ.Model} Controllers";
                    controllerEnclosure.Description = $"Node Pair {i}";
                    controllerEnclosure.SKU = StoreServ.Specifications.PartNumber;
                    controllerEnclosure.GroupId = i;
                    controllerEnclosure.Id = 0;
                    rack.Enclosures.Add(controllerEnclosure);
                }

                /* Remove controllers from the drive count to account systems that allow drives in node slots */
                int sffCount = StoreServ.Specifications.DriveBays > 0
                    ? StoreServ.EnclosuresSFF - StoreServ.NodePairs
                    : StoreServ.EnclosuresSFF;

                // With DriveBays above zero, EnclosuresSFF 3 and NodePairs 2 give sffCount 1; a
                // count of zero or less adds no SFF enclosures.
                if (sffCount > 0)
                {
                    // Only the first supported SFF enclosure for this model and integration
                    // supplies the part number; if none is listed, no SFF enclosures are added at
                    // all.
                    var sffEnclosure = (from x in QuickSpecs.StoreServ.GetSupportedEnclosures(StoreServ.Model, StoreServ.Integration.ToString())
                                        where x.DriveFormFactor == "SFF"
                                        select x).FirstOrDefault();

                    if (sffEnclosure != null)
                    {
                        for (int i = 0; i < sffCount; i++)
                        {
                            // Enclosures are dealt round-robin to node pairs, so with two pairs i
                            // = 0, 1, 2, 3 gives groups 1, 2, 1, 2. NodePairs must be non-zero
                            // here, or the modulo throws DivideByZeroException.
                            int groupNumber = (i % StoreServ.NodePairs) + 1;
                            var enclosure = NewEnclosure(enclosureModel + "_SFF");
                            enclosure.Title = $"SFF Enclosure {i + 1}";
                            enclosure.Description = $"Connected to node pair {groupNumber}";
                            enclosure.SKU = sffEnclosure.PartNumber;
                            enclosure.GroupId = groupNumber;
                            enclosure.Id = i + 1;

                            // Only the current rack is checked; once a new rack opens, all later
                            // enclosures, LFF ones included, go into it or further racks, never
                            // back into earlier ones.
                            if (enclosure.SizeU > rack.FreeU)
                            {
                                rack = new Rack { RackName = "Rack " + ++rackId, Model = rackModel };
                                ConfigItems.Add(rack);
                            }

                            // Even-numbered pairs are inserted before everything already in the
                            // rack and odd ones appended, so pair 2's shelves end up ahead of the
                            // controllers and pair 1's after them, with the newest even shelf
                            // first.
                            if (MathFx.IsEven(groupNumber))
                                rack.Enclosures.Insert(0, enclosure);
                            else
                                rack.Enclosures.Add(enclosure);
                        }
                    }
                }


                // LFF enclosures follow the SFF rules and continue in whichever rack the SFF loop
                // ended in. Their Ids restart at 1, which DistributeDrives tolerates because it
                // filters by form factor before ordering by Id.
                int lffCount = StoreServ.EnclosuresLFF;
                if (lffCount > 0)
                {
                    var lffEnclosure = (from x in QuickSpecs.StoreServ.GetSupportedEnclosures(StoreServ.Model, StoreServ.Integration.ToString())
                                        where x.DriveFormFactor == "LFF"
                                        select x).FirstOrDefault();

                    if (lffEnclosure != null)
                    {
                        for (int i = 0; i < lffCount; i++)
                        {
                            int groupNumber = (i % StoreServ.NodePairs) + 1;
                            var enclosure = NewEnclosure(enclosureModel + "_LFF");
                            enclosure.Title = $"LFF Enclosure {i + 1}";
                            enclosure.Description = $"Connected to node pair {groupNumber}";
                            enclosure.SKU = lffEnclosure.PartNumber;
                            enclosure.GroupId = groupNumber;
                            enclosure.Id = i + 1;

                            if (enclosure.SizeU > rack.FreeU)
                            {
                                rack = new Rack { RackName = $"Rack {++rackId}", Model = rackModel };
                                ConfigItems.Add(rack);
                            }

                            if (MathFx.IsEven(groupNumber))
                                rack.Enclosures.Insert(0, enclosure);
                            else
                                rack.Enclosures.Add(enclosure);
                        }
                    }
                }

                // The query is lazy and spans every rack; DistributeDrives enumerates it afresh on
                // each pass, so bays filled in one pass are seen in the next.
                var items = ConfigItems.OfType<Rack>().SelectMany(x => x.Enclosures).Where(x => x.DriveBays != null);
                if(items.Any())
                {
                    DistributeDrives(items, StoreServ);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged here and rethrown, so Update also records its message in
                // Error.
                _logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Maps a model key to a new enclosure. The four controller keys give an SFF enclosure
        /// flagged as a controller, and the drive keys give plain SFF or LFF enclosures.
        /// "Filler_1U" gives a 1U control; any other key, such as "600_2N2" from three node pairs,
        /// gives a 2U control named "Model Unknown".
        /// </summary>
        private IEnclosure NewEnclosure(string model)
        {
            switch (model)
            {
                case "600":
                    return new Enclosure600_SFF { Model = model, IsControllerEnclosure = true };
                case "600_2N0":
                    return new Enclosure600_SFF { Model = model, IsControllerEnclosure = true };
                case "600_4N0":
                    return new Enclosure600_SFF { Model = model, IsControllerEnclosure = true };
                case "600_4N1":
                    return new Enclosure600_SFF { Model = model, IsControllerEnclosure = true };
                case "600_SFF":
                    return new Enclosure600_SFF { Model = model };
                case "600_LFF":
                    return new Enclosure600_LFF { Model = model };
                case "Filler_1U":
                    return new EnclosureControl { Model = model, SizeU = 1 };
                default:
                    return new EnclosureControl { Model = "Model Unknown", SizeU = 2 };
            }
        }

        /// <summary>
        /// Adds 1U fillers while a rack's FreeU is above zero, relying on each plate to lower it.
        /// Left appends, Right inserts at the front, and the default alternates, so a rack with 3
        /// free units gets appended, prepended, appended.
        /// </summary>
        private void InstallBlankingPlates(ObservableCollection<Rack> configLayout, RackAlignment alignment = RackAlignment.MidPanelLFF)
        {
            foreach (var rack in configLayout)
            {
                for (int i=0 ; rack.FreeU > 0; i++)
                {
                    var plate = NewEnclosure("Filler_1U");
                    switch (alignment)
                    {
                        case RackAlignment.Left:
                            rack.Enclosures.Add(plate);
                            break;
                        case RackAlignment.Right:
                            rack.Enclosures.Insert(0, plate);
                            break;
                        default:
                            if (i % 2 == 0)
                                rack.Enclosures.Add(plate);
                            else
                                rack.Enclosures.Insert(0, plate);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Splits each disk group's drives into one share per node pair, with share n going to
        /// GroupId n + 1. Each share is split into one part per enclosure of that pair and form
        /// factor, ordered by Id. No matching enclosure, a part count unequal to the enclosure
        /// count, or fewer drives placed than the share all throw.
        /// </summary>
        private void DistributeDrivesExt(IEnumerable<IEnclosure> enclosures, StorageArray storageArray)
        {
            if (storageArray == null)
                throw new ArgumentNullException(nameof(storageArray));

            bool isEncrypted = storageArray.IsEncrypted;
            var diskgroups = storageArray.DiskGroups.Where(i => (i.Specifications != null && i.DriveCount > 0)).Select(i => new
            {
                Label = i.Model,
                i.Specifications.CapacityGiB,
                Format = i.Specifications.FormFactor,
                TotalDisks = i.DriveCount,
                DriveColor = i.Color,
                SKU = isEncrypted ? i.Specifications.PartNumberFIPS : i.Specifications.PartNumber,
                Description = isEncrypted ? i.Specifications.DescriptionFIPS : i.Specifications.Description,
            });

            foreach (var diskgroup in diskgroups)
            {
                int lotSize = (diskgroup.Format == "LFF" &&
                              storageArray.Specifications?.Family == "8000") ? 6 : 2;

                var drivesByNode = MathFx.Distribute(diskgroup.TotalDisks, storageArray.NodePairs).ToList();

                int n = 0;
                foreach (var drives in drivesByNode)
                {
                    int count = 0;
                    var en = enclosures?.Where(x => x.GroupId == n + 1 && x.DriveFormFactor == diskgroup.Format).OrderBy(x => x.Id).ToList();
                    var perEncDrives = MathFx.Distribute(drives, en.Count()).ToList();
                    int j = 0;

                    if ( (en.Any() == false) || ((perEncDrives.Count() != en.Count()) ) )
                        throw new Exception("error: distribution doesn't match enclosures");
                    
                    foreach (var enc in en){
                        count += enc.DriveBays.AddDrives(diskgroup.Label, diskgroup.SKU, diskgroup.Description, diskgroup.DriveColor, perEncDrives[j], lotSize);
                        j++;
                    }


                    // AddDrives returns how many drives it actually placed, so the sum over the
                    // pair's enclosures is compared with the share here.
                    if (count != drives)
                        throw new ApplicationException($"incomplete distribution. {count} {diskgroup.Label}");

                    n++;
                }
            }
        }

        /// <summary>
        /// Automatically distribute the drives for all diskgroups installed in the array
        /// </summary>
        /// <param name="enclosures"></param>
        /// <param name="storageArray"></param>
        private void DistributeDrives(IEnumerable<IEnclosure> enclosures, StorageArray storageArray)
        {
            if (storageArray == null)
                throw new ArgumentNullException(nameof(storageArray));

            if (enclosures == null)
                throw new ArgumentNullException(nameof(enclosures));

            bool isEncrypted = storageArray.IsEncrypted;
            // Groups without specifications or drives are left out, and encrypted arrays take the
            // FIPS part number and description.
            var diskGroups = storageArray.DiskGroups.Where(i => (i.Specifications != null && i.DriveCount > 0)).Select(i => new
            {
                Label = i.Model,
                i.Specifications.CapacityGiB,
                Format = i.Specifications.FormFactor,
                TotalDisks = i.DriveCount,
                DriveColor = i.Color,
                SKU = isEncrypted ? i.Specifications.PartNumberFIPS : i.Specifications.PartNumber,
                Description = isEncrypted ? i.Specifications.DescriptionFIPS : i.Specifications.Description,
            });

            foreach (var diskgroup in diskGroups)
            {
                // Lots of 6 apply only to LFF groups on family "8000" arrays and lots of 2 to all
                // others; d trims the last lot, so 5 drives in lots of 2 go as 2, 2, 1.
                int lotSize = (diskgroup.Format == "LFF" &&
                             storageArray?.Specifications?.Family == "8000") ? 6 : 2;
                for (int i = 0; i < diskgroup.TotalDisks;)
                {
                    int result = 0;
                    // The list is rebuilt each pass, so enclosures filled in the previous pass
                    // drop out.
                    foreach (var enclosure in enclosures.Where(x => x.DriveFormFactor == diskgroup.Format && x.DriveBays.Free > 0).OrderBy(x => x.Id).ToList())
                    {
                        if (i < diskgroup.TotalDisks)
                        {
                            int d = Math.Min(lotSize, (diskgroup.TotalDisks - i));
                            int n = enclosure.DriveBays.AddDrives(diskgroup.Label, diskgroup.SKU, diskgroup.Description, diskgroup.DriveColor, d, lotSize);
                            i += n;
                            result += n;
                        }
                    }
                    // A pass that places nothing means no matching bay is free; throwing here ends
                    // the loop instead of letting it repeat forever.
                    if (result == 0)
                        throw new ApplicationException($"No free slot available, {i} or {diskgroup.TotalDisks}");
                }
            }
        }

        /// <summary>
        /// List items for the configuration view legend
        /// </summary>
        /// <param name="configLayout"></param>
        /// <returns></returns>
        public ObservableCollection<LegendItem> BuildLegend(ObservableCollection<object> configLayout)
        {
            return new ObservableCollection<LegendItem>();
        }
    }
}
