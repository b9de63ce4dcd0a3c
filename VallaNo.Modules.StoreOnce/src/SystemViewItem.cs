/*
 * A bindable row for a system view dialog that holds a product's SKU, name and image URI, each
 * raising change notification through SetProperty. Unlike SystemDesignerItem, it carries no
 * drive-size or kit data.
 */
using System;
using VallaNo.Data;

namespace VallaNo.Modules.StoreOnce.ViewModels
{ 
    /// <summary>Represents an item in the system view dialog.</summary>
    public class SystemViewItem : Bindable
    {
        #region Public interface

        public SystemViewItem()
        {
        }
        public SystemViewItem(string sku, string name, Uri imageUri)
        {
            this.SKU = sku;
            this.Name = name;
            this.ImageUri = imageUri;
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

        #endregion Public interface
    }
}
