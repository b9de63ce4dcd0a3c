using System;
using System.Collections.Generic;

namespace Nimble.Data.Model
{
    /// <summary>
    /// A host network card of the older models: up to two port groups (A and B) on one card.
    /// </summary>
    [Serializable]
    public class NIC
    {
        public string Name { get; set; }
        public string SKU { get; set; }
        public string Key { get; set; }
        public string Description { get; set; }
        public string TypeA { get; set; }
        public string PortsLabelA { get; set; }
        public int PortsA { get; set; }
        public string TypeB { get; set; }
        public string PortsLabelB { get; set; }
        public int PortsB { get; set; }
        public int PCISlots { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string ComponentType { get; set; }
        public HashSet<string> Systems { get; set; }

        public int TotalPorts => PortsA + PortsB;
    }

    /// <summary>
    /// A PCIe network card of the Gen5 models; an empty instance stands for an empty slot.
    /// </summary>
    [Serializable]
    public class PCI
    {
        public string Name { get; set; }
        public string SKU { get; set; }
        public string Key { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public int Ports { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string ComponentType { get; set; }
        public bool Active { get; set; }
    }

    /// <summary>
    /// A set of network cards of one type and their total port count.
    /// </summary>
    public class PortsBundle
    {
        public string Type { get; set; }
        public int TotalPorts { get; set; }
        public IEnumerable<PCI> Adapters { get; set; }
    }
}
