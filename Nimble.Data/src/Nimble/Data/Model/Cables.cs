/*
 * Two serializable catalogue records for cabling with no logic. A power cord is described by its
 * region, connector, standard and electrical rating. A SAS cable is described by its category,
 * quantity and length, and both carry a part number and short and long descriptions.
 */
using System;

namespace Nimble.Data.Model
{
    [Serializable]
    public class PowerCord
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ProductFamily { get; set; }
        public string SKU { get; set; }
        public string CountryCode { get; set; }
        public string Country { get; set; }
        public string ConnectorType { get; set; }
        public string Standard { get; set; }
        /// <summary>
        /// MaxRating is kept as text, separate from the whole-number Volts and Amp, so nothing here
        /// derives one from the others.
        /// </summary>
        public string MaxRating { get; set; }
        public int Volts { get; set; }
        public int Amp { get; set; }
        public string Lenght { get; set; }
        public string ShortDescription { get; set; }
        public string LongDescription { get; set; }
    }

    [Serializable]
    public class SasCable
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ProductFamily { get; set; }
        public string ProductCategory { get; set; }
        public string SKU { get; set; }
        public int Quantity { get; set; }
        public int Length { get; set; }
        public string ShortDescription { get; set; }
        public string LongDescription { get; set; }
    }
}
