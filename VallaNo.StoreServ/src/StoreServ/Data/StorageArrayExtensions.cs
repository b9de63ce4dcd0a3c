/*
 * Turns a storage array configuration into part lists in two shapes. toOCA builds a tree whose
 * first entry is the base array part. Its children are the remaining array parts, SAS adapters,
 * host adapters, SFF and LFF enclosures holding their drives, and SCM parts. The service processor
 * and software parts are top-level siblings of the base. ToBOM builds a flat material list from
 * the same private helpers and can merge lines by part number. The helpers resolve part numbers
 * and descriptions from QuickSpecs catalog data and return placeholder or ERROR materials when a
 * lookup fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StoreServ.Data.Model;
using VallaNo.Services.StoreServ;

namespace VallaNo.StoreServ.Data
{
    public static class StorageArrayExtensions
    {

        /// <summary>
        /// Builds the nested OCA tree for one array. Enclosures are created before drives, because
        /// drive counts are attached to enclosure items by list position.
        /// </summary>
        public static OCA toOCA(this StorageArray storageArray)
        {
            if (storageArray == null) throw new ArgumentNullException("StorageArray");

            OCA retVal = new OCA();

            // The first array material becomes the root of the tree. When ChassisType is set,
            // GetArraySKU emits it first, so the chassis becomes the root and the catalog parts
            // become its children.
            var materials = GetArraySKU(storageArray).Select(x => new Item()
            {
                Description = x.Description,
                PartNumber = x.PartNumber,
                Quantity = x.Quantity,
            }).ToList();
            var baseModel = materials.FirstOrDefault();

            // GetArraySKU returns an empty list when Specifications is null or the catalog part
            // string yields no entries, so no root can be formed.
            if (baseModel == null) throw new ApplicationException("Cannot create baseModel");
            // The children list is replaced outright, so the root starts with only the other array
            // parts and everything added below.
            baseModel.Items = new List<Item>();
            if (materials.Count > 1) baseModel.Items.AddRange(materials.Skip(1));
            retVal.Add(baseModel);

            baseModel.Items.AddRange(GetSasAdapterSKUs(storageArray).Select(x => new Item()
            {
                Description = x.Description,
                PartNumber = x.PartNumber,
                Quantity = x.Quantity
            }));
            baseModel.Items.AddRange(GetHbaSKUs(storageArray).Select(x => new Item()
            {
                Description = x.Description,
                PartNumber = x.PartNumber,
                Quantity = x.Quantity
            }));

            // The SFF enclosure model is required even when no SFF enclosures are needed, so a
            // missing catalog entry fails the whole conversion.
            var sffEnclosureModel = QuickSpecs.StoreServ.GetSupportedEnclosures(storageArray.Model, storageArray.Integration.ToString()).Where(x => x.DriveFormFactor == "SFF").FirstOrDefault();
            if (sffEnclosureModel == null)
            {
                throw new ApplicationException("Cannot create SFF enclosure");
            }
            List<Item> enclosures = new List<Item>();
            // When the controller chassis has its own drive bays, each node pair's chassis already
            // counts as one SFF enclosure and is not emitted again. For example, EnclosuresSFF 6,
            // NodePairs 2 and DriveBays 24 give 4 enclosure items.
            var enclosureCount = (storageArray.Specifications?.DriveBays ?? 0) > 0 ? storageArray.EnclosuresSFF - storageArray.NodePairs : storageArray.EnclosuresSFF;
            if (enclosureCount > 0)
            {
                for (int i = 0; i < enclosureCount; i++)
                {
                    // Enclosures are spread round-robin over node pairs. With NodePairs 2, items
                    // 0..3 get partitions 1, 2, 1, 2.
                    var partition = (i % storageArray.NodePairs) + 1;
                    enclosures.Add(new Item()
                    {
                        Description = sffEnclosureModel.Description,
                        PartNumber = sffEnclosureModel.PartNumber,
                        Quantity = 1,
                        Items = new List<Item>(),
                        Partition = partition
                    });
                }
                baseModel.Items.AddRange(enclosures);
            }

            // Only SFF disk groups are taken here. Groups sharing a catalog part number are merged
            // into one entry whose quantity is the sum of their drive counts.
            var diskGroups = storageArray.DiskGroups.Where(x => x.Specifications != null && x.Specifications.FormFactor == "SFF").GroupBy(x => x.Specifications.PartNumber).Select(x => new DriveGroupItem()
            {
                Key = x.Key,
                Specifications = x.FirstOrDefault()?.Specifications,
                Quantity = x.Sum(d => d.DriveCount)
            });

            foreach (var item in diskGroups)
            {
                var partNumber = item.Key;
                var description = item.Specifications.Description;

                if (storageArray.IsEncrypted)
                {
                    // On encrypted arrays the FIPS part and description replace the standard ones,
                    // but only when a FIPS part number exists; otherwise the standard part stays.
                    if (!string.IsNullOrEmpty(item.Specifications?.PartNumberFIPS))
                    {
                        partNumber = item.Specifications.PartNumberFIPS;
                        description = item.Specifications.DescriptionFIPS;
                    }
                }

                // The merged drive quantity is split into one count per SFF enclosure
                // (EnclosuresSFF in total, node-pair chassis included). The counts are then handed
                // out by position.
                var diskCountList = MathFx.Distribute(item.Quantity, storageArray.EnclosuresSFF, 2).ToList();
                if (diskCountList.Any())
                {
                    // With drive bays in the controller chassis, the first NodePairs counts belong
                    // to the chassis and the rest go to the separate enclosures in order.
                    if (storageArray.Specifications?.DriveBays > 0)
                    {
                        int partition = 1;
                        foreach (var count in diskCountList.Take(storageArray.NodePairs))
                        {
                            // Each drive line is inserted at the front of the root's children. The
                            // last partition therefore ends up first: with NodePairs 2 the order
                            // is partition 2, then partition 1, then the earlier children.
                            baseModel.Items.Insert(0, new Item
                            {
                                Description = description,
                                PartNumber = partNumber,
                                Quantity = count,
                                Partition = partition++
                            });
                        }
                        int index = 0;
                        // Skipping NodePairs counts keeps this sequence aligned with the
                        // enclosures list, which also excludes the node-pair chassis.
                        foreach (var count in diskCountList.Skip(storageArray.NodePairs))
                        {
                            enclosures[index].Items.Add(new Item
                            {
                                Description = description,
                                PartNumber = partNumber,
                                Quantity = count,
                            });
                            index++;
                        }
                    }
                    else
                    {
                        // Without chassis drive bays every SFF enclosure is a separate item, so
                        // counts map one-to-one onto enclosures by index.
                        int index = 0;
                        foreach (var count in diskCountList)
                        {
                            enclosures[index].Items.Add(new Item
                            {
                                Description = description,
                                PartNumber = partNumber,
                                Quantity = count,
                            });
                            index++;
                        }
                    }
                }
            }


            // LFF enclosures are emitted only when requested. No node-pair deduction is made, so
            // every LFF enclosure becomes an item.
            if (storageArray.EnclosuresLFF > 0)
            {
                var lffEnclosureModel = QuickSpecs.StoreServ.GetSupportedEnclosures(storageArray.Model, storageArray.Integration.ToString()).Where(x => x.DriveFormFactor == "LFF").FirstOrDefault();

                if (lffEnclosureModel == null)
                {
                    throw new ApplicationException("Cannot create LFF enclosureModel");
                }

                List<Item> largeEnclosures = new List<Item>();
                for (int i = 0; i < storageArray.EnclosuresLFF; i++)
                {
                    // LFF enclosures use the same round-robin partition assignment as SFF ones.
                    var partition = (i % storageArray.NodePairs) + 1;
                    largeEnclosures.Add(new Item { Description = lffEnclosureModel.Description, PartNumber = lffEnclosureModel.PartNumber, Quantity = 1, Items = new List<Item>(), Partition = partition });
                }

                baseModel.Items.AddRange(largeEnclosures);

                // The filter uses the LFF model's own form factor, which is LFF because of the
                // lookup above. This reassigns diskGroups, so the SFF query is no longer used
                // after this point.
                diskGroups = storageArray.DiskGroups.Where(x => x.Specifications != null && x.Specifications.FormFactor == lffEnclosureModel.DriveFormFactor).GroupBy(x => x.Specifications.PartNumber).Select(x => new DriveGroupItem()
                {
                    Key = x.Key,
                    Specifications = x.FirstOrDefault()?.Specifications,
                    Quantity = x.Sum(d => d.DriveCount),
                    IsEncrypted = storageArray.IsEncrypted
                });
                foreach (var item in diskGroups)
                {
                    // The merged quantity is split across EnclosuresLFF enclosures, and each count
                    // is added to the enclosure at the same position.
                    var diskCountList = MathFx.Distribute(item.Quantity, storageArray.EnclosuresLFF, 2);
                    if (diskCountList.Any())
                    {
                        int index = 0;
                        foreach (var count in diskCountList)
                        {
                            largeEnclosures[index].Items.Add(new Item
                            {
                                Description = item.Description,
                                PartNumber = item.PartNumber,
                                Quantity = count,
                            });
                            index++;
                        }
                    }
                }

            }

            // SCM parts are added last among the root's children, after enclosures and their
            // drives.
            var scmItems = GetSCMSKU(storageArray).Select(x => new Item
            {
                Description = x.Description,
                PartNumber = x.PartNumber,
                Quantity = x.Quantity
            });

            if (scmItems != null && scmItems.Any())
            {
                baseModel.Items.AddRange(scmItems);
            }

            // The service processor becomes a sibling of the root rather than a child. It is
            // skipped only when GetServiceProcessorSKU returns null.
            var serviceProcessor = GetServiceProcessorSKU(storageArray);
            if (serviceProcessor != null)
            {
                retVal.Add(new Item
                {
                    Description = serviceProcessor.Description,
                    PartNumber = serviceProcessor.PartNumber,
                    Quantity = serviceProcessor.Quantity
                });
            }

            // Software licences are top-level entries too. The list is empty unless the array is
            // encrypted.
            var software = GetSoftwareSKUs(storageArray).Select(x => new Item
            {
                Description = x.Description,
                PartNumber = x.PartNumber,
                Quantity = x.Quantity
            });
            retVal.AddRange(software);
            return retVal;
        }

        /// <summary>
        /// Builds the flat bill of materials from the same helpers in a fixed order. When
        /// Consolidated is true, lines with the same part number are merged.
        /// </summary>
        public static List<Material> ToBOM(this StorageArray storageArray, bool Consolidated = true)
        {
            if (storageArray == null) throw new ArgumentNullException("StorageArray");

            BOM bom = new BOM();
            // Unlike toOCA, drives come from GetDrivesSKU across all form factors, and enclosures
            // come as one line per form factor with a total quantity.
            bom.Materials.AddRange(GetArraySKU(storageArray));
            bom.Materials.AddRange(GetHbaSKUs(storageArray));
            bom.Materials.AddRange(GetEnclosureSKUs(storageArray));
            bom.Materials.AddRange(GetDrivesSKU(storageArray));
            bom.Materials.AddRange(GetSCMSKU(storageArray));
            var sp = GetServiceProcessorSKU(storageArray);
            if (sp != null)
            {
                bom.Materials.Add(sp);
            }
            bom.Materials.AddRange(GetSasAdapterSKUs(storageArray));
            bom.Materials.AddRange(GetSoftwareSKUs(storageArray));

            if (Consolidated && bom.Materials.Any())
            {
                // Consolidation sums quantities per part number and keeps the first description
                // seen. For example, two lines of the same drive part with 8 and 16 give one line
                // of 24. Every merged line gets the array name as GroupName, including
                // placeholders that had none.
                var consolidatedMaterials = bom.Materials.GroupBy(x => x.PartNumber).Select(x => new Material { PartNumber = x.Key, Description = x.First().Description, Quantity = x.Sum(q => q.Quantity), GroupName = storageArray.Name });

                bom.Materials = consolidatedMaterials.ToList();
            }

            return bom.Materials;
        }

        /// <summary>
        /// Returns at most one SCM material with one unit per node. It is empty when the array or
        /// its SCM specification is absent.
        /// </summary>
        private static IEnumerable<Material> GetSCMSKU(StorageArray storageArray)
        {
            List<Material> materials = new List<Material>();

            var spec = storageArray?.SCMConfig?.Specifications;
            if (spec != null)
            {
                materials.Add(new Material
                {
                    Description = spec.Description,
                    PartNumber = spec.PartNumber,
                    Quantity = storageArray.Nodes,
                    GroupName = storageArray.Name
                });
            }

            return materials;
        }

        /// <summary>
        /// Returns null when no service processor part number is configured. When one is
        /// configured, the model is matched against the array specification's service processor
        /// list.
        /// </summary>
        private static Material GetServiceProcessorSKU(StorageArray storageArray)
        {
            Material retVal = null;
            if (storageArray.ServiceProcessorSpecifications != null && !string.IsNullOrEmpty(storageArray.ServiceProcessorSpecifications.PartNumber))
            {
                // If Specifications is null, the whole chain yields null, which leads to the
                // placeholder branch below.
                var sps = storageArray.Specifications?.ServiceProcessors.Where(x => x.Model == storageArray.ServiceProcessorModel).FirstOrDefault();
                if (sps != null)
                {
                    retVal = new Material
                    {
                        Description = sps.Description,
                        PartNumber = sps.PartNumber,
                        Quantity = 1,
                        GroupName = storageArray.Name
                    };
                }
                else
                {
                    // The placeholder has no part number or quantity and carries only a
                    // description, so the problem appears in the output instead of a silent
                    // omission.
                    retVal = new Material
                    {
                        Description = "Invalid Service Processor",
                    };
                }
            }

            return retVal;
        }

        /// <summary>
        /// Emits at most one SFF line and one LFF line, each with the total enclosure count for
        /// that form factor.
        /// </summary>
        private static IEnumerable<Material> GetEnclosureSKUs(StorageArray storageArray)
        {
            List<Material> materials = new List<Material>();
            if (storageArray != null)
            {
                if (storageArray.EnclosuresSFF > 0)
                {
                    // Uses the same node-pair deduction as toOCA, so both outputs agree on the
                    // number of separate SFF enclosures.
                    var enclosureCount = (storageArray.Specifications?.DriveBays ?? 0) > 0 ? storageArray.EnclosuresSFF - storageArray.NodePairs : storageArray.EnclosuresSFF;
                    if (enclosureCount > 0)
                    {
                        var enclosureSpec = QuickSpecs.StoreServ.GetSupportedEnclosures(storageArray.Model, storageArray.Integration.ToString()).Where(x => x.DriveFormFactor == "SFF").FirstOrDefault();
                        if (enclosureSpec != null)
                        {
                            materials.Add(new Material { Description = enclosureSpec.Description, PartNumber = enclosureSpec.PartNumber, Quantity = enclosureCount, GroupName = storageArray.Name });
                        }
                        else
                        {
                            // A missing catalog entry yields a description-only marker line
                            // instead of an exception, unlike toOCA.
                            materials.Add(new Material { Description = "*** SFF Enclosure Part Not Found ***" });
                        }
                    }
                }
                if (storageArray.EnclosuresLFF > 0)
                {
                    var enclosureSpec = QuickSpecs.StoreServ.GetSupportedEnclosures(storageArray.Model, storageArray.Integration.ToString()).Where(x => x.DriveFormFactor == "LFF").FirstOrDefault();
                    if (enclosureSpec != null)
                    {
                        materials.Add(new Material { Description = enclosureSpec.Description, PartNumber = enclosureSpec.PartNumber, Quantity = storageArray.EnclosuresLFF, GroupName = storageArray.Name });
                    }
                    else
                    {
                        materials.Add(new Material { Description = "*** LFF Enclosure Part Not Found ***" });
                    }
                }
            }
            return materials;
        }

        private static List<Material> GetDrivesSKU(StorageArray storageArray)
        {
            List<Material> materials = new List<Material>();
            if (storageArray != null)
            {
                // Disk groups are merged by catalog part number across all form factors. Groups
                // without specifications are dropped.
                var groups = storageArray.DiskGroups.Where(x => x.Specifications != null).GroupBy(x => x.Specifications.PartNumber);

                foreach (var items in groups)
                {
                    var partNumber = items.Key;
                    var description = items.FirstOrDefault()?.Specifications.Description;

                    if (storageArray.IsEncrypted)
                    {
                        // FIPS substitution is decided from the first group under each part
                        // number; groups that share a part number share the same specification
                        // fields.
                        if (!string.IsNullOrEmpty(items.FirstOrDefault()?.Specifications?.PartNumberFIPS))
                        {
                            partNumber = items.FirstOrDefault()?.Specifications.PartNumberFIPS;
                            description = items.FirstOrDefault()?.Specifications.DescriptionFIPS;
                        }
                    }
                    // Quantity sums drive counts. For example, groups of 8 and 16 drives of one
                    // part give 24.
                    materials.Add(new Material { PartNumber = partNumber, Description = description, Quantity = items.Sum(q => q.DriveCount), GroupName = storageArray.Name });
                }
            }
            return materials;
        }

        /// <summary>
        /// Returns the optional chassis part followed by the array catalog parts. Returns an ERROR
        /// line when no catalog entry matches, and an empty list when Specifications is null.
        /// </summary>
        private static List<Material> GetArraySKU(StorageArray storageArray)
        {
            List<Material> materials = new List<Material>();

            if (storageArray?.Specifications != null)
            {
                var integration = storageArray.Integration.ToString();

                // Catalog entries with an empty Integration match any integration; otherwise
                // integration, model and node count must all match.
                var model = QuickSpecs.Data?.StorageArrays.Where(x => string.IsNullOrEmpty(x.Integration) || x.Integration.Equals(integration)).Where(x => x.Model.Equals(storageArray.Model) && x.Nodes.Equals(storageArray.Nodes)).FirstOrDefault();
                if (model != null)
                {
                    if (!string.IsNullOrEmpty(storageArray.ChassisType))
                    {
                        materials.Add(GetMaterial(storageArray.ChassisType, 1, storageArray.Name));
                    }

                    // The catalog part string is comma separated, and repeats become quantities.
                    // "A, B, A" gives A with quantity 2 and B with quantity 1, in first-seen
                    // order.
                    var itemList = model.PartNumber.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => x.Trim()).GroupBy(x => x).Select(x => new { partNumber = x.Key, quantity = x.Count() });

                    foreach (var i in itemList)
                    {
                        materials.Add(GetMaterial(i.partNumber, i.quantity, storageArray.Name));
                    }
                }
                else
                {
                    materials.Add(new Material { PartNumber = "ERROR", Description = "Array SKU Not Found (" + storageArray.Model + ")" });
                }
            }
            return materials;
        }

        /// <summary>
        /// Produces a licence only for encrypted arrays. It first tries a licence that lists this
        /// model, then falls back to one for the array's family.
        /// </summary>
        private static List<Material> GetSoftwareSKUs(StorageArray storageArray)
        {
            List<Material> materials = new List<Material>();

            if (storageArray != null)
            {
                if (storageArray.IsEncrypted)
                {
                    var licenseSpec = QuickSpecs.Data.Licenses.Where(x => x.Systems.Contains(storageArray.Model)).FirstOrDefault();

                    if (licenseSpec == null)
                    {
                        // Look for generic system match
                        licenseSpec = QuickSpecs.Data.Licenses.Where(x => x.Family.Equals(storageArray.Specifications?.Family)).FirstOrDefault();
                    }

                    if (licenseSpec != null)
                    {
                        materials.Add(new Material { PartNumber = licenseSpec.PartNumber, Description = licenseSpec.Description, Quantity = 1, GroupName = storageArray.Name });
                    }
                    else
                    {
                        // When neither lookup matches, an ERROR line with the model name is
                        // returned so the gap is visible in the output.
                        materials.Add(new Material { PartNumber = "ERROR", Description = "*** " + storageArray.Model + " Encryption LTU Not Found ***" });
                    }
                }
            }
            return materials;
        }

        private static List<Material> GetSasAdapterSKUs(StorageArray storageArray)
        {
            List<Material> materials = new List<Material>();

            if (storageArray != null)
            {

                // One adapter is needed per unit of chain depth per node. For example, chain depth
                // 2 with 4 nodes gives 8 adapters.
                var requiredHBAs = (int)storageArray.EnclosuresChainDepth * storageArray.Nodes;
                if (storageArray.Specifications?.IsSelectableChainDepth == true && requiredHBAs > 0)
                {
                    // The first host adapter whose port type A is "12Gb SAS" is used. If none
                    // exists, no line is produced.
                    var hbaSpec = storageArray.Specifications.HostBusAdapters.Where(x => x.PortTypeA == "12Gb SAS").FirstOrDefault();
                    if (hbaSpec != null)
                    {
                        materials.Add(GetMaterial(hbaSpec.PartNumber, requiredHBAs, storageArray.Name));
                    }
                }

            }
            return materials;
        }

        private static List<Material> GetSasCableSKUs(StorageArray storageArray)
        {
            List<Material> materials = new List<Material>();

            if (storageArray != null)
            {
                // Node-pair chassis are left out of the enclosure total only when the controller
                // has drive bays, matching the enclosure counting elsewhere.
                var nodepair = storageArray.Specifications.DriveBays > 0 ? storageArray.NodePairs : 0;
                var totalEnclosureCount = storageArray.EnclosuresSFF + storageArray.EnclosuresLFF - nodepair;
                var cableCount1M = Math.Min(totalEnclosureCount, 6);
                var remainingEnclosures = totalEnclosureCount - cableCount1M;
                // For example, 6 SFF, 4 LFF, NodePairs 1 and DriveBays above 0 give a total of 9,
                // cableCount1M 6, remainingEnclosures 3 and cableCount2M 0.
                var cableCount2M = Math.Max(0, totalEnclosureCount - cableCount1M - remainingEnclosures);
                if (totalEnclosureCount > 0)
                {
                    materials.Add(GetMaterial("691968-B21", totalEnclosureCount, storageArray.Name));
                    materials.Add(GetMaterial("716197-B21", cableCount1M, storageArray.Name));
                    if (remainingEnclosures > 0)
                    {
                        materials.Add(GetMaterial("E7V95A", remainingEnclosures, storageArray.Name));
                    }
                    if (cableCount2M > 0)
                    {
                        materials.Add(GetMaterial("E7V96A", cableCount2M, storageArray.Name));
                    }
                }
            }
            return materials;
        }

        private static List<Material> GetHbaSKUs(StorageArray storageArray)
        {
            List<Material> materials = new List<Material>();
            if (storageArray != null)
            {
                // Each network port type produces a line only when its specification is present
                // and its quantity is positive. The part number is TypeA or TypeB and its
                // description comes from the catalog.
                if (storageArray.NetworkConfig.SpecsTypeA != null && storageArray.NetworkConfig.QuantityA > 0)
                {
                    materials.Add(GetMaterial(storageArray.NetworkConfig.TypeA, storageArray.NetworkConfig.QuantityA, storageArray.Name));
                }
                if (storageArray.NetworkConfig.SpecsTypeB != null && storageArray.NetworkConfig.QuantityB > 0)
                {
                    materials.Add(GetMaterial(storageArray.NetworkConfig.TypeB, storageArray.NetworkConfig.QuantityB, storageArray.Name));
                }
            }
            return materials;
        }


        /// <summary>
        /// Looks up a part by exact part number in the catalog. If the catalog is absent or has no
        /// match, a placeholder description is used, while part number and quantity are always
        /// kept.
        /// </summary>
        private static Material GetMaterial(string partNumber, int quantity, string name)
        {
            var spec = QuickSpecs.Data?.SKUs.Where(x => x.PartNumber == partNumber).FirstOrDefault();
            var description = spec != null ? spec.Description : "*** Description Not Available ***";
            return new Material { GroupName = name, PartNumber = partNumber, Description = description, Quantity = quantity };
        }

    }
}
