using System;

namespace Nimble.Data.Model
{
    /// <summary>
    /// A part number with its descriptions and the product code it stands for.
    /// </summary>
    [Serializable]
    public class SKU
    {
        public string PartNumber { get; set; }
        public string Description { get; set; }
        public string ShortDescription { get; set; }
        public string NimbleSKU { get; set; }
        public string NimbleSKUtype { get; set; }

        public string GetDescription(bool useShort)
        {
            return useShort ? ShortDescription : Description;
        }
    }

    /// <summary>
    /// A support service; Description is a format string taking the number of years.
    /// </summary>
    public class ServiceSKU
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
        public string DisplayName { get; set; }
        public string Category { get; set; }
        public bool DMR { get; set; }
        public string Note { get; set; }
    }

    /// <summary>
    /// A row of a dynamic part sheet.
    /// </summary>
    [Serializable]
    public class NimbleSKU
    {
        public int unique_id { get; set; }
        public string dynamic_sku { get; set; }
        public string product_family { get; set; }
        public string product { get; set; }
        public string component_type { get; set; }
        public string component { get; set; }
        public string draroro_product_sku { get; set; }
        public string description { get; set; }
        public string dynamic_sku_name { get; set; }
        public int sku_valid_for_upgrades_only { get; set; }
        public DateTime start_date { get; set; }
        public DateTime end_date { get; set; }
        public string first_release { get; set; }
    }

    /// <summary>
    /// An entry of the valid dynamic part list.
    /// </summary>
    [Serializable]
    public class ValidSKU
    {
    }
}
