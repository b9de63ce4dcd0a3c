/*
 * Data holder for a network adapter's type, ports, part number, names and key.
 */
using System;

namespace VallaNo.Modules.Nimble.Models
{
    public class NetworkAdapter
    {
        public int Ports { get; set; }
        public string Type { get; set; }
        public string PartNumber { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public string Key { get; set; }

        /// <summary>
        /// Type, then port count with a "p" suffix, then part number in brackets.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}p [{2}]", Type, Ports, PartNumber);
        }
    }
}
