using System;

namespace VallaNo.Modules.Nimble.Models
{
    /// <summary>
    /// Reads a dynamic array SKU such as "HF40-2QT-21T-J": product, network, drive pack and an
    /// optional cache option, in that order.
    /// </summary>
    public class DynamicSKU
    {
        public DynamicSKU(string sku)
        {
            var keys = sku.Split(new[] { '-' }, 4);
            if (keys.Length < 3)
            {
                throw new FormatException("Invalid dynamic SKU: " + sku);
            }
            ProductKey = keys[0];
            NetworkKey = keys[1];
            DriveKey = keys[2];
            OptionKey = keys.Length > 3 ? keys[3] : null;
        }

        public string ProductKey { get; }
        public string NetworkKey { get; }
        public string DriveKey { get; }
        public string OptionKey { get; }
    }
}
