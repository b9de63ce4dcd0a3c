/*
 * Loads DOCX templates into RadFlowDocument objects and writes documents out as PDF or DOCX.
 * OpenDocumentTemplate picks between a file on disk and a manifest resource, which are both
 * imported with DocxFormatProvider. It turns any failure into a message box and a null result.
 * SaveAs runs WriteDocument, then offers to open the written file and deals with IO failures
 * interactively.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using Telerik.Windows.Documents.Common.FormatProviders;
using Telerik.Windows.Documents.Flow.FormatProviders.Docx;
using Telerik.Windows.Documents.Flow.FormatProviders.Pdf;
using Telerik.Windows.Documents.Flow.Model;

namespace VallaNo.Infrastructure.Documents
{
  public class DocumentExporterHelpers
  {
    public static RadFlowDocument OpenDocumentTemplate(DocumentResourceMoniker document)
    {
      try
      {
        // A file at the template path takes priority over the embedded resource.
        return File.Exists(document.Filename)
          ? OpenDocumentTemplateFile(document)
          : OpenDocumentTemplateResource(document);
      }
      catch (Exception exception)
      {
        MessageBox.Show(Application.Current.MainWindow, exception.Message, "VallaNo", MessageBoxButton.OK, MessageBoxImage.Hand);
      }
      // Reached only after an exception has been shown, so callers must handle a null document.
      return null;
    }

    public static RadFlowDocument OpenDocumentTemplateFile(DocumentResourceMoniker document)
    {
      IFormatProvider<RadFlowDocument> formatProvider = new DocxFormatProvider();
      using (Stream input = File.OpenRead(document.Filename))
      {
        return formatProvider.Import(input);
      }
    }

    public static RadFlowDocument OpenDocumentTemplateResource(DocumentResourceMoniker document)
    {
      IFormatProvider<RadFlowDocument> formatProvider = new DocxFormatProvider();
      // A null ResourceAssembly falls back to the assembly that contains this helper, so
      // ResourceName must then match a manifest name in that assembly.
      using (Stream stream = (document.ResourceAssembly ?? Assembly.GetExecutingAssembly()).GetManifestResourceStream(document.ResourceName))
      {
        return formatProvider.Import(stream);
      }
    }

    /// <summary>
    /// After writing, asks whether to open the file. A locked file prompts for a retry, and each
    /// "Yes" recurses. Other IO errors are shown in a message box.
    /// </summary>
    public static void SaveAs(RadFlowDocument document, string outputFilePath)
    {
      try
      {
        WriteDocument(document, outputFilePath);

        if (MessageBox.Show(string.Format(FrameworkResources.QueryOpenDocument, Path.GetFileName(outputFilePath)),
            "VallaNo", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          // Opens the file with the application the shell associates with its extension.
          Process.Start(outputFilePath);
        }
      }
      catch (IOException exception)
      {
        // Keeps the low 16 bits of the HRESULT and compares them with 32. Only that code takes the
        // retry path, and every other IOException just shows its message.
        if ((Marshal.GetHRForException(exception) & 0xffff) == 32)
        {
          string title = string.Empty;
          string text = exception.Message + Environment.NewLine + Environment.NewLine + FrameworkResources.QueryRetry;
          if (MessageBox.Show(Application.Current.MainWindow, text, title, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
          {
            SaveAs(document, outputFilePath);
          }
        }
        else
        {
          MessageBox.Show(Application.Current.MainWindow, exception.Message, "VallaNo", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    public static void WriteDocument(RadFlowDocument document, string outputFilePath)
    {
      // Checked before any delete, so an empty path never touches the file system.
      if (string.IsNullOrEmpty(outputFilePath))
      {
        throw new Exception("Output file path cannot be null");
      }

      // Deleting first means an existing file that is in use fails here with an IOException, which
      // SaveAs catches.
      if (File.Exists(outputFilePath)) File.Delete(outputFilePath);
      var extension = Path.GetExtension(outputFilePath);

      using (Stream stream = new FileStream(outputFilePath, FileMode.Create))
      {
        // Fields are refreshed before export so that field results in the written file are
        // current.
        document?.UpdateFields();

        // The comparison is exact and case-sensitive, so "report.PDF", any other extension, or no
        // extension at all is written as DOCX.
        if (extension.Equals(".pdf"))
        {
          IFormatProvider<RadFlowDocument> formatProvider = new PdfFormatProvider();
          formatProvider.Export(document, stream);
        }
        else
        {
          IFormatProvider<RadFlowDocument> formatProvider = new DocxFormatProvider();
          formatProvider.Export(document, stream);
        }
      }
    }
  }
}
