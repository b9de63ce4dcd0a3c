/*
 * Describes one drive option shown in the UI: a display name, an image and a size. Each property
 * change is routed through the inherited SetProperty.
 */
using System;
using VallaNo.Data;

namespace VallaNo.StoreOnce.Data
{
	[Serializable]
	public class DriveType : Bindable
	{
		private String _DisplayName;
		private Uri _ImageUri;
		private MemorySize _Size;

		public DriveType()
		{ }

		//	This constructor makes the display of the drive type options easier in the UI
		public DriveType(String displayName, String imageName, MemorySize size)
		{
			this.DisplayName = displayName;
			// The image name is appended to a fixed relative component resource path. For the
			// image to resolve, the name must be a file inside the DriveTypes folder.
			this.ImageUri = new Uri("/VallaNo.Modules.StoreOnce;component/Resources/DriveTypes/" + imageName, UriKind.Relative);
			this.Size = size;
		}

		public String DisplayName
		{
			get { return _DisplayName; }
			set { SetProperty(ref _DisplayName, value, nameof(DisplayName)); }
		}

		public Uri ImageUri
		{
			get { return _ImageUri; }
			set { SetProperty(ref _ImageUri, value, nameof(ImageUri)); }
		}

		public MemorySize Size
		{
			get { return _Size; }
			set { SetProperty(ref _Size, value, nameof(Size)); }
		}
	}
}
