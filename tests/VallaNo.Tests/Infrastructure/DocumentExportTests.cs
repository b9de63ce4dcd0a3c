/*
 * Builds a small Telerik flow document with text, a DOCVARIABLE field, a two-row table and a
 * document variable. It writes the document through DocumentExporterHelpers.WriteDocument, which
 * chooses DOCX or PDF by the path's extension. The DOCX test reopens the file with the Open XML
 * SDK and reads its text. The PDF test lists the page's content-stream operators with PdfSharp.
 * Each test writes to a random temporary path and deletes the file in finally.
 */
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using Telerik.Windows.Documents.Flow.Model;
using Telerik.Windows.Documents.Flow.Model.Editing;
using VallaNo.Infrastructure.Documents;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

namespace VallaNo.Tests.Infrastructure
{
    public class DocumentExportTests
    {
        private static RadFlowDocument Report()
        {
            var document = new RadFlowDocument();
            var editor = new RadFlowDocumentEditor(document);
            editor.InsertText("Bill of materials for ");
            // The field's shown result is the placeholder "<<Model>>", yet the DOCX check expects
            // "HF40". The variable added at the end of this method therefore supplies the text,
            // even though the field is inserted first.
            editor.InsertField("DOCVARIABLE Model", "<<Model>>");
            var table = editor.InsertTable();
            foreach (var values in new[] { new[] { "SKU", "Qty" }, new[] { "Q8B69A", "2" } })
            {
                var row = table.Rows.AddTableRow();
                foreach (var value in values) row.AddTableCellText(value);
            }
            document.DocumentVariables.Add("Model", "HF40");
            return document;
        }

        [Fact]
        public void WritesDocxWithTextTableAndVariables()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".docx");
            try
            {
                DocumentExporterHelpers.WriteDocument(Report(), path);
                using (var package = WordprocessingDocument.Open(path, false))
                {
                    var body = package.MainDocumentPart.Document.Body;
                    Assert.Equal("Bill of materials for HF40", string.Concat(body.Elements<W.Paragraph>().First().Descendants<W.Text>().Select(t => t.Text)));
                    // Cells are read in document order, row by row: the header row, then the data
                    // row.
                    var cells = body.Elements<W.Table>().Single().Descendants<W.TableCell>().Select(c => c.InnerText);
                    Assert.Equal(new[] { "SKU", "Qty", "Q8B69A", "2" }, cells);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void WritesPdfWhenTheExtensionIsPdf()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
            try
            {
                DocumentExporterHelpers.WriteDocument(Report(), path);
                // Import mode opens the file read-only, which is enough to count pages and read
                // content streams.
                var pdf = PdfReader.Open(path, PdfDocumentOpenMode.Import);
                Assert.Equal(1, pdf.PageCount);
                var operators = ContentReader.ReadContent(pdf.Pages[0]).OfType<COperator>().Select(o => o.OpCode.OpCodeName).ToList();
                // Each Tj operator shows a text string, so at least 4 are needed for the four
                // table cells. The re operator shows that at least one rectangle was drawn.
                Assert.True(operators.Count(o => o == OpCodeName.Tj) >= 4);
                Assert.Contains(OpCodeName.re, operators);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
