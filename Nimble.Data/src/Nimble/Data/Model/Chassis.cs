using System;
using System.Collections.Generic;

namespace Nimble.Data.Model
{
    /// <summary>
    /// A controller (ComponentType "Controller") or an expansion shelf ("Chassis").
    /// </summary>
    [Serializable]
    public class Chassis
    {
        public string Name { get; set; }
        public string SKU { get; set; }
        public string Category { get; set; }
        public int CategoryOrder { get; set; }
        public string Description { get; set; }
        public string ComponentType { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool Active { get; set; }
        public bool UpgradeOnly { get; set; }
        public string PowerConnector { get; set; }
        public string InputVoltage { get; set; }
        public int MinInputVoltage { get; set; }
        public int Power { get; set; }
        public int Cooling { get; set; }
        public double Weight { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public double Depth { get; set; }
        public int RackU { get; set; }
        public int MaxCapacityTB { get; set; }
        public int MinCapacityTB { get; set; }
        public int MaxCacheTB { get; set; }
        public double MaxDedupCapacityTB { get; set; }
        public int MinSSDsForDedup { get; set; }
        public bool IsGen5 { get; set; }
        public int PCISlots { get; set; }
        public int SSD_Banks { get; set; }
        public int ChassisMax { get; set; }

        /// <summary>
        /// Systems (controller names) a shelf can be attached to; null for controllers.
        /// </summary>
        public HashSet<string> Systems { get; set; }

        /// <summary>
        /// Hybrid (HDD with flash cache) models are the "Adaptive Flash Array" category.
        /// </summary>
        public bool IsHybrid => Category == "Adaptive Flash Array";
    }
}
