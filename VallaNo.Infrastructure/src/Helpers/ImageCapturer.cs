/*
 * Renders WPF elements to bitmaps and sends them to image files, a memory stream or the clipboard.
 * CaptureScreen draws the element through a VisualBrush onto a white background sized to its
 * descendant bounds at the requested DPI. The file savers encode that bitmap with a BMP, JPEG or
 * PNG encoder. ExportToPng instead renders at the element's ActualWidth and ActualHeight without
 * the white fill. SaveAs(FrameworkElement) asks for a file name and chooses the encoder from its
 * extension.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VallaNo.Infrastructure.Helpers
{
  public static class ImageCapturer
  {
    public static void SaveToBmp(FrameworkElement visual, string fileName)
    {
      var encoder = new BmpBitmapEncoder();
      SaveAs(visual, fileName, encoder);
    }

    public static void SaveToJpeg(FrameworkElement visual, string fileName)
    {
      var encoder = new JpegBitmapEncoder();
      SaveAs(visual, fileName, encoder);
    }

    public static void SaveToPng(FrameworkElement visual, string fileName)
    {
      var encoder = new PngBitmapEncoder();
      SaveAs(visual, fileName, encoder);
    }

    public static MemoryStream ExportToPng(FrameworkElement visual)
    {
      var encoder = new PngBitmapEncoder();
      return Export(visual, encoder);
    }

    private static void SaveAs(FrameworkElement visual, string fileName, BitmapEncoder encoder)
    {
      // Forces a layout pass so the descendant bounds reflect the element's current size before
      // capture.
      visual.UpdateLayout();
      encoder.Frames.Add(BitmapFrame.Create(CaptureScreen(visual, 96, 96)));
      using (var stream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write))
      {
        encoder.Save(stream);
      }
    }

    private static MemoryStream Export(FrameworkElement visual, BitmapEncoder encoder)
    {
      var bitmap = Encode(visual, encoder);
      encoder.Frames.Add(BitmapFrame.Create(bitmap));
      var stream = new MemoryStream();
      encoder.Save(stream); //this will save it, into the given stream (and not into the file)
      // The stream is returned positioned at its end, so callers must seek to the start or use
      // ToArray to read it, and they own its disposal.
      return stream;
    }

    private static RenderTargetBitmap Encode(FrameworkElement visual, BitmapEncoder encoder)
    {
      // Pixel size is ActualWidth and ActualHeight truncated to int. For example, 100.7 by 50.2
      // gives a 100 by 50 bitmap at 96 DPI.
      var bitmap = new RenderTargetBitmap((int) visual.ActualWidth, (int) visual.ActualHeight, 96, 96, PixelFormats.Pbgra32);
      var bounds = VisualTreeHelper.GetDescendantBounds(visual);

      var dvg = new DrawingVisual();
      using (var context = dvg.RenderOpen())
      {
        var vb = new VisualBrush(visual);
        context.DrawRectangle(vb, null, new Rect(new Point(0, 0), bounds.Size));
      }

      bitmap.Render(dvg);
      return bitmap;
    }

    public static void CopyToClipboard(FrameworkElement visual)
    {
      Clipboard.SetImage(CaptureScreen(visual, 96, 96));
    }

    public static BitmapSource CaptureScreen(Visual target, double dpiX, double dpiY)
    {
      if (target == null)
        return null;

      var bounds = VisualTreeHelper.GetDescendantBounds(target);
      // Scales from 96-DPI units to pixels. Bounds of 200 by 100 at 144 DPI give a 300 by 150
      // bitmap: the same physical size with more pixels.
      var rtb = new RenderTargetBitmap((int) (bounds.Width*dpiX/96.0), (int) (bounds.Height*dpiY/96.0), dpiX, dpiY, PixelFormats.Pbgra32);

      var dvg = new DrawingVisual();
      using (var context = dvg.RenderOpen())
      {
        var vb = new VisualBrush(target);
        // The white fill is drawn first so transparent areas of the element come out white in
        // every format.
        context.DrawRectangle(Brushes.White, null, new Rect(new Point(0, 0), bounds.Size));
        context.DrawRectangle(vb, null, new Rect(new Point(0, 0), bounds.Size));
      }

      rtb.Render(dvg);
      return rtb;
    }

    public static void SaveAs(FrameworkElement visual)
    {
      try
      {
        var saveDialog = new SaveFileDialog
        {
          FileName = "Config",
          DefaultExt = ".png",
          Filter = "PNG Portable Network Graphic Format (*.png)|*.png|JPEG File Interchange Format (*.jpg))|*.jpg|Device Independent Bitmap (*.bmp)|*.bmp"
        };
        if (saveDialog.ShowDialog() != true)
          return;
        var fileName = saveDialog.FileName;
        var extension = Path.GetExtension(fileName);
        // The extension match is case-sensitive, so ".JPG" or any unmatched extension is encoded
        // as PNG under the chosen file name.
        switch (extension)
        {
          case ".bmp":
            SaveToBmp(visual, fileName);
            break;
          case ".jpg":
            SaveToJpeg(visual, fileName);
            break;
          default:
            SaveToPng(visual, fileName);
            break;
        }
      }
      catch (Exception ex)
      {
        // Errors from the dialog, from rendering or from the file write all end here as a plain
        // message box.
        MessageBox.Show(ex.Message);
      }
    }
  }
}
