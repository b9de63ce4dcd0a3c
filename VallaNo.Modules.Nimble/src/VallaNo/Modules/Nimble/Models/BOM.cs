/*
 * Bill of materials that serializes to XML under a Root element with one Row per Material;
 * TotalPrice sums the prices, and null prices add nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace VallaNo.Modules.Nimble.Models
{
    [Serializable]
    [XmlRoot("Root")]
    public class BOM
    {
        public string Header { get; set; }
        public string SubHeader { get; set; }

        public double? TotalPrice => this.Materials.Sum(x => x.Price);

        [XmlElement("Row")]
        public List<Material> Materials { get; set; }

        public BOM()
        {
            this.Materials = new List<Material>();
        }
    }
}
