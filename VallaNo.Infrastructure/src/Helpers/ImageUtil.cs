/*
 * Converts WPF images to encoded byte arrays and back. Every ImageSource-to-bytes overload except
 * the first uses a new JpegBitmapEncoder, adds one frame and saves to a memory stream. The first
 * takes the caller's encoder and returns null when the source is not a BitmapSource;
 * ConvertByteArrayToBitmapImage reverses the process with a stream-backed BitmapImage.
 */
namespace VallaNo.Infrastructure.Helpers
{
	using System;
	using System.IO;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;

	public class ImageUtil
	{
		public static byte[] ConvertBitmapSourceToByteArray(BitmapEncoder encoder, ImageSource imageSource)
		{
			byte[] bytes = null;
			var source = imageSource as BitmapSource;
			if (source != null)
			{
				// The frame is added to the caller's encoder, so a new encoder is needed for each
				// call.
				encoder.Frames.Add(BitmapFrame.Create(source));
				using (var stream = new MemoryStream())
				{
					encoder.Save(stream);
					bytes = stream.ToArray();
				}
			}

			return bytes;
		}

		public static byte[] ConvertBitmapSourceToByteArray(BitmapSource image)
		{
			byte[] bytes;
			BitmapEncoder encoder = new JpegBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(image));
			using (var stream = new MemoryStream())
			{
				encoder.Save(stream);
				bytes = stream.ToArray();
			}

			return bytes;
		}

		public static byte[] ConvertBitmapSourceToByteArray(ImageSource imageSource)
		{
			// Unlike the encoder overload, this one has no null result for a non-bitmap source;
			// the cast result goes straight to BitmapFrame.Create.
			var source = imageSource as BitmapSource;
			byte[] bytes;
			BitmapEncoder encoder = new JpegBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(source));
			using (var stream = new MemoryStream())
			{
				encoder.Save(stream);
				bytes = stream.ToArray();
			}

			return bytes;
		}

		public static byte[] ConvertBitmapSourceToByteArray(Uri uri)
		{
			var bitmapSource = new BitmapImage(uri);
			byte[] bytes;
			BitmapEncoder encoder = new JpegBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
			using (var stream = new MemoryStream())
			{
				encoder.Save(stream);
				bytes = stream.ToArray();
			}

			return bytes;
		}

		public static byte[] ConvertBitmapSourceToByteArray(string filepath)
		{
			// The path is turned into a Uri, so it must be absolute; new Uri throws
			// UriFormatException for a relative path.
			var bitmapSource = new BitmapImage(new Uri(filepath));
			byte[] bytes;
			BitmapEncoder encoder = new JpegBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
			using (var stream = new MemoryStream())
			{
				encoder.Save(stream);
				bytes = stream.ToArray();
			}

			return bytes;
		}

		public static BitmapImage ConvertByteArrayToBitmapImage(byte[] bytes)
		{
			// The stream stays open because the image reads from StreamSource; with the default
			// cache option it may read after EndInit.
			var stream = new MemoryStream(bytes);
			stream.Seek(0, SeekOrigin.Begin);
			var image = new BitmapImage();
			image.BeginInit();
			image.StreamSource = stream;
			image.EndInit();

			return image;
		}
	}
}
