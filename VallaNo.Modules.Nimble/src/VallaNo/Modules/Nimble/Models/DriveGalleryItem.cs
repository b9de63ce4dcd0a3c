using Prism.Mvvm;

namespace VallaNo.Modules.Nimble.Models
{
	/// <summary>
	/// Selectable entry in a drive picker; Object holds the item it stands for, and SKU its part
	/// code.
	/// </summary>
	public class DriveGalleryItem : BindableBase
	{
		private string name;
		public string Name
		{
			get { return name; }
			set { SetProperty(ref name, value); }
		}

		private string description;
		public string Description
		{
			get { return description; }
			set { SetProperty(ref description, value); }
		}
        private string _tooltip;
        public string Tooltip
        {
            get { return _tooltip; }
            set { SetProperty(ref _tooltip, value); }
        }


        private bool isSelected;
		public bool IsSelected
		{
			get { return isSelected; }
			set { SetProperty(ref isSelected, value); }
		}

		private object obj;
		public object Object
		{
			get { return obj; }
			set { SetProperty(ref obj, value); }
		}

        private string sku;

        public string SKU
        {
            get { return sku; }
            set { SetProperty(ref sku, value); }
        }

    }
}
