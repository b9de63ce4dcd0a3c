using VallaNo.Windows.Controls;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace VallaNo.StoreServ
{
    /// <summary>
    /// One row of the bill of materials.
    /// </summary>
    [Serializable]
    public class Material : IHighlightable
    {
        /// <summary>
        /// Hardware Components
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Part Number
        /// </summary>
        [DisplayName("Part")]
        public string PartNumber { get; set; }

        /// <summary>
        /// Part Name
        /// </summary>
        [DisplayName("Description")]
        public string Description { get; set; }

        /// <summary>
        /// Quantity
        /// </summary>
        [DisplayName("Qty")]
        public int Quantity { get; set; }

        /// <summary>
        /// Part Price
        /// </summary>
        [DisplayName("Price")]
        public double? Price { get; set; }

        /// <summary>
        /// Unit Price
        /// </summary>
        [DisplayName("UnitPrice")]
        public double? UnitPrice { get; set; }

        /// <summary>
        /// Is this an item that was requested to be in the BOM, but was not found
        /// </summary>
        public bool IsError { get; set; }

        /// <summary>
        /// Display-only state, left out of JSON and XML output.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public bool Highlight { get; set; }

        public override string ToString()
        {
            return $"{Quantity} {PartNumber} {Description}";
        }
    }
}
