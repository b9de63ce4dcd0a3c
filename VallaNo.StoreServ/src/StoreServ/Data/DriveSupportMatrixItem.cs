/*
 * One row of a drive support matrix read from JSON: a drive model as supported on one System, with
 * its capacity, interface, manufacturer data and sellable SKUs.
 */
using System;
using System.Collections.Generic;

namespace VallaNo.StoreServ.Data
{
    /// <summary>
    /// Used for deserializing the JSON data in DRARORO3PARKB_0001.json.
    /// </summary>
    [Serializable]
    public class DriveSupportMatrixItem
    {
        public int Id { get; set; }
        /// <summary>
        /// CapacityGB is an int here, while DriveSpecifications holds capacity as a long.
        /// </summary>
        public int CapacityGB { get; set; }
        public string InterfaceProtocol { get; set; }
        public string Type { get; set; }
        public string FormFactor { get; set; }
        public string System { get; set; }
        public string Manufacturer { get; set; }
        public string ManufacturerModel { get; set; }
        public DateTime DateIntroduced { get; set; }
        public string UpgradeSKU { get; set; }
        /// <summary>
        /// SKU holds every part number for the drive, UpgradeSKU a single one.
        /// </summary>
        public List<string> SKU { get; set; }
        public string InterfaceSpeed { get; set; }
        public string DriveFamilyName { get; set; }
        public bool IsSelfEncryptedDrive { get; set; }
        public string Model { get; set; }
    }
}
