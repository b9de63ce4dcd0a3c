// Stand-in for the Telerik DOCX format provider, written for this project: writes and reads the flow
// document model through DocumentFormat.OpenXml (paragraphs, runs, fields, tables, images, headers,
// footers, document variables, the styles part and the page size and margins).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Telerik.Windows.Documents.Common.FormatProviders;
using Telerik.Windows.Documents.Flow.Model;
using Telerik.Windows.Documents.Flow.Model.Fields;
using Telerik.Windows.Documents.Flow.Model.Styles;
using Telerik.Windows.Documents.Spreadsheet.Model;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Telerik.Windows.Documents.Flow.FormatProviders.Docx
{
    public class DocxFormatProvider : IFormatProvider<RadFlowDocument>
    {
        private const double Twips = 15; // per device-independent pixel

        public void Export(RadFlowDocument document, Stream output)
        {
            using (var package = WordprocessingDocument.Create(output, WordprocessingDocumentType.Document))
            {
                var main = package.AddMainDocumentPart();
                var body = new W.Body();
                main.Document = new W.Document(body);
                if (document.StylesPart != null)
                {
                    using (var styles = new MemoryStream(document.StylesPart)) main.AddNewPart<StyleDefinitionsPart>().FeedData(styles);
                }
                var sectionProperties = new W.SectionProperties();
                // All sections' blocks go into one body under a single set of section properties,
                // with page size and margins from the first section only, so several sections come
                // out as one; Telerik's provider writes each section with its own properties.
                foreach (var section in document.Sections)
                {
                    foreach (var block in section.Blocks) body.Append(WriteBlock(main, block));
                    // Only the Default header and footer of the first section that has one are
                    // written; Telerik's provider also writes first-page and even-page headers and
                    // footers for every section.
                    if (section.Headers.Default != null && !sectionProperties.Elements<W.HeaderReference>().Any())
                    {
                        var part = main.AddNewPart<HeaderPart>();
                        part.Header = new W.Header(WriteBlocks(part, section.Headers.Default));
                        sectionProperties.Append(new W.HeaderReference { Type = W.HeaderFooterValues.Default, Id = main.GetIdOfPart(part) });
                    }
                    if (section.Footers.Default != null && !sectionProperties.Elements<W.FooterReference>().Any())
                    {
                        var part = main.AddNewPart<FooterPart>();
                        part.Footer = new W.Footer(WriteBlocks(part, section.Footers.Default));
                        sectionProperties.Append(new W.FooterReference { Type = W.HeaderFooterValues.Default, Id = main.GetIdOfPart(part) });
                    }
                }
                var first = document.Sections.FirstOrDefault();
                if (first != null)
                {
                    sectionProperties.Append(new W.PageSize { Width = (uint)Math.Round(first.PageWidth * Twips), Height = (uint)Math.Round(first.PageHeight * Twips) });
                    if (first.PageMargins != null) sectionProperties.Append(first.PageMargins.CloneNode(true));
                }
                body.Append(sectionProperties);
                if (document.DocumentVariables.Any())
                {
                    var settings = main.AddNewPart<DocumentSettingsPart>();
                    settings.Settings = new W.Settings(new W.DocumentVariables(
                        document.DocumentVariables.Select(v => new W.DocumentVariable { Name = v.Key, Val = v.Value })));
                }
            }
        }

        public RadFlowDocument Import(Stream input)
        {
            var document = new RadFlowDocument();
            using (var package = WordprocessingDocument.Open(input, false))
            {
                var main = package.MainDocumentPart;
                // The whole body is read into one new section, and only the first header part and
                // the first footer part are read; Telerik's provider rebuilds each section with
                // its own headers and footers.
                var section = document.Sections.AddSection();
                ReadBlocks(main.Document.Body, section);
                var sectionProperties = main.Document.Body.GetFirstChild<W.SectionProperties>();
                var pageSize = sectionProperties?.GetFirstChild<W.PageSize>();
                if (pageSize?.Width != null && pageSize.Height != null)
                {
                    section.PageWidth = pageSize.Width.Value / Twips;
                    section.PageHeight = pageSize.Height.Value / Twips;
                }
                section.PageMargins = sectionProperties?.GetFirstChild<W.PageMargin>()?.CloneNode(true) as W.PageMargin;
                if (main.StyleDefinitionsPart != null)
                {
                    using (var styles = main.StyleDefinitionsPart.GetStream())
                    using (var copy = new MemoryStream())
                    {
                        styles.CopyTo(copy);
                        document.StylesPart = copy.ToArray();
                    }
                }
                var header = main.HeaderParts.FirstOrDefault();
                if (header?.Header != null) ReadBlocks(header.Header, section.Headers.Add());
                var footer = main.FooterParts.FirstOrDefault();
                if (footer?.Footer != null) ReadBlocks(footer.Footer, section.Footers.Add());
                var variables = main.DocumentSettingsPart?.Settings?.GetFirstChild<W.DocumentVariables>();
                if (variables != null)
                {
                    foreach (var v in variables.Elements<W.DocumentVariable>()) document.DocumentVariables.Add(v.Name, v.Val);
                }
            }
            return document;
        }

        private static IEnumerable<OpenXmlElement> WriteBlocks(OpenXmlPart part, BlockContainerBase container)
        {
            var blocks = container.Blocks.Select(b => WriteBlock(part, b)).ToList();
            if (!(blocks.LastOrDefault() is W.Paragraph)) blocks.Add(new W.Paragraph());
            return blocks;
        }

        private static OpenXmlElement WriteBlock(OpenXmlPart part, BlockBase block)
        {
            if (block is Table table) return WriteTable(part, table);
            var paragraph = (Paragraph)block;
            var properties = new W.ParagraphProperties();
            if (paragraph.StyleId != null) properties.Append(new W.ParagraphStyleId { Val = paragraph.StyleId });
            properties.Append(new W.SpacingBetweenLines
            {
                Before = ((int)(paragraph.Spacing.SpacingBefore * Twips)).ToString(),
                After = ((int)(paragraph.Spacing.SpacingAfter * Twips)).ToString()
            });
            properties.Append(new W.Justification { Val = Justify(paragraph.TextAlignment) });
            var result = new W.Paragraph(properties);
            bool closeField = false;
            foreach (var inline in paragraph.Inlines)
            {
                switch (inline)
                {
                    case FieldCharacter field:
                        result.Append(new W.Run(new W.FieldChar { FieldCharType = W.FieldCharValues.Begin }));
                        result.Append(new W.Run(new W.FieldCode(" " + field.FieldInfo.Code + " ") { Space = SpaceProcessingModeValues.Preserve }));
                        result.Append(new W.Run(new W.FieldChar { FieldCharType = W.FieldCharValues.Separate }));
                        closeField = true;
                        continue;
                    case Run run:
                        result.Append(WriteRun(run));
                        break;
                    case ImageInline image:
                        result.Append(new W.Run(WriteImage(part, image)));
                        break;
                }
                if (closeField) result.Append(new W.Run(new W.FieldChar { FieldCharType = W.FieldCharValues.End }));
                closeField = false;
            }
            return result;
        }

        private static W.Run WriteRun(Run run)
        {
            var properties = new W.RunProperties();
            if (run.FontFamily != null) properties.Append(new W.RunFonts { Ascii = run.FontFamily.FamilyName, HighAnsi = run.FontFamily.FamilyName });
            if (run.IsBold) properties.Append(new W.Bold());
            if (run.IsItalic) properties.Append(new W.Italic());
            if (run.HasFontSize) properties.Append(new W.FontSize { Val = ((int)Math.Round(run.FontSize * 1.5)).ToString() });
            return new W.Run(properties, new W.Text(run.Text) { Space = SpaceProcessingModeValues.Preserve });
        }

        private static W.Drawing WriteImage(OpenXmlPart part, ImageInline image)
        {
            // Any extension other than png is stored as a JPEG part, whatever the data holds;
            // Telerik's provider keeps the image's own format.
            var type = (image.Extension ?? "png").Trim('.').ToLowerInvariant() == "png" ? ImagePartType.Png : ImagePartType.Jpeg;
            string id;
            ImagePart imagePart;
            switch (part)
            {
                case MainDocumentPart m: imagePart = m.AddImagePart(type); break;
                case HeaderPart h: imagePart = h.AddImagePart(type); break;
                default: imagePart = ((FooterPart)part).AddImagePart(type); break;
            }
            id = part.GetIdOfPart(imagePart);
            using (var data = new MemoryStream(image.ImageData)) imagePart.FeedData(data);
            long cx = (long)(image.Width * 9525), cy = (long)(image.Height * 9525);
            return new W.Drawing(
                "<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\">" +
                "<wp:inline xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\">" +
                $"<wp:extent cx=\"{cx}\" cy=\"{cy}\"/><wp:docPr id=\"{Math.Abs(id.GetHashCode() % 100000) + 1}\" name=\"{id}\"/>" +
                "<a:graphic xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">" +
                "<pic:pic xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">" +
                $"<pic:nvPicPr><pic:cNvPr id=\"0\" name=\"{id}\"/><pic:cNvPicPr/></pic:nvPicPr>" +
                $"<pic:blipFill><a:blip r:embed=\"{id}\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>" +
                $"<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"{cx}\" cy=\"{cy}\"/></a:xfrm><a:prstGeom prst=\"rect\"/></pic:spPr>" +
                "</pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing>");
        }

        private static W.Table WriteTable(OpenXmlPart part, Table table)
        {
            var properties = new W.TableProperties();
            if (table.StyleId != null) properties.Append(new W.TableStyle { Val = table.StyleId });
            if (table.PreferredWidth != null) properties.Append(Width<W.TableWidth>(table.PreferredWidth));
            if (table.Indent != 0) properties.Append(new W.TableIndentation { Width = (int)(table.Indent * Twips), Type = W.TableWidthUnitValues.Dxa });
            var result = new W.Table(properties, new W.TableGrid(Enumerable.Range(0, table.Rows.Select(r => r.Cells.Count).DefaultIfEmpty(0).Max()).Select(i => new W.GridColumn())));
            foreach (var row in table.Rows)
            {
                var tableRow = new W.TableRow();
                if (row.Height != null && row.Height.Type != HeightType.Auto)
                {
                    tableRow.Append(new W.TableRowProperties(new W.TableRowHeight
                    {
                        Val = (uint)(row.Height.Value * Twips),
                        HeightType = row.Height.Type == HeightType.Exact ? W.HeightRuleValues.Exact : W.HeightRuleValues.AtLeast
                    }));
                }
                foreach (var cell in row.Cells)
                {
                    var cellProperties = new W.TableCellProperties();
                    if (cell.PreferredWidth != null) cellProperties.Append(Width<W.TableCellWidth>(cell.PreferredWidth));
                    if (cell.Borders != null)
                    {
                        cellProperties.Append(new W.TableCellBorders(
                            Edge<W.TopBorder>(cell.Borders.Top), Edge<W.LeftBorder>(cell.Borders.Left),
                            Edge<W.BottomBorder>(cell.Borders.Bottom), Edge<W.RightBorder>(cell.Borders.Right)));
                    }
                    if (cell.Shading.BackgroundColor != null)
                    {
                        cellProperties.Append(new W.Shading { Val = W.ShadingPatternValues.Clear, Fill = cell.Shading.BackgroundColor.ToHex() });
                    }
                    cellProperties.Append(new W.TableCellVerticalAlignment
                    {
                        Val = cell.VerticalAlignment == VerticalAlignment.Bottom ? W.TableVerticalAlignmentValues.Bottom
                            : cell.VerticalAlignment == VerticalAlignment.Center ? W.TableVerticalAlignmentValues.Center : W.TableVerticalAlignmentValues.Top
                    });
                    var tableCell = new W.TableCell(cellProperties);
                    tableCell.Append(WriteBlocks(part, cell));
                    tableRow.Append(tableCell);
                }
                result.Append(tableRow);
            }
            return result;
        }

        private static T Width<T>(TableWidthUnit width) where T : W.TableWidthType, new()
        {
            var result = new T();
            result.Type = width.Type == TableWidthUnitType.Percent ? W.TableWidthUnitValues.Pct
                : width.Type == TableWidthUnitType.Fixed ? W.TableWidthUnitValues.Dxa : W.TableWidthUnitValues.Auto;
            result.Width = ((int)(width.Type == TableWidthUnitType.Percent ? width.Value * 50 : width.Value * Twips)).ToString();
            return result;
        }

        private static T Edge<T>(Border border) where T : W.BorderType, new()
        {
            var result = new T { Val = border == null || border.Style == BorderStyle.None ? W.BorderValues.Nil : W.BorderValues.Single };
            if (border != null && border.Style != BorderStyle.None)
            {
                result.Size = (uint)Math.Max(2, border.Thickness * 6);
                result.Color = border.Color?.ToHex() ?? "000000";
            }
            return result;
        }

        private static W.JustificationValues Justify(Alignment alignment)
            => alignment == Alignment.Center ? W.JustificationValues.Center
             : alignment == Alignment.Right ? W.JustificationValues.Right
             : alignment == Alignment.Justified ? W.JustificationValues.Both : W.JustificationValues.Left;

        private static void ReadBlocks(OpenXmlElement source, BlockContainerBase target)
        {
            foreach (var element in source.Elements())
            {
                if (element is W.Paragraph p) ReadParagraph(p, target.Blocks.AddParagraph());
                else if (element is W.Table t) ReadTable(t, target.Blocks.AddTable());
            }
        }

        private static void ReadTable(W.Table source, Table table)
        {
            // Only the table style and the cell contents are read back, so widths, indent, row
            // heights, borders, shading and vertical alignment written by Export are lost, while
            // Telerik's provider imports them.
            table.StyleId = source.GetFirstChild<W.TableProperties>()?.TableStyle?.Val;
            foreach (var sourceRow in source.Elements<W.TableRow>())
            {
                var row = table.Rows.AddTableRow();
                foreach (var sourceCell in sourceRow.Elements<W.TableCell>()) ReadBlocks(sourceCell, row.Cells.AddTableCell());
            }
        }

        private static void ReadParagraph(W.Paragraph source, Paragraph paragraph)
        {
            // Of the paragraph properties only the style and alignment are read, so the spacing
            // Export writes is lost, while Telerik's provider reads spacing too.
            var properties = source.ParagraphProperties;
            paragraph.StyleId = properties?.ParagraphStyleId?.Val;
            var justification = properties?.Justification?.Val?.Value;
            paragraph.TextAlignment = justification == W.JustificationValues.Center ? Alignment.Center
                : justification == W.JustificationValues.Right ? Alignment.Right
                : justification == W.JustificationValues.Both ? Alignment.Justified : Alignment.Left;
            string code = null;
            Run result = null;
            foreach (var element in source.Descendants().Where(e => e is W.Run || e is W.SimpleField))
            {
                if (element is W.SimpleField simple)
                {
                    AddField(paragraph, simple.Instruction, simple.InnerText);
                    continue;
                }
                if (element.Parent is W.SimpleField) continue;
                var run = (W.Run)element;
                var fieldChar = run.GetFirstChild<W.FieldChar>()?.FieldCharType?.Value;
                // Only one field is tracked at a time, so a field nested in another field is not
                // kept as a nested field, unlike Telerik's provider.
                if (fieldChar == W.FieldCharValues.Begin) code = string.Empty;
                else if (fieldChar == W.FieldCharValues.Separate) result = AddField(paragraph, code, string.Empty);
                else if (fieldChar == W.FieldCharValues.End) { code = null; result = null; }
                else if (code != null && result == null) code += string.Concat(run.Elements<W.FieldCode>().Select(c => c.Text));
                else if (result != null) result.Text += run.InnerText;
                else
                {
                    // A run keeps only its w:t text and font size: font family, bold and italic
                    // are not read, and a run holding a picture becomes an empty run, whereas
                    // Telerik's provider imports both the formatting and the image.
                    var added = paragraph.Inlines.AddRun(string.Concat(run.Elements<W.Text>().Select(t => t.Text)));
                    var size = run.RunProperties?.FontSize?.Val?.Value;
                    if (size != null) added.FontSize = double.Parse(size) / 1.5;
                }
            }
        }

        private static Run AddField(Paragraph paragraph, string code, string text)
        {
            var run = new Run(paragraph.Document) { Text = text };
            paragraph.Inlines.Add(new FieldCharacter(paragraph.Document, new FieldInfo(paragraph.Document, code?.Trim(), run)));
            paragraph.Inlines.Add(run);
            return run;
        }
    }
}
