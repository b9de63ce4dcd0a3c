using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VallaNo.StoreOnce.Data;

namespace VallaNo.StoreOnce.Media
{
    /// <summary>
    /// Front-view images of products: each element's catalogue image (ImageUri), and the topper shipped with these controls.
    /// </summary>
    public static class ProductMedia
    {
        private const string TOPPER_URI = "pack://application:,,,/VallaNoStoreOnceControls;component/Resources/Topper.png";

        public static ImageSource GetHeadImage(ProductModel product) => Load(product.ImageUri);

        public static ImageSource GetTopperImage(ProductModel product) => Load(new Uri(TOPPER_URI));

        public static ImageSource GetDrawerImage(Drawer drawer) => Load(drawer.ImageUri);

        public static ImageSource GetKitImage(CapacityKit kit) => Load(kit.ImageUri);

        /// <summary>A component path such as "/Assembly;component/..." is taken from the application's pack.</summary>
        private static ImageSource Load(Uri uri)
        {
            if (uri == null) return null;
            return new BitmapImage(uri.IsAbsoluteUri && uri.Scheme != Uri.UriSchemeFile ? uri : new Uri("pack://application:,,," + uri.OriginalString));
        }
    }
}
