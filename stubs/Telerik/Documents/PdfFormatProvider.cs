// Stand-in for the Telerik flow-document PDF format provider, written for this project: lays the
// document out on pages of each section's size (paragraphs wrapped by word, tables as ruled grids,
// images, the first section's header and footer on every page) and writes it through PDFsharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Telerik.Windows.Documents.Common.FormatProviders;
using Telerik.Windows.Documents.Flow.Model;
using Telerik.Windows.Documents.Flow.Model.Styles;

namespace Telerik.Windows.Documents.Flow.FormatProviders.Pdf
{
    public class PdfFormatProvider : IFormatProvider<RadFlowDocument>
    {
        /// <summary>
        /// Margins are a fixed 50 points on every side of every page in this stub, whereas
        /// Telerik's provider lays each section out within that section's own page margins.
        /// </summary>
        private const double Margin = 50, Points = 0.75; // points per device-independent pixel

        private PdfDocument pdf;
        private XGraphics gfx;
        private PdfPage page;
        private Section section;
        private double y;

        static PdfFormatProvider()
        {
            if (PdfSharp.Fonts.GlobalFontSettings.FontResolver == null) PdfSharp.Fonts.GlobalFontSettings.FontResolver = new FontFileResolver();
        }

        public RadFlowDocument Import(Stream input) => throw new NotSupportedException("PDF documents can only be exported.");

        public void Export(RadFlowDocument document, Stream output)
        {
            pdf = new PdfDocument();
            foreach (var s in document.Sections)
            {
                section = s;
                NewPage();
                foreach (var block in s.Blocks) DrawBlock(block, Margin, page.Width.Point - 2 * Margin);
            }
            if (pdf.PageCount == 0) pdf.AddPage();
            gfx?.Dispose();
            pdf.Save(output, false);
        }

        private double Bottom => page.Height.Point - Margin;

        private void NewPage()
        {
            gfx?.Dispose();
            page = pdf.AddPage();
            page.Width = XUnit.FromPoint(section.PageWidth * Points);
            page.Height = XUnit.FromPoint(section.PageHeight * Points);
            gfx = XGraphics.FromPdfPage(page);
            double width = page.Width.Point - 2 * Margin;
            // Only the Default footer and, below, the Default header are drawn, on every page of
            // the section. Telerik also honours a section's First and Even headers and footers.
            if (section.Footers.Default != null)
            {
                y = Bottom + 8;
                foreach (var block in section.Footers.Default.Blocks) DrawBlock(block, Margin, width, false);
            }
            y = Margin / 2;
            if (section.Headers.Default != null)
            {
                foreach (var block in section.Headers.Default.Blocks) DrawBlock(block, Margin, width, false);
            }
            y = Math.Max(y + 6, Margin);
        }

        private void DrawBlock(BlockBase block, double x, double width, bool breakPages = true)
        {
            if (block is Table table) DrawTable(table, x, width);
            else DrawParagraph((Paragraph)block, x, width, breakPages);
        }

        private void DrawParagraph(Paragraph paragraph, double x, double width, bool breakPages)
        {
            y += paragraph.Spacing.SpacingBefore * Points;
            foreach (var line in Wrap(paragraph, width))
            {
                double height = line.Height;
                if (breakPages && y + height > Bottom) NewPage();
                double lineWidth = line.Pieces.Sum(p => p.Width);
                double offset = paragraph.TextAlignment == Alignment.Center ? (width - lineWidth) / 2
                    : paragraph.TextAlignment == Alignment.Right ? width - lineWidth : 0;
                double px = x + Math.Max(0, offset);
                foreach (var piece in line.Pieces)
                {
                    if (piece.Image != null) DrawImage(piece.Image, px, y, piece.Width, piece.Height);
                    else gfx.DrawString(piece.Text, piece.Font, XBrushes.Black, px, y, XStringFormats.TopLeft);
                    px += piece.Width;
                }
                y += height;
            }
            y += paragraph.Spacing.SpacingAfter * Points;
        }

        private static void DrawImage(XGraphics target, byte[] data, double x, double y, double w, double h)
        {
            using (var stream = new MemoryStream(data))
            using (var image = XImage.FromStream(stream)) target.DrawImage(image, x, y, w, h);
        }

        private void DrawImage(ImageInline image, double x, double top, double w, double h) => DrawImage(gfx, image.ImageData, x, top, w, h);

        private void DrawTable(Table table, double x, double width)
        {
            int columns = table.Rows.Select(r => r.Cells.Count).DefaultIfEmpty(0).Max();
            if (columns == 0) return;
            if (table.PreferredWidth?.Type == TableWidthUnitType.Percent) width *= Math.Min(100, table.PreferredWidth.Value) / 100;
            else if (table.PreferredWidth?.Type == TableWidthUnitType.Fixed) width = Math.Min(width, table.PreferredWidth.Value * Points);
            x += table.Indent * Points;
            foreach (var row in table.Rows)
            {
                var widths = ColumnWidths(row, columns, width);
                // Only paragraphs inside a cell are laid out here, so a table nested in a cell is
                // not drawn, unlike Telerik, which renders nested tables.
                var contents = row.Cells.Select((c, i) => c.Blocks.OfType<Paragraph>().SelectMany(p => Wrap(p, widths[i] - 6)).ToList()).ToList();
                double height = Math.Max(contents.Select(c => c.Sum(l => l.Height)).DefaultIfEmpty(0).Max() + 6,
                    row.Height != null ? row.Height.Value * Points : 0);
                if (y + height > Bottom) NewPage();
                double cx = x;
                for (int i = 0; i < row.Cells.Count; i++)
                {
                    var cell = row.Cells[i];
                    var fill = cell.Shading.BackgroundColor;
                    if (fill != null) gfx.DrawRectangle(new XSolidBrush(XColor.FromArgb(fill.A, fill.R, fill.G, fill.B)), cx, y, widths[i], height);
                    double used = contents[i].Sum(l => l.Height);
                    double ty = y + 3 + (cell.VerticalAlignment == VerticalAlignment.Bottom ? height - 6 - used
                        : cell.VerticalAlignment == VerticalAlignment.Center ? (height - 6 - used) / 2 : 0);
                    foreach (var line in contents[i])
                    {
                        double px = cx + 3;
                        foreach (var piece in line.Pieces)
                        {
                            if (piece.Image != null) DrawImage(piece.Image, px, ty, piece.Width, piece.Height);
                            else gfx.DrawString(piece.Text, piece.Font, XBrushes.Black, px, ty, XStringFormats.TopLeft);
                            px += piece.Width;
                        }
                        ty += line.Height;
                    }
                    DrawBorders(cell.Borders, cx, y, widths[i], height);
                    cx += widths[i];
                }
                y += height;
            }
            y += 6;
        }

        private static double[] ColumnWidths(TableRow row, int columns, double width)
        {
            var widths = row.Cells.Select(c => c.PreferredWidth?.Type == TableWidthUnitType.Fixed ? c.PreferredWidth.Value * Points : 0).ToArray();
            double fixedSum = widths.Sum();
            int free = widths.Count(w => w == 0);
            double rest = free == 0 ? 0 : Math.Max(20, (width - fixedSum) / Math.Max(free, columns - row.Cells.Count + free));
            double scale = fixedSum + rest * free > width ? width / (fixedSum + rest * free) : 1;
            return widths.Select(w => (w == 0 ? rest : w) * scale).ToArray();
        }

        /// <summary>The cell's own borders; a thin grey rule where it has none.</summary>
        private void DrawBorders(TableCellBorders borders, double x, double top, double w, double h)
        {
            if (borders == null)
            {
                gfx.DrawRectangle(new XPen(XColors.LightGray, 0.5), x, top, w, h);
                return;
            }
            Edge(borders.Top, x, top, x + w, top);
            Edge(borders.Bottom, x, top + h, x + w, top + h);
            Edge(borders.Left, x, top, x, top + h);
            Edge(borders.Right, x + w, top, x + w, top + h);
        }

        private void Edge(Border border, double x1, double y1, double x2, double y2)
        {
            if (border == null || border.Style == BorderStyle.None) return;
            var c = border.Color;
            var color = c == null ? XColors.Black : XColor.FromArgb(c.A, c.R, c.G, c.B);
            gfx.DrawLine(new XPen(color, Math.Max(0.5, border.Thickness * Points)), x1, y1, x2, y2);
        }

        private class Piece
        {
            public string Text;
            public XFont Font;
            public ImageInline Image;
            public double Width, Height;
        }

        private class Line
        {
            public readonly List<Piece> Pieces = new List<Piece>();
            public double Height;
        }

        /// <summary>Breaks the paragraph's runs and images into lines that fit the width.</summary>
        private IEnumerable<Line> Wrap(Paragraph paragraph, double width)
        {
            var lines = new List<Line> { new Line() };
            double used = 0, defaultHeight = 0;
            foreach (var inline in paragraph.Inlines)
            {
                if (inline is ImageInline image)
                {
                    double w = image.Width * Points, h = image.Height * Points;
                    if (w > width) { h *= width / w; w = width; }
                    if (used + w > width && used > 0) { lines.Add(new Line()); used = 0; }
                    lines.Last().Pieces.Add(new Piece { Image = image, Width = w, Height = h });
                    lines.Last().Height = Math.Max(lines.Last().Height, h);
                    used += w;
                    continue;
                }
                if (!(inline is Run run)) continue;
                var font = Font(run);
                double height = font.GetHeight() * 1.15;
                defaultHeight = Math.Max(defaultHeight, height);
                foreach (var word in Words(run.Text))
                {
                    double w = gfx.MeasureString(word, font).Width;
                    if (used + w > width && used > 0 && word.Trim().Length > 0) { lines.Add(new Line()); used = 0; }
                    if (used == 0 && word.Trim().Length == 0) continue;
                    lines.Last().Pieces.Add(new Piece { Text = word, Font = font, Width = w });
                    lines.Last().Height = Math.Max(lines.Last().Height, height);
                    used += w;
                }
            }
            foreach (var line in lines.Where(l => l.Height == 0)) line.Height = defaultHeight > 0 ? defaultHeight : 14;
            return lines;
        }

        private static IEnumerable<string> Words(string text)
        {
            int start = 0;
            for (int i = 1; i <= text.Length; i++)
            {
                if (i == text.Length || (text[i] == ' ') != (text[i - 1] == ' '))
                {
                    yield return text.Substring(start, i - start);
                    start = i;
                }
            }
        }

        private static XFont Font(Run run)
        {
            var style = run.IsBold ? (run.IsItalic ? XFontStyleEx.BoldItalic : XFontStyleEx.Bold)
                : run.IsItalic ? XFontStyleEx.Italic : XFontStyleEx.Regular;
            return new XFont(run.FontFamily?.FamilyName ?? "Arial", run.FontSize * Points, style);
        }
    }
}
