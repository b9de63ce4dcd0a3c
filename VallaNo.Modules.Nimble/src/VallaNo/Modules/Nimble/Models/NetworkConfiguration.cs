/*
 * Holds a storage array's network configuration and derives a summary key from its PCI slots.
 * Setting Slots or NetworkSKU runs OnConfigurationChanged, which rebuilds NetworkKey and then
 * reports a Network change to Parent.
 */
using Newtonsoft.Json;
using Nimble.Data.Model;
using VallaNo.Modules.Nimble.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaNo.Modules.Nimble.Models
{
    [Serializable]
    public class NetworkConfiguration : BindableBase
    {
        [JsonIgnore]
        public StorageArray Parent { get; set; }

        private string networkKey = "2OBT";
        public NetworkConfiguration(StorageArray parent)
        {
            this.Parent = parent;
        }

        void OnConfigurationChanged()
        {
            // The key is rebuilt before the parent is notified, so the parent sees the new value.
            this.UpdateNetworkKey();
            this.Parent?.OnConfigurationChanged(NimbleComponent.Network);
        }

        void UpdateNetworkKey()
        {
            if (this.Slots?.Any() == true)
            {
                NetworkKey = String.Empty;
                // Each Type group appends one token, in order of first appearance. Two slots with
                // "Q" keys ending in "4" give "2Q4"; ports 2 and 2 with a key ending "T" give
                // "4T".
                foreach (var group in this.Slots.GroupBy(x => x.Type))
                {
                    // A null key fails this test, so its group uses the port sum.
                    if (group.All(x => x.Key?.StartsWith("Q") ?? false))
                    {
                        var count = group.Count() > 1 ? $"{group.Count()}Q" : "Q";
                        NetworkKey = $"{NetworkKey}{count}{group.First()?.Key?.Last()}";
                    }
                    else
                    {
                        var count = group.Sum(x => x.Ports);
                        NetworkKey = $"{NetworkKey}{count}{group.First()?.Key?.Last()}";
                    }
                }
            }
            else if (String.IsNullOrEmpty(this.NetworkSKU))
            {
                // With no slots and an SKU set, the previous key is kept.
                this.NetworkKey = "2OBT";
            }
        }

        public override string ToString()
        {
            if (!String.IsNullOrEmpty(this.NetworkSKU))
            {
                return this.NetworkKey + " (" + this.NetworkSKU + ")";
            }

            return this.NetworkKey ?? "";
        }

        private string networkSKU;
        public string NetworkSKU
        {
            get { return networkSKU; }
            set { this.SetProperty(ref networkSKU, value, this.OnConfigurationChanged); }
        }

        public string NetworkKey 
        {
            get { return this.networkKey; }
            // This setter does not trigger OnConfigurationChanged, so UpdateNetworkKey can assign
            // it without recursing.
            set { this.SetProperty(ref networkKey, value); }
        }

        IEnumerable<PCI> _slots;
        public IEnumerable<PCI> Slots
        {
            get { return _slots; }
            set { this.SetProperty(ref _slots, value, this.OnConfigurationChanged); }
        }
    }
}
