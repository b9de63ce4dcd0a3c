/*
 * One bill-of-materials line. DisplayName attributes label its columns Part, Description, Qty and
 * Price. Highlight comes from IHighlightable and is left out of JSON and XML output.
 */
using Newtonsoft.Json;
using VallaNo.Windows.Controls;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace VallaNo.Modules.Nimble.Models
{
    [Serializable]
    public class Material : IHighlightable
    {
        public string GroupName { get; set; }

        [DisplayName("Part")]
        public string PartNumber { get; set; }

        [DisplayName("Description")]
        public string Description { get; set; }

        [DisplayName("Qty")]
        public int Quantity { get; set; }

        [DisplayName("Price")]
        public double? Price { get; set; }

        public bool IsError { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        public bool Highlight { get; set; }

        /// <summary>
        /// Quantity, part number and description separated by spaces.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1} {2}", this.Quantity, this.PartNumber, this.Description);
        }
    }
}
