/*
 * XML model rooted at Items: each Item stores its fields as attributes and may nest further Items.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace StoreServ.Data.Model
{
    [Serializable]
    [XmlRoot("Items")]
    public class OCA : List<Item>
    {
        public OCA()
        { }
    }

    [Serializable]
    public class Item
    {
        [XmlAttribute]
        public string Description { get; set; }
        [XmlAttribute]
        public string PartNumber { get; set; }
        [XmlAttribute]
        public int Quantity { get; set; }
        [XmlAttribute]
        public int Partition { get; set; }
        public List<Item> Items { get; set; }

        /// <summary>
        /// XmlSerializer finds this method by its name and leaves Partition out unless it is above
        /// zero.
        /// </summary>
        public bool ShouldSerializePartition()
        {
            return Partition > 0;
        }
    }
}
