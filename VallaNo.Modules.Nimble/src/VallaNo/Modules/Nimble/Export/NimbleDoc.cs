/*
 * Builds and saves Word or PDF documents from DOCX templates, mainly the bill of materials of a
 * storage array. CreateBOM loads a page-size-specific template through OpenDocumentTemplate, which
 * prefers a file beside the program over an embedded resource. It then appends a material table
 * and hands the result to SaveAs. SaveAs writes through WriteDocument, offers to open the file,
 * and turns sharing-violation IO errors into a retry prompt.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

using VallaNo.Infrastructure;
using VallaNo.Modules.Nimble.Models;

using Telerik.Windows.Documents.Common.FormatProviders;
using Telerik.Windows.Documents.Flow.FormatProviders.Docx;
using Telerik.Windows.Documents.Flow.FormatProviders.Pdf;
using Telerik.Windows.Documents.Flow.Model;
using Telerik.Windows.Documents.Flow.Model.Editing;
using Telerik.Windows.Documents.Flow.Model.Styles;
using VallaNo.Infrastructure.Documents;

namespace VallaNo.Modules.Nimble.Export
{
    public static class NimbleDoc
    {
        /// <summary>
        /// Imports a DOCX from a disk path; the stream is closed once Import returns.
        /// </summary>
        public static RadFlowDocument OpenDocumentTemplateFile(string fileName)
        {
            var formatProvider = new DocxFormatProvider();

            using (Stream input = File.OpenRead(fileName))
            {
                return formatProvider.Import(input);
            }
        }

        public static RadFlowDocument OpenDocumentTemplateResource(string filename)
        {
            // The resource name is the Export.Templates namespace plus the file name.
            // GetManifestResourceStream returns null when no resource has that name, and the
            // caller catches the resulting failure.
            var resource = $"VallaNo.Modules.Nimble.Export.Templates.{filename}";
            var formatProvider = new DocxFormatProvider();

            using (Stream input = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
            {
                return formatProvider.Import(input);
            }
        }

        public static void WriteDocument(RadFlowDocument document, string outputFilePath)
        {
            if (string.IsNullOrEmpty(outputFilePath))
            {
                throw new Exception("Output file path cannot be null");
            }

            // The old file is deleted because FileMode.OpenOrCreate does not truncate. Writing a
            // shorter document over a longer file would otherwise leave stale trailing bytes.
            if (File.Exists(outputFilePath))
            {
                File.Delete(outputFilePath);
            }

            var ext = Path.GetExtension(outputFilePath);
            using (Stream output = new FileStream(outputFilePath, FileMode.OpenOrCreate))
            {
                // Fields are refreshed before export so values such as document variables appear
                // in the output.
                document?.UpdateFields();
                // The comparison is exact and with case. Only ".pdf" selects PDF, and every other
                // extension, including ".PDF", is written as DOCX.
                if(ext.Equals(".pdf"))
                {
                    var pdfFormatProvider = new PdfFormatProvider();
                    pdfFormatProvider.Export(document, output);
                }
                else
                {
                    var docxFormatProvider = new DocxFormatProvider();
                    docxFormatProvider.Export(document, output);
                }
            }
        }

        public static void SaveAs(RadFlowDocument document, string outputFilePath)
        {
            try
            {
                // An IOException from writing, such as a locked file, is handled by the first
                // catch below.
                WriteDocument(document, outputFilePath);

                var result = MessageBox.Show($"Would you like to open {Path.GetFileName(outputFilePath)} ?", "VallaNo", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    // Opens the saved file with whichever program the system has registered for
                    // its extension.
                    System.Diagnostics.Process.Start(outputFilePath);
                }
            }
            catch (IOException ex)
            {
                // A low word of 32 in the HRESULT is the Win32 sharing violation, meaning the file
                // is open in another program. Other IOExceptions are shown to the user.
                if ((Marshal.GetHRForException(ex) & 0xFFFF) == 32)
                {
                    string title = string.Empty;
                    string message = $"{ex.Message}{Environment.NewLine}{Environment.NewLine}Would you like to retry ?";

                    if (MessageBox.Show(Application.Current.MainWindow, message, title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        // Retrying recurses, so each new sharing violation prompts again until the
                        // write succeeds or the user answers No.
                        SaveAs(document, outputFilePath);
                    }
                }
                else
                {
                    MessageBox.Show(Application.Current.MainWindow, ex.Message, "VallaNo", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception)
            {
                // Every other exception is rethrown unchanged to the caller.
                throw;
            }
        }

        public static RadFlowDocument OpenDocumentTemplate(string filePath, PageSize pageSize = PageSize.Letter)
        {
            try
            {
                // Only the name part of filePath is kept. For example, "BOM.docx" with
                // PageSize.Letter becomes "BOM_Letter.docx".
                string filename = $"{Path.GetFileNameWithoutExtension(filePath)}_{pageSize}{Path.GetExtension(filePath)}";
                // The file check is relative to the current working directory, so a file there
                // overrides the embedded template of the same name.
                return File.Exists(filename) ? OpenDocumentTemplateFile(filename) : OpenDocumentTemplateResource(filename);
            }
            catch (Exception ex)
            {
                // Any load error is shown to the user, and null is returned; callers have to
                // handle null.
                MessageBox.Show(Application.Current.MainWindow, ex.Message, "VallaNo", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return null;
        }

        public static void CreateBOM(StorageArray SelectedArray, string filePath, bool showPricing = true, PageSize pageSize = PageSize.Letter)
        {
            // With no array or no bill of materials, nothing is created and no message is shown.
            var bom = SelectedArray?.BillOfMaterials;

            if (bom == null)
            {
                return;
            }

            string partNumberHeader = "Part";

            RadFlowDocument document = OpenDocumentTemplate("BOM.docx", pageSize);
            if(document == null) // If we can't load our template start with a new document unstyled document
            {
                document = new RadFlowDocument();
            }

            var documentEditor = new RadFlowDocumentEditor(document);

            // Trick for dynamically fill positional values
            document.DocumentVariables.Add("Model", SelectedArray.Model);

           // The header count must match the cells each row adds. That is why the price cell below
           // uses the same showPricing flag.
           string[] headers = showPricing ? new[] { "Qty", partNumberHeader, "Description", "Price" } : new[] { "Qty", partNumberHeader, "Description" };

            // The table spans the full text width.
            Table bomTable = new Table(document)
            {
                StyleId = "GridTable1Light-Accent1",
                PreferredWidth = new TableWidthUnit(TableWidthUnitType.Percent, 100),
            };

            var headerRow = bomTable.AddHeaders(headers, true);
            headerRow.Height = new TableRowHeight(HeightType.Exact, 20);
            
            foreach (var material in bom.Materials)
            {
                var row = bomTable.Rows.AddTableRow();
                // Data rows keep the same fixed 20-point height as the header row, so long
                // descriptions do not grow the row.
                row.Height = new TableRowHeight(HeightType.Exact, 20);

                row.AddTableCell(material.Quantity.ToString());

                row.AddTableCell(material.PartNumber);
                row.AddTableCell(material.Description);
                if (showPricing)
                {
                    // C0 formats as currency with no decimals in the current culture; under en-US,
                    // 1234.4 shows as "$1,234".
                    var assemblyPrice = row.AddTableCell($"{material.Price:C0}", Alignment.Right);
                    assemblyPrice.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Fixed, 60);
                }
            }

            // A new blank document has no sections, so one is added before First() is called
            // below.
            if (!document.Sections.Any())
            {
                var section = new Section(document);
                document.Sections.Add(section);
            }

            // The table goes after any content the template already has in its first section.
            document.Sections.First().Blocks.Add(bomTable);
            // Fields are updated again once the table is in place.
            document.UpdateFields();

            NimbleDoc.SaveAs(document, filePath);
        }
    }
}
