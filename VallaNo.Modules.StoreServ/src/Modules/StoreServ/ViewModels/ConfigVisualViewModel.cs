/*
 * Builds a rack layout for a storage array so it can be drawn. Update first assigns colours to
 * disk groups that have none. It then starts a new layout, clears the error list and hands the
 * array to one of three builders, chosen by the exact family string in its specification. Each
 * builder fills ConfigItems with 42U racks and places controller, expansion and service processor
 * enclosures, starting a new rack when the next enclosure no longer fits. It then passes every
 * enclosure with non-null drive bays to DistributeDrives, which spreads each disk group's drives
 * over enclosures of the matching form factor in lots of 2 or 6. A failure in Update is both
 * recorded in Error and rethrown to the caller.
 */
using VallaNo.Controls.ConfigView.Model;
using VallaNo.Infrastructure;
using VallaNo.Services;
using VallaNo.StoreServ;
using RackViewer;
using RackViewer.Enclosures;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Data;
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;
using VallaNo.Modules.StoreServ.ViewModels;
using Prism.Regions;
using Prism.Commands;
using System.Windows.Media;
using VallaNo.Modules.StoreServ.Views;
using System.Dynamic;
using System.Collections;
using VallaNo.StoreServ.Data;

namespace VallaNo.Modules.StoreServ.ViewModels
{
    /// <summary>
    /// Layout state for a view. ConfigItems is rebuilt on each Update call, and the builders add
    /// only Rack objects to it, each holding its enclosures in placement order.
    /// </summary>
    public class ConfigVisualViewModel : ViewModelBase
    {
        #region Constructors

        public ConfigVisualViewModel() : base() { }
        /// <summary>
        /// The stored logger is what the three builders write to in their catch blocks before
        /// rethrowing.
        /// </summary>
        public ConfigVisualViewModel(Prism.Logging.ILoggerFacade loggerFacade) { _logger = loggerFacade; }

        #endregion

        #region Variables

        /// <summary>
        /// Set to a new collection by Update; the builders then append racks to it.
        /// </summary>
        private ObservableCollection<object> _ConfigItems;
        /// <summary>
        /// The meter and the legend start shown; the rack frame starts hidden, since a bool field
        /// defaults to false.
        /// </summary>
        private bool _ShowMeter = true;
        private ObservableCollection<LegendItem> _LegendItems;
        private bool _ShowRackFrame;
        private bool _ShowLegend = true;
        /// <summary>
        /// Created up front because Update clears this instance and appends to it rather than
        /// replacing it.
        /// </summary>
        private ObservableCollection<string> _Error = new ObservableCollection<string>();

        #endregion

        #region Properties

        /// <summary>
        /// Rack and groups of drive bays and rows
        /// </summary>
        public ObservableCollection<object> ConfigItems
        {
            get { return _ConfigItems; }
            set { SetProperty(ref _ConfigItems, value); }
        }

        /// <summary>
        /// Legend items like nodes, disk groups, enclosures and power supplies
        /// </summary>
        public ObservableCollection<LegendItem> LegendItems
        {
            get { return _LegendItems; }
            set { SetProperty(ref _LegendItems, value); }
        }

        public bool ShowMeter
        {
            get { return _ShowMeter; }
            set { SetProperty(ref _ShowMeter, value); }
        }

        public bool ShowRackFrame
        {
            get { return _ShowRackFrame; }
            set { SetProperty(ref _ShowRackFrame, value); }
        }

        public bool ShowLegend
        {
            get { return _ShowLegend; }
            set { SetProperty(ref _ShowLegend, value); }
        }

        /// <summary>
        /// Holds messages from failed Update calls; the list is cleared near the start of each
        /// call.
        /// </summary>
        public ObservableCollection<string> Error
        {
            get { return _Error; }
            set { SetProperty(ref _Error, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Refresh Config model
        /// </summary>
        public void Update(StorageArray StoreServ)
        {
            try
            {
                // Runs before the null check, but does nothing itself for a null array, so a null
                // input just yields an empty layout with no error.
                SetDiskGroupsColor(StoreServ);

                // A fresh collection on each call, so racks from an earlier Update never mix with
                // the new ones.
                ConfigItems = new ObservableCollection<object>();
                Error.Clear();

                if (StoreServ != null)
                {
                    // Caught below like any other failure: the message lands in Error and the
                    // exception still reaches the caller.
                    if (StoreServ.Specifications == null)
                        throw new ArgumentNullException("Specifications");

                    // An exact string match; any other family, including null, leaves ConfigItems
                    // empty and adds no error.
                    if (StoreServ.Specifications.Family == "8000")
                        BuildConfig_8000(StoreServ);
                    else if (StoreServ.Specifications.Family == "9000")
                        BuildConfig_9000(StoreServ);
                    else if (StoreServ.Specifications.Family == "20000")
                        BuildConfig_20000(StoreServ);
                }
            }
            catch (Exception ex)
            {
                // If the colour step threw, this runs before Error.Clear, so messages from earlier
                // calls are still in the list.
                Error.Add(ex.Message);
                throw;
            }
        }

        private void SetDiskGroupsColor(StorageArray StoreServ)
        {
            if (StoreServ != null)
            {
                // Palette colours as strings, minus every string already assigned to some disk
                // group, compared by exact string equality.
                var colors = ColorPalettes.Default.Select(f => f.ToString()).ToArray()
                    .Where(c => !StoreServ.DiskGroups.Any(c2 => (c2.Color != null) && c2.Color.Equals(c))).ToArray();
                if (colors.Length == 0)
                    colors = ColorPalettes.Default.Select(f => f.ToString()).ToArray();
                // j counts the uncoloured groups seen so far and i is the index picked. For
                // example, with 5 palette colours and 2 already used, 3 are free, and four
                // uncoloured groups get free[0], free[1], free[2] and free[2].
                var i = 0; var j = 0;
                foreach (var dg in StoreServ.DiskGroups)
                {
                    // Groups that already have a colour keep it and do not advance j.
                    if (string.IsNullOrEmpty(dg.Color))
                    {
                        // Once the free colours run out, every further group gets the last free
                        // colour, so colours repeat. If every palette colour is taken, the whole
                        // palette is used as the free colours.
                        i = Math.Min(j, colors.Length - 1);
                        // Written back onto the disk group, so on the next Update the colour
                        // counts as taken and is left unchanged.
                        dg.Color = colors[i];
                        j++;
                    }
                }
            }
        }

        private void BuildConfig_8000(StorageArray StoreServ)
        {
            try
            {
                var family = StoreServ.Specifications.Family;
                // r numbers the racks for their names and is raised each time a new rack is
                // opened.
                var r = 1;
                var rackModel = RackSize.RS_19in_42U;
                Rack rack = new Rack() { Id = r, RackName = string.Format("Rack {0}", r), Model = rackModel };
                ConfigItems.Add(rack);

                //Add Controller Enclosure
                for (int i = StoreServ.NodePairs; i > 0; i--)
                {
                    // One controller enclosure per node pair, counting down from NodePairs to 1,
                    // all appended to rack 1 with no FreeU check. GroupId is the pair number, and
                    // Id 0 sorts these ahead of the expansion enclosures, whose Ids start at 1,
                    // when drives are placed in Id order.
                    IEnclosure _Enclosure = NewEnclosure(family);
                    _Enclosure.Title = StoreServ.Model + " Controllers";
                    _Enclosure.Description = string.Format("Node Pair {0}", i);
                    _Enclosure.SKU = StoreServ.Specifications.PartNumber;
                    _Enclosure.GroupId = i;
                    _Enclosure.Id = 0;
                    rack.Enclosures.Add(_Enclosure);
                }

                // Add SFF Enclosures
                var qtySFF = (StoreServ.Specifications.DriveBays > 0) ? StoreServ.EnclosuresSFF - StoreServ.NodePairs : StoreServ.EnclosuresSFF;
                // When the specification lists drive bays, NodePairs is taken off EnclosuresSFF,
                // as the controller enclosures built above are SFF enclosures here. For example,
                // EnclosuresSFF 6 with NodePairs 2 adds 4; a result of zero or less skips this
                // section.
                if (qtySFF > 0)
                {
                    // The part number comes from the first SFF entry QuickSpecs lists for this
                    // model and integration; if none is listed, no SFF enclosures are added and no
                    // error is raised.
                    var StoreServEncSpec = VallaNo.StoreServ.QuickSpecs.StoreServ.GetSupportedEnclosures(StoreServ.Model, StoreServ.Integration.ToString()).Where(x => (x.DriveFormFactor == "SFF")).FirstOrDefault();
                    if (StoreServEncSpec != null)
                    {
                        for (int i = 0; i < qtySFF; i++)
                        {
                            // Enclosures are dealt round-robin over node pairs: with NodePairs 2,
                            // i = 0, 1, 2, 3 gives pairs 1, 2, 1, 2.
                            var nodeId = (i % StoreServ.NodePairs) + 1;
                            IEnclosure _Enclosure = NewEnclosure(family + "_SFF");
                            _Enclosure.Title = string.Format("SFF Enclosure {0}", i + 1);
                            _Enclosure.Description = string.Format("Connected to node pair {0}", nodeId);
                            _Enclosure.SKU = StoreServEncSpec.PartNumber;
                            _Enclosure.GroupId = nodeId;
                            _Enclosure.Id = i + 1;

                            // Only the current rack is checked. When the enclosure is taller than
                            // its free units, a new 42U rack becomes current, and every later
                            // enclosure, including the LFF ones and the service processor, goes
                            // there; earlier racks are never revisited.
                            if (_Enclosure.SizeU > rack.FreeU)
                            {
                                rack = new Rack() { RackName = string.Format("Rack {0}", ++r), Model = rackModel };
                                ConfigItems.Add(rack);
                            }

                            // Even pairs go to the start of the rack's enclosure list and odd
                            // pairs to the end, so the two pairs grow out on opposite sides of
                            // what is already placed.
                            if (MathFx.IsEven(nodeId))
                            {
                                rack.Enclosures.Insert(0, _Enclosure);
                            }
                            else
                            {
                                rack.Enclosures.Add(_Enclosure);
                            }
                        }
                    }
                }

                // Add LFF Enclosures
                var qtyLFF = StoreServ.EnclosuresLFF;
                if (qtyLFF > 0)
                {
                    // Same lookup as for SFF, but for the first LFF entry; no LFF spec means no
                    // LFF enclosures.
                    var StoreServEncSpec = VallaNo.StoreServ.QuickSpecs.StoreServ.GetSupportedEnclosures(StoreServ.Model, StoreServ.Integration.ToString()).Where(x => (x.DriveFormFactor == "LFF")).FirstOrDefault();
                    if (StoreServEncSpec != null)
                    {
                        for (int i = 0; i < qtyLFF; i++)
                        {
                            // LFF enclosures are numbered and dealt to node pairs independently of
                            // the SFF ones, starting again at pair 1 and Id 1.
                            var nodeId = (i % StoreServ.NodePairs) + 1;
                            IEnclosure _Enclosure = NewEnclosure(family + "_LFF");
                            _Enclosure.Title = string.Format("LFF Enclosure {0}", i + 1);
                            _Enclosure.Description = string.Format("Connected to node pair {0}", nodeId);
                            _Enclosure.SKU = StoreServEncSpec.PartNumber;
                            _Enclosure.GroupId = nodeId;
                            _Enclosure.Id = i + 1;

                            if (_Enclosure.SizeU > rack.FreeU)
                            {
                                rack = new Rack() { RackName = string.Format("Rack {0}", ++r), Model = rackModel };
                                ConfigItems.Add(rack);
                            }

                            if (MathFx.IsEven(nodeId))
                            {
                                rack.Enclosures.Insert(0, _Enclosure);
                            }
                            else
                            {
                                rack.Enclosures.Add(_Enclosure);
                            }
                        }
                    }
                }

                // Only a non-virtual service processor takes rack space. It goes at the start of
                // the current rack, which after expansion may be the last rack, and it skips the
                // FreeU check.
                if (StoreServ.ServiceProcessorSpecifications != null && StoreServ.ServiceProcessorSpecifications.Description != "Virtual Service Processor")
                {
                    // Add Service Processor Enclosure
                    rack.Enclosures.Insert(0, new EnclosureGeneric
                    {
                        Model = "ServiceProcessor",
                        Title = StoreServ.ServiceProcessorSpecifications.Model,
                        SizeU = 1
                    });
                }

                // Filter enclosures with drives bays                
                var driveEnclosures = ConfigItems.OfType<Rack>().SelectMany(x => x.Enclosures).Where(x => x.DriveBays != null);
                // A deferred query over every rack. Any runs it once, and DistributeDrives
                // evaluates it again on each pass, so it sees bays as they fill.
                if (driveEnclosures.Any())
                {
                    DistributeDrives(driveEnclosures, StoreServ);
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown; Update then also records the message in Error.
                _logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Follows the 8000 rack logic, but with one controller enclosure for all nodes, no LFF
        /// enclosures, and the SFF part number taken from the array's own enclosure specifications
        /// instead of QuickSpecs.
        /// </summary>
        private void BuildConfig_9000(StorageArray StoreServ)
        {
            try
            {
                var family = StoreServ.Specifications.Family;
                var r = 1;
                var rackModel = RackSize.RS_19in_42U;
                Rack rack = new Rack() { Id = r, RackName = string.Format("Rack {0}", r), Model = rackModel };
                ConfigItems.Add(rack);

                //Add Controller Enclosure
                IEnclosure _Controller = NewEnclosure(family);
                // This 8U controller gets no SKU, GroupId or Id here.
                _Controller.Title = StoreServ.Model + " Controllers";
                _Controller.Description = string.Format("{0} nodes", StoreServ.Nodes);
                rack.Enclosures.Add(_Controller);

                // Inserted into rack 1 right after the controller, so even-pair SFF enclosures
                // inserted at the start later end up ahead of it in the list.
                if (StoreServ.ServiceProcessorSpecifications != null && StoreServ.ServiceProcessorSpecifications.Description != "Virtual Service Processor")
                {
                    // Add Service Processor Enclosure
                    rack.Enclosures.Insert(0,
                        new EnclosureGeneric
                        {
                            Model = "ServiceProcessor",
                            ToolTip = StoreServ.ServiceProcessorSpecifications.Description,
                            SizeU = 1
                        });
                }

                // Add SFF Enclosures
                var qtySFF = (StoreServ.Specifications.DriveBays > 0) ? StoreServ.EnclosuresSFF - StoreServ.NodePairs : StoreServ.EnclosuresSFF;
                // Same reduction as in the 8000 builder: NodePairs is subtracted when the
                // specification lists drive bays.
                if (qtySFF > 0)
                {
                    // The first SFF entry of the array's own specification list; without one, no
                    // SFF enclosures are added.
                    StorageEnclosureSpecifications StoreServEncSpec = StoreServ.Specifications.Enclosures.Where(x => (x.DriveFormFactor == "SFF")).FirstOrDefault();
                    if (StoreServEncSpec != null)
                    {
                        for (int i = 0; i < qtySFF; i++)
                        {
                            var nodeId = (i % StoreServ.NodePairs) + 1;

                            // Family is "9000" here, and NewEnclosure maps "9000_SFF" to the same
                            // enclosure class as "20000_SFF".
                            IEnclosure _Enclosure = NewEnclosure(family + "_SFF");
                            // The part number appears only in Title. SKU, GroupId and Id are not
                            // set, which DistributeDrives does not need, since it matches on form
                            // factor and free bays; OrderBy is stable, so equal Ids keep list
                            // order.
                            _Enclosure.Title = string.Format("SFF Enclosure {0} ({1})", i + 1, StoreServEncSpec.PartNumber);
                            _Enclosure.Description = string.Format("Connected to node pair {0}", nodeId);

                            if (_Enclosure.SizeU > rack.FreeU)
                            {
                                rack = new Rack() { RackName = string.Format("Rack {0}", ++r), Model = rackModel };
                                ConfigItems.Add(rack);
                            }

                            if (MathFx.IsEven(nodeId))
                                rack.Enclosures.Insert(0, _Enclosure);
                            else
                                rack.Enclosures.Add(_Enclosure);
                        }

                    }
                }                

                // Filter enclosures with drives bays                
                var driveEnclosures = ConfigItems.OfType<Rack>().SelectMany(x => x.Enclosures).Where(x => x.DriveBays != null);

                if (driveEnclosures.Any())
                {
                    DistributeDrives(driveEnclosures, StoreServ);
                }

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }

        private void BuildConfig_20000(StorageArray StoreServ)
        {
            try
            {
                var r = 1;
                var rackModel = RackSize.RS_19in_42U;
                Rack rack = new Rack() { Id = r, RackName = string.Format("Rack {0}", r), Model = rackModel };
                ConfigItems.Add(rack);

                // Add Controller Enclosure
                var family = StoreServ.Specifications.Family;
                // Controller height follows the family's maximum node count: MaxNodes 8 selects
                // the 16U "20000_8" chassis and MaxNodes 4 the 8U "20000_4" one.
                var model = StoreServ.Specifications.MaxNodes > 4 ? "20000_8" : "20000_4";

                IEnclosure _Controller = NewEnclosure(model);
                _Controller.Title = StoreServ.Model + " Controllers";
                _Controller.Description = string.Format("{0} nodes", StoreServ.Nodes);
                rack.Enclosures.Add(_Controller);

                if (StoreServ.ServiceProcessorSpecifications != null && StoreServ.ServiceProcessorSpecifications.Description != "Virtual Service Processor")
                {
                    // Add Service Processor Enclosure
                    rack.Enclosures.Insert(0,
                        new EnclosureGeneric
                        {
                            Model = "ServiceProcessor",
                            ToolTip = StoreServ.ServiceProcessorSpecifications.Description,
                            SizeU = 1
                        });
                }

                // Add SFF Enclosures
                var qtySFF = (StoreServ.Specifications.DriveBays > 0) ? StoreServ.EnclosuresSFF - StoreServ.NodePairs : StoreServ.EnclosuresSFF;
                if (qtySFF > 0)
                {
                    StorageEnclosureSpecifications StoreServEncSpec = StoreServ.Specifications.Enclosures.Where(x => (x.DriveFormFactor == "SFF")).FirstOrDefault();
                    if (StoreServEncSpec != null)
                    {
                        for (int i = 0; i < qtySFF; i++)
                        {
                            var nodeId = (i % StoreServ.NodePairs) + 1;

                            // Because Family is "20000" in this builder, this always requests
                            // "20000_SFF".
                            IEnclosure _Enclosure = NewEnclosure(family + "_SFF");
                            _Enclosure.Title = string.Format("SFF Enclosure {0} ({1})", i + 1, StoreServEncSpec.PartNumber);
                            _Enclosure.Description = string.Format("Connected to node pair {0}", nodeId);

                            if (_Enclosure.SizeU > rack.FreeU)
                            {
                                rack = new Rack() { RackName = string.Format("Rack {0}", ++r), Model = rackModel };
                                ConfigItems.Add(rack);
                            }

                            if (MathFx.IsEven(nodeId))
                                rack.Enclosures.Insert(0, _Enclosure);
                            else
                                rack.Enclosures.Add(_Enclosure);
                        }
                    }
                }

                // Add LFF Enclosures
                var qtyLFF = StoreServ.EnclosuresLFF;
                if (qtyLFF > 0)
                {
                    // Unlike the SFF enclosures above, LFF ones get SKU, GroupId and Id, set as in
                    // the 8000 builder.
                    var LFF = StoreServ.Specifications.Enclosures.Where(x => (x.DriveFormFactor == "LFF")).FirstOrDefault();
                    if (LFF != null)
                    {
                        for (int i = 0; i < qtyLFF; i++)
                        {
                            var nodeId = (i % StoreServ.NodePairs) + 1;
                            IEnclosure _Enclosure = NewEnclosure(family + "_LFF");
                            _Enclosure.Title = string.Format("LFF Enclosure {0}", i + 1);
                            _Enclosure.Description = string.Format("Connected to node pair {0}", nodeId);
                            _Enclosure.SKU = LFF.PartNumber;
                            _Enclosure.GroupId = nodeId;
                            _Enclosure.Id = i + 1;

                            if (_Enclosure.SizeU > rack.FreeU)
                            {
                                rack = new Rack() { RackName = string.Format("Rack {0}", ++r), Model = rackModel };
                                ConfigItems.Add(rack);
                            }

                            if (MathFx.IsEven(nodeId))
                                rack.Enclosures.Insert(0, _Enclosure);
                            else
                                rack.Enclosures.Add(_Enclosure);
                        }
                    }
                }


                // Filter enclosures with drives bays                
                var driveEnclosures = ConfigItems.OfType<Rack>().SelectMany(x => x.Enclosures).Where(x => x.DriveBays != null);
                if (driveEnclosures.Any())
                {
                    DistributeDrives(driveEnclosures, StoreServ);
                }

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Maps a model key to a new enclosure object with its height in rack units; controller
        /// keys also set IsControllerEnclosure. An unknown key yields a 2U EnclosureControl named
        /// "Model Unknown" instead of throwing, so the layout still builds.
        /// </summary>
        private IEnclosure NewEnclosure(string model)
        {
            switch (model)
            {
                case "8000":
                    return new Enclosure8K_SFF { Model = model, IsControllerEnclosure = true, SizeU = 2 };
                case "8000_SFF":
                    return new Enclosure8K_SFF { Model = model, SizeU = 2 };
                case "8000_LFF":
                    return new Enclosure8K_LFF { Model = model, SizeU = 2 };
                case "Filler_1U":
                    return new EnclosureControl { Model = model, SizeU = 1 };
                case "9000":
                    return new Enclosure9K { Model = model, IsControllerEnclosure = true, SizeU = 8 };
                // These keys give 8U controller chassis, while the eight-node keys below give 16U
                // ones.
                case "20450":
                case "20000_4":
                    return new Enclosure20K { Model = model, IsControllerEnclosure = true, SizeU = 8 };
                case "20000": //undetermined number of controllers (1-8), insert 16 as place holder
                case "20800":
                case "20850":
                case "20840":
                case "20000_8":
                    return new Enclosure20K { Model = model, IsControllerEnclosure = true, SizeU = 16 };
                // Both expansion keys share one SFF enclosure class and height.
                case "9000_SFF":
                case "20000_SFF":
                    return new Enclosure20K_SFF { Model = model, SizeU = 2 };
                case "20000_LFF":
                    return new Enclosure20K_LFF { Model = model, SizeU = 2 };

                default:
                    return new EnclosureControl { Model = "Model Unknown", SizeU = 2 };
            }
        }

        /// <summary>
        /// Install blanking plates depending on the remaing free U of each rack
        /// </summary>
        /// <param name="configLayout"></param>
        /// <param name="alignment"></param>
        private void InstallBlankingPlates(ObservableCollection<RackViewer.Rack> configLayout, RackAlignment alignment = RackAlignment.RA_Distribute)
        {
            // Fills each rack with 1U fillers until it has no free units; the while loop ends only
            // because each added enclosure lowers FreeU.
            foreach (var rack in configLayout)
            {
                // n alternates sides in the default mode: with 3 free units, the fillers go to the
                // end, the start, then the end.
                int n = 0;
                while (rack.FreeU > 0)
                {
                    IEnclosure _IEnclosure = NewEnclosure("Filler_1U");
                    switch (alignment)
                    {
                        case RackAlignment.RA_Left:
                            rack.Enclosures.Add(_IEnclosure);
                            break;
                        case RackAlignment.RA_Right:
                            rack.Enclosures.Insert(0, _IEnclosure);
                            break;
                        default:
                            if (n % 2 == 0)
                                rack.Enclosures.Add(_IEnclosure);
                            else
                                rack.Enclosures.Insert(0, _IEnclosure);
                            break;
                    }
                    n++;
                }
            }
        }

        #region DistributeDisks

        /// <summary>
        /// Places drives by node pair rather than by free space. MathFx.Distribute turns a group's
        /// TotalDisks into one count per node pair, and each count is split again over that pair's
        /// enclosures of the same form factor, matched on GroupId and taken in Id order.
        /// </summary>
        private void DistributeDrivesExt(IEnumerable<IEnclosure> enclosures, StorageArray storageArray)
        {
            if (storageArray == null) throw new ArgumentNullException("storageArray");

            // flag to compute the FIPS / non-FIPS capable part number / description
            var fips = storageArray.IsEncrypted;

            // Groups without specifications or with no drives are skipped. When fips is set, the
            // FIPS part number and description are used.
            foreach (var diskgroup in storageArray.DiskGroups.Where(i => (i.Specifications != null) && (i.DriveCount > 0))
                .Select(i => new { Model = i.Model, DriveSize = i.Specifications.CapacityGiB, Format = i.Specifications.FormFactor, TotalDisks = i.DriveCount, DriveColor = i.Color, SKU = fips ? i.Specifications.PartNumberFIPS : i.Specifications.PartNumber, Description = fips ? i.Specifications.DescriptionFIPS : i.Specifications.Description }))
            {
                // LFF drives in an 8000-family array are placed in lots of 6; all others in lots
                // of 2.
                int lotSize = (diskgroup.Format == "LFF") && (storageArray.Specifications?.Family == "8000") ? 6 : 2;

                // The n-th entry is for node pair n + 1, which matches the GroupId the builders
                // give controller and expansion enclosures.
                var distribution = MathFx.Distribute(diskgroup.TotalDisks, storageArray.NodePairs, 2).ToList();

                int n = 0;
                foreach (var diskCount in distribution)
                {
                    int added = 0;

                    // enclosures of the current node pair and current disk format
                    var enc = enclosures?.Where(x => (x.GroupId == n + 1) && (x.DriveFormFactor == diskgroup.Format))
                              .OrderBy(x => x.Id).ToList();

                    // One drive count per enclosure of this pair, in Id order; the list must be as
                    // long as the enclosure list.
                    var encDistribution = MathFx.Distribute(diskCount, enc.Count, 2).ToList();

                    int encCount = 0;

                    // A pair with no matching enclosure, or a split of the wrong length, stops the
                    // whole distribution.
                    if (!enc.Any() || (encDistribution.Count != enc.Count))
                        throw new Exception("error: distribution doesn't match enclosures");

                    foreach (var e in enc)
                    {
                        // dispatch
                        added += e.DriveBays.AddDrives(diskgroup.Model, diskgroup.SKU, diskgroup.Description, diskgroup.DriveColor, encDistribution[encCount], lotSize);
                        encCount++;
                    }

                    // AddDrives reports how many drives it actually placed; any shortfall for a
                    // pair aborts, with the placed count and the group's model in the message.
                    if (added != diskCount)
                        throw new ApplicationException(string.Format("incomplete distribution. {0} {1}", added, diskgroup.Model));

                    n++;
                }
            }
        }

        /// <summary>
        /// Places each disk group's drives by form factor and free bays alone, ignoring node pairs.
        /// Groups are handled in DiskGroups order, so earlier groups take bays in the lower-Id
        /// enclosures first.
        /// </summary>
        private void DistributeDrives(IEnumerable<IEnclosure> enclosures, StorageArray storageArray)
        {
            if (storageArray == null) throw new ArgumentNullException("storageArray");
            if (enclosures == null) throw new ArgumentNullException("enclosures");

            // flag to write the FIPS / non-FIPS capable part number / description
            var fips = storageArray.IsEncrypted;

            foreach (var diskgroup in storageArray.DiskGroups.Where(i => (i.Specifications != null) && (i.DriveCount > 0))
                .Select(i => new { Model = i.Model, DriveSize = i.Specifications.CapacityGiB, Format = i.Specifications.FormFactor, TotalDisks = i.DriveCount, DriveColor = i.Color, SKU = fips ? i.Specifications.PartNumberFIPS : i.Specifications.PartNumber, Description = fips ? i.Specifications.DescriptionFIPS : i.Specifications.Description }))
            {
                // For example, 10 LFF drives in an 8000 array with two enclosures that have room:
                // the first pass gives 6 to the lower Id and Math.Min(6, 4) = 4 to the next, so
                // added reaches 10 after one pass.
                int lotSize = (diskgroup.Format == "LFF") && (storageArray?.Specifications?.Family == "8000") ? 6 : 2;

                // Counts the drives actually placed for this group across all passes.
                int added = 0;

                // Each pass walks every same-format enclosure that still has free bays, in Id
                // order, and gives each one a group of at most lotSize drives. This
                // interleaves groups round-robin across enclosures instead of filling one
                // enclosure before the next.
                while (added < diskgroup.TotalDisks)
                {
                    // number of disk added since enclosure foreach
                    int n = 0;

                    // All enclosures for this disk type with free space
                    var target = enclosures.Where(x => (x.DriveFormFactor == diskgroup.Format) && (x.DriveBays.Free > 0))
                        .OrderBy(x => x.Id).ToList();


                    // enumerate the enclosures and add a group of drives to each
                    foreach (var enc in target)
                    {
                        // Checked for each enclosure, so a pass stops handing out drives as soon
                        // as the group is complete.
                        if (added < diskgroup.TotalDisks)
                        {
                            // number of drives for this enclosure
                            int groupSize = Math.Min(lotSize, diskgroup.TotalDisks - added);

                            // add drive returns the real number of disk added
                            var remain = enc.DriveBays.AddDrives(diskgroup.Model, diskgroup.SKU, diskgroup.Description, diskgroup.DriveColor, groupSize, lotSize);

                            // AddDrives may place fewer than groupSize when an enclosure lacks
                            // room; only placed drives are counted, and the rest are tried again
                            // on the next pass.
                            added += remain;
                            n += remain;
                        }
                    }

                    // A pass that placed nothing means no matching enclosure can take more;
                    // throwing here keeps the while loop from running forever.
                    if (n == 0)
                        throw new ApplicationException(string.Format("No free slot available, {0} or {1}", added, diskgroup.TotalDisks));
                }
            }
        }

        #endregion



        /// <summary>
        /// Build visual Legend
        /// </summary>
        /// <param name="configLayout"></param>
        /// <returns></returns>
        public ObservableCollection<LegendItem> BuildLegend(ObservableCollection<object> configLayout)
        {
            return new ObservableCollection<LegendItem>();
        }

        #endregion
    }
}
