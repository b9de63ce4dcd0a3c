/*
 * Bill of materials serialized as XML under a Root element, one Row per Material; the constructor
 * starts with an empty list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VallaNo.StoreServ
{
    [Serializable]
    [XmlRoot("Root")]
    public class BOM
    {
        public string Header { get; set; }
        public string SubHeader { get; set; }

        [XmlElement("Row")]
        public List<Material> Materials { get; set; }

        public BOM()
        {
            Materials = new List<Material>();
        }
    }
}
