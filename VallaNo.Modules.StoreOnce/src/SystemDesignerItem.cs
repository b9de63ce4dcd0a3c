/*
 * A bindable row describing one expandable product in a designer dialog: SKU, name, image, drive
 * size and a kit count with minimum and maximum bounds. Each property raises change notification
 * through SetProperty, and only the full constructor clamps the count to the bounds.
 */
using System;
using VallaNo.Data;
using VallaNo.StoreOnce.Data;

namespace VallaNo.Modules.StoreOnce.ViewModels
{ 
    /// <summary>Represents an item in the expansion drives dialog.</summary>
    public class SystemDesignerItem : Bindable
    {
        #region Public interface

        public SystemDesignerItem()
        {
        }
        /// <summary>
        /// Builds from a catalog product with a minimum of 0 and a requested count of 0, so Count
        /// starts at 0 and MaximumKits comes from product.MaxKits.
        /// </summary>
        public SystemDesignerItem(CatalogProduct product)
            : this(product.SKU, product.Name, product.ImageUri, product.DriveSize, 0, product.MaxKits, 0)
        {
        }
        public SystemDesignerItem(string sku, string name, Uri imageUri, double driveSize, uint minKits, uint maxKits, uint kitCount)
        {
            this.SKU = sku;
            this.Name = name;
            this.ImageUri = imageUri;
            this.DriveSize = driveSize;
            this.MinimumKits = minKits;
            this.MaximumKits = maxKits;
            // Clamps the requested count to [MinimumKits, MaximumKits]. With min 1 and max 4, a
            // kitCount of 6 gives 4 and a kitCount of 0 gives 1. If min exceeds max, min wins. The
            // Count setter itself does not clamp.
            this.Count = Math.Max(this.MinimumKits, Math.Min(this.MaximumKits, kitCount));
        }

        public string SKU
        {
            get { return _SKU; }
            set { this.SetProperty(ref _SKU, value, "SKU"); }
        }
        private string _SKU;
        public string Name
        {
            get { return _Name; }
            set { this.SetProperty(ref _Name, value, "Name"); }
        }
        private string _Name;
        public Uri ImageUri
        {
            get { return _ImageUri; }
            set { this.SetProperty(ref this._ImageUri, value, "ImageUri"); }
        }
        private Uri _ImageUri;
        public double DriveSize
        {
            get { return _DriveSize; }
            set { this.SetProperty(ref _DriveSize, value, "DriveSize"); }
        }
        /// <summary>
        /// The 4.0 default only survives the parameterless constructor; the other constructors
        /// overwrite it.
        /// </summary>
        private double _DriveSize = 4.0;
        public uint MinimumKits
        {
            get { return _MinimumKits; }
            set { this.SetProperty(ref _MinimumKits, value, "MinimumKits"); }
        }
        private uint _MinimumKits;
        public uint MaximumKits
        {
            get { return _MaximumKits; }
            set { this.SetProperty(ref _MaximumKits, value, "MaximumKits"); }
        }
        private uint _MaximumKits;
        public uint Count
        {
            get { return _Count; }
            set { this.SetProperty(ref _Count, value, "Count"); }
        }
        private uint _Count;

        #endregion Public interface
    }
}
