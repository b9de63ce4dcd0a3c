/*
 * Static extension helpers that build a Word-style flow document through a document editor. They
 * add headers and footers, numbered table and figure captions, tables filled from string arrays or
 * from the TextBlocks of a WPF Grid, and images captured from WPF elements, then export the result
 * as DOCX and open it. Most insert helpers write at the editor's current position, so callers must
 * make them in document order. The caption helpers run before the table or image they label, so
 * the counted number leaves that item out. Caption helpers change the editor's character
 * formatting and leave it changed, and the border sets at the end are shared static values.
 */
using VallaNo.Infrastructure.Helpers;
using VallaNo.Infrastructure.Loggers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.Common.FormatProviders;
using Telerik.Windows.Documents.Flow.FormatProviders.Docx;
using Telerik.Windows.Documents.Flow.Model;
using Telerik.Windows.Documents.Flow.Model.Editing;
using Telerik.Windows.Documents.Flow.Model.Fields;
using Telerik.Windows.Documents.Flow.Model.Shapes;
using Telerik.Windows.Documents.Flow.Model.Styles;
using Telerik.Windows.Documents.Spreadsheet.Model;


namespace VallaNo.Infrastructure.Documents
{
    public static class DocumentExtensions
    {

        /// <summary>
        /// Exports the document as DOCX to outputFilePath, replacing any existing file there, and
        /// then passes that path to Process.Start.
        /// </summary>
        public static void WriteDocument(RadFlowDocument document, string outputFilePath)
        {
            using (Stream output = new FileStream(outputFilePath, FileMode.Create))
            {
                IFormatProvider<RadFlowDocument> provider = new DocxFormatProvider();
                // Recomputes field results such as SEQ caption numbers, so the saved file shows
                // current values instead of the placeholder results given when the fields were
                // inserted.
                document.UpdateFields();
                provider.Export(document, output);
            }
            // Runs after the using block has closed the stream, so the file is fully written and
            // no longer held open when it is started.
            Process.Start(outputFilePath);
        }

        /// <summary>
        /// Adds a footer to the first section only, with one right-aligned empty paragraph, and
        /// moves the editor cursor into it. Later inserts land in the footer until the caller moves
        /// the cursor back into the body.
        /// </summary>
        public static void CreateFooter(this RadFlowDocumentEditor editor)
        {
            Footer footer = editor.Document.Sections.First().Footers.Add();
            Paragraph paragraph = footer.Blocks.AddParagraph();
            paragraph.TextAlignment = Alignment.Right;
            editor.MoveToParagraphStart(paragraph);
        }

        /// <summary>
        /// Same as CreateFooter but for a header with default alignment; the editor's cursor stays
        /// inside the header afterwards.
        /// </summary>
        public static void CreateHeader(this RadFlowDocumentEditor editor)
        {
            Header header = editor.Document.Sections.First().Headers.Add();
            editor.MoveToParagraphStart(header.Blocks.AddParagraph());
        }

        /// <summary>
        /// From: http://docs.telerik.com/devtools/document-processing/knowledge-base/flowdocument-find-inline-text
        /// </summary>
        public static List<InlineBase> FindFields(this RadFlowDocument document)
        {

            // The pattern matches a literal "<<", then the shortest run of characters, then ">>".
            // For example, a run with text "Dear <<Name>>," matches, while "<Name>" does not. Each
            // run is tested on its own, so a placeholder whose text is split across two runs is
            // not found.
            string pattern = @"\<<(.*?)\>>";
            List<InlineBase> matches = new List<InlineBase>();
            IEnumerable<Paragraph> paragraphs = document.EnumerateChildrenOfType<Paragraph>();
            foreach (Paragraph paragraph in paragraphs)
            {

                foreach (InlineBase inline in paragraph.Inlines)
                {
                    Run run = inline as Run;
                    if (run != null)
                    {
                        bool containsMatch = System.Text.RegularExpressions.Regex.Match(run.Text, pattern).Success;
                        if (containsMatch)
                        {
                            // The whole run is collected, not the matched substring, so callers
                            // replace inside run.Text themselves; a run holding two placeholders
                            // appears in the list once.
                            matches.Add(inline);
                        }
                    }
                }
            }
            return matches;
        }

        /// <summary>
        /// Joins the text of all runs in each paragraph before searching, so unlike FindFields a
        /// phrase split across runs is still found; inlines that are not runs add nothing. Returns
        /// the first matching paragraph in enumeration order, or null. An empty searchedText
        /// matches the first paragraph, and a null one throws from string.Contains.
        /// </summary>
        public static Paragraph FindparagraphContainingText(this RadFlowDocument document, string searchedText)
        {
            IEnumerable<Paragraph> paragraphs = document.EnumerateChildrenOfType<Paragraph>();
            foreach (Paragraph paragraph in paragraphs)
            {
                StringBuilder innerText = new StringBuilder();
                foreach (InlineBase inline in paragraph.Inlines)
                {
                    Run run = inline as Run;
                    if (run != null)
                    {
                        innerText.Append(run.Text);
                    }
                }

                if (innerText.ToString().Contains(searchedText))
                {
                    return paragraph;
                }
            }
            return null;
        }

        /// <summary>
        /// Starts a new paragraph reading "Title N: Text", where N is a SEQ Table field whose
        /// placeholder result is the number of tables already in the document plus one. With two
        /// tables present it shows 3. Call it before inserting the table it labels, or the count
        /// includes that table.
        /// </summary>
        public static void InsertTableCaption(this RadFlowDocumentEditor editor, string Title, string Text)
        {
            // this may cause problems, need a better/more accurate way to count existing tables
            int tableCount = editor.Document.EnumerateChildrenOfType<Table>().Count() + 1;

            // Bold header
            editor.InsertParagraph();
            // This formatting stays on the editor after the method returns: later text keeps size
            // 12 set here and the normal weight set below.
            editor.CharacterFormatting.FontWeight.LocalValue = System.Windows.FontWeights.Bold;
            editor.CharacterFormatting.FontSize.LocalValue = 12;
            editor.InsertText(Title + " ");

            //insert numbered field which adds streticount to display
            FieldInfo field = editor.InsertField("SEQ Table \\* ARABIC", tableCount.ToString());

            //Insert ':' character
            editor.InsertText(": ");

            //Insert caption
            editor.CharacterFormatting.FontWeight.LocalValue = System.Windows.FontWeights.Normal;
            // The spacing is set on the paragraph holding the caption, separating it from whatever
            // is inserted next.
            editor.InsertText(Text).Paragraph.Spacing.SpacingAfter = 10;

            // Asks the field to recompute its result now; WriteDocument updates all fields again
            // before export.
            field.UpdateField();
        }

        /// <summary>
        /// Works like InsertTableCaption but counts inline images, numbers a SEQ Figure field and
        /// aligns the caption paragraph. With no images yet, the first caption reads "Title 1:
        /// Text".
        /// </summary>
        public static void InsertFigureCaption(this RadFlowDocumentEditor editor, string Title, string Text, Alignment alignment)
        {
            // this may cause problems, need a better/more accurate way to count existing images
            int figureCount = editor.Document.EnumerateChildrenOfType<ImageInline>().Count() + 1;

            // Bold header
            editor.InsertParagraph().TextAlignment = alignment;
            editor.CharacterFormatting.FontWeight.LocalValue = System.Windows.FontWeights.Bold;
            editor.CharacterFormatting.FontSize.LocalValue = 12;
            editor.InsertText(Title + " ");

            //insert numbered field which adds streticount to display
            FieldInfo field = editor.InsertField("SEQ Figure \\* ARABIC", figureCount.ToString());

            //Insert ':' character
            editor.InsertText(": ");

            //Insert caption
            editor.CharacterFormatting.FontWeight.LocalValue = System.Windows.FontWeights.Normal;
            Paragraph par = editor.InsertText(Text).Paragraph;
            par.Spacing.SpacingAfter = 10;
            // Opens an empty paragraph after the caption, so the image inserted next does not
            // share the caption's paragraph and can take its own alignment.
            editor.InsertParagraph();
            field.UpdateField();
        }

        /// <summary>
        /// Unnumbered variant: writes "Title: Text" in a new aligned paragraph with the title in
        /// bold, and inserts no field and no trailing paragraph.
        /// </summary>
        public static void InsertCaption(this RadFlowDocumentEditor editor, string Title, string Text, Alignment alignment)
        {
            // Bold header
            editor.InsertParagraph().TextAlignment = alignment;
            editor.CharacterFormatting.FontWeight.LocalValue = System.Windows.FontWeights.Bold;
            editor.CharacterFormatting.FontSize.LocalValue = 12;
            editor.InsertText(Title + ": ");

            //Insert caption
            editor.CharacterFormatting.FontWeight.LocalValue = System.Windows.FontWeights.Normal;
            editor.InsertText(Text).Paragraph.Spacing.SpacingAfter = 10;
        }

        /// <summary>
        /// Appends a cell to the row; when Text is null the cell gets no paragraph at all. The run
        /// is set to bold or normal weight. Size and style change only when given, otherwise they
        /// are inherited.
        /// </summary>
        public static TableCell AddTableCell(this TableRow row, string Text, Alignment alignment = Alignment.Left, bool bold = false, double? fontSize = null, VerticalAlignment verticalAlignment = VerticalAlignment.Bottom, System.Windows.FontStyle? fontStyle = null)
        {
            TableCell cell = row.Cells.AddTableCell();
            cell.VerticalAlignment = verticalAlignment;

            if (Text != null)
            {
                Paragraph paragraph = cell.Blocks.AddParagraph();
                paragraph.TextAlignment = alignment;

                var content = paragraph.Inlines.AddRun(Text);
                content.FontWeight = bold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
                if (fontSize.HasValue)
                    content.FontSize = fontSize.Value;
                if(fontStyle.HasValue)
                    content.FontStyle = fontStyle.Value;
            }
            return cell;
        }

        /// <summary>
        /// Overload with required alignment and size but no weight setting, so the run keeps the
        /// inherited weight; a null Text again yields a cell with no paragraph.
        /// </summary>
        public static TableCell AddTableCell(this TableRow row, string Text
            , Alignment alignment , VerticalAlignment verticalAlignment , double fontSize)
        {
            TableCell cell = row.Cells.AddTableCell();
            cell.VerticalAlignment = verticalAlignment;

            if (Text != null)
            {
                Paragraph paragraph = cell.Blocks.AddParagraph();
                paragraph.TextAlignment = alignment;

                var content = paragraph.Inlines.AddRun(Text);
                content.FontSize = fontSize;
            }
            return cell;
        }

        /// <summary>
        /// Delegates to the first overload with no size or style, then gives the cell a fixed
        /// preferred width of Width.
        /// </summary>
        public static TableCell AddTableCell(this TableRow row, string Text, double Width
            , Alignment alignment = Alignment.Left, bool bold = false, VerticalAlignment verticalAlignment = VerticalAlignment.Bottom)
        {
            var cell = AddTableCell(row, Text, alignment, bold, null, verticalAlignment);
            cell.PreferredWidth = new TableWidthUnit(TableWidthUnitType.Fixed, Width);
            return cell;
        }

        /// <summary>
        /// Adds a paragraph whatever Text is and returns the run, so the caller can style it
        /// afterwards.
        /// </summary>
        public static Run AddTableCellText(this TableRow row, string Text, bool LastRow, Alignment alignment = Alignment.Left)
        {
            TableCell cell = row.Cells.AddTableCell();
            Paragraph paragraph = cell.Blocks.AddParagraph();
            paragraph.TextAlignment = alignment;
            return paragraph.Inlines.AddRun(Text);
        }

        /// <summary>
        /// Forwards with LastRow set to false.
        /// </summary>
        public static Run AddTableCellText(this TableRow row, string Text, Alignment alignment = Alignment.Left)
        {
            return AddTableCellText(row, Text, false, alignment);
        }

        /// <summary>
        /// Appends one header row at least 24 tall, with one cell per entry of headers in array
        /// order. A null array throws in the foreach, and an empty array leaves a row with no
        /// cells.
        /// </summary>
        public static TableRow AddHeaders(this Table table, string[] headers, bool Bold = true)
        {
            TableRow row = table.Rows.AddTableRow();
            row.Height = new TableRowHeight(HeightType.AtLeast, 24);
            foreach (string header in headers)
            {
                row.AddHeaderCell(header, Bold);
            }
            return row;
        }

        /// <summary>
        /// Bottom-aligned cell with a single run, bold unless Bold is false; it sets no borders of
        /// its own.
        /// </summary>
        public static TableCell AddHeaderCell(this TableRow row, string Text, bool Bold = true)
        {
            TableCell cell = row.Cells.AddTableCell();
            Run content = cell.Blocks.AddParagraph().Inlines.AddRun(Text);
            content.FontWeight = Bold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
            cell.VerticalAlignment = VerticalAlignment.Bottom;
            return cell;
        }

        /// <summary>
        /// Same as AddHeaderCell but applies headerBorders, whose only line is the width-6 accent
        /// border in the fourth position.
        /// </summary>
        public static TableCell AddHeaderCellDRARORO(this TableRow row, string Text, bool Bold = true)
        {
            TableCell cell = row.Cells.AddTableCell();
            Run content = cell.Blocks.AddParagraph().Inlines.AddRun(Text);
            content.FontWeight = Bold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
            cell.Borders = headerBorders;
            cell.VerticalAlignment = VerticalAlignment.Bottom;
            return cell;
        }

        /// <summary>
        /// Writes the caption, if any, before creating the table, so its number counts only earlier
        /// tables. Then it starts the table at the cursor and adds the header row.
        /// </summary>
        public static Table InsertTable(this RadFlowDocumentEditor editor, 
            string[] headers, string Caption = null)
        {
            if (!string.IsNullOrEmpty(Caption))
                editor.InsertTableCaption("Table", Caption);

            Table table = editor.InsertTable();

            table.AddHeaders(headers);

            return table;
        }

        /// <summary>
        /// Builds a table from the TextBlocks inside a WPF Grid, placed by the Grid.Row and
        /// Grid.Column values read from each TextBlock.
        /// </summary>
        public static Table InsertTable(this RadFlowDocumentEditor editor, 
            System.Windows.Controls.Grid grid, string Caption = null)
        {
            if (!string.IsNullOrEmpty(Caption))
                editor.InsertTableCaption("Table", Caption);
            Table table = editor.InsertTable();

            // Grouping by row index and ordering both groups and cells gives one table row per
            // distinct row index, in ascending order, with cells sorted by column. For TextBlocks
            // at (1,2), (0,0) and (1,0), the first row has one cell and the second has two, with
            // (1,0) before (1,2). Grid rows without TextBlocks and gaps between columns produce no
            // cells.
            var cellList = grid.ChildrenOfType<System.Windows.Controls.TextBlock>()
                .Select(x => new { rowIdx = (int)x.GetValue(System.Windows.Controls.Grid.RowProperty), 
                    colIdx = (int)x.GetValue(System.Windows.Controls.Grid.ColumnProperty), 
                    colSpan = (int)x.GetValue(System.Windows.Controls.Grid.ColumnSpanProperty), 
                    rowSpan = (int)x.GetValue(System.Windows.Controls.Grid.RowSpanProperty), TextBlock = x })
                .GroupBy(x => x.rowIdx)
                .OrderBy(x => x.Key)
                .Select(g => new { g.Key, cells = g.OrderBy(v => v.colIdx) });
            
            foreach (var row in cellList)
            {
                TableRow tableRow = table.Rows.AddTableRow();
                tableRow.Height = new TableRowHeight(HeightType.AtLeast, 24);
                foreach (var cell in row.cells)
                {
                    // Only column 0 is bold, as the row label; every other cell uses regular
                    // weight.
                    bool isRowLabel = cell.colIdx == 0;
                    Paragraph cellParagraph = tableRow.Cells.AddTableCell().Blocks.AddParagraph();
                    Run cellText = cellParagraph.Inlines.AddRun(cell.TextBlock.Text);
                    cellText.FontWeight = isRowLabel ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Regular;
                    cellParagraph.TextAlignment = GetTextAlignment(cell.TextBlock.TextAlignment);
                }
            }
            return table;
        }

        /// <summary>
        /// Maps WPF text alignment to flow-document alignment: Justify becomes Justified, and any
        /// value not listed falls back to Left.
        /// </summary>
        private static Alignment GetTextAlignment(System.Windows.TextAlignment TextAlignment)
        {
            switch (TextAlignment)
            {
                case System.Windows.TextAlignment.Center:
                    return Alignment.Center;
                case System.Windows.TextAlignment.Justify:
                    return Alignment.Justified;
                case System.Windows.TextAlignment.Left:
                    return Alignment.Left;
                case System.Windows.TextAlignment.Right:
                    return Alignment.Right;
                default:
                    return Alignment.Left;
            }
        }

        /// <summary>
        /// Lays the element out again at Width and at a height scaled by the same factor, then
        /// captures it as a PNG and inserts it inline at the cursor without an explicit size. For
        /// example, ActualWidth 799.6 and ActualHeight 400.4 round to 800 and 400. With Width 600
        /// the zoom is 0.75, so the element is arranged at 600 by 300.
        /// </summary>
        public static ImageInline InsertUIElement(this RadFlowDocumentEditor editor, System.Windows.FrameworkElement visual, double Width, Alignment alignment = Alignment.Left)
        {
            ImageInline inlineImage = null;
            double zoom = Width / Math.Round(visual.ActualWidth);
            double newWidth = Width;
            double newHeight = Math.Round(visual.ActualHeight) * zoom;
            System.Windows.Size fixedSize = new System.Windows.Size(newWidth, newHeight);
            // Measure and Arrange act on the element passed in, so its own layout is changed, not
            // that of a copy.
            visual.Measure(fixedSize);
            visual.Arrange(new System.Windows.Rect(fixedSize));
            using (MemoryStream stream = ImageCapturer.ExportToPng(visual))
            {
                inlineImage = editor.InsertImageInline(stream, "png");
                inlineImage.Paragraph.TextAlignment = alignment;
            }
            return inlineImage;
        }

        /// <summary>
        /// Same as the previous overload except when scaleHeight is false, which is the default.
        /// The height then stays at the unrounded ActualHeight and only the width changes. With
        /// scaleHeight true, the height is rounded and scaled as before.
        /// </summary>
        public static ImageInline InsertUIElement(this RadFlowDocumentEditor editor, System.Windows.FrameworkElement visual, double Width, Alignment alignment = Alignment.Left, bool scaleHeight = false)
        {
            ImageInline inlineImage = null;
            double zoom = Width / Math.Round(visual.ActualWidth);
            double newWidth = Width;
            double newHeight = scaleHeight ? Math.Round(visual.ActualHeight) * zoom : visual.ActualHeight;
            System.Windows.Size fixedSize = new System.Windows.Size(newWidth, newHeight);
            visual.Measure(fixedSize);
            visual.Arrange(new System.Windows.Rect(fixedSize));
            using (MemoryStream stream = ImageCapturer.ExportToPng(visual))
            {
                inlineImage = editor.InsertImageInline(stream, "png");
                inlineImage.Paragraph.TextAlignment = alignment;
            }
            return inlineImage;
        }

        /// <summary>
        /// Captures the element at its current layout and caps only the size the image is given in
        /// the document, keeping the aspect ratio; the element is not laid out again. An 800 by 400
        /// element with MaxWidth 640 is inserted at 640 by 320, and narrower elements keep their
        /// own size.
        /// </summary>
        public static ImageInline InsertUIElement(this RadFlowDocumentEditor editor, System.Windows.FrameworkElement visual, Alignment alignment = Alignment.Left, double MaxWidth = 640)
        {
            // scale image so the width doesn't exceed the max width
            double width = visual.ActualWidth;
            double height = visual.ActualHeight;
            if (width > MaxWidth)
            {
                width = MaxWidth;
                height = visual.ActualHeight * (width / visual.ActualWidth);
            }

            // The image is inserted while the stream is still open; returning from inside the
            // using disposes the stream afterwards.
            using (MemoryStream stream = ImageCapturer.ExportToPng(visual))
            {
                var inlineImage = editor.InsertImageInline(stream, "png", new System.Windows.Size(width, height));
                inlineImage.Paragraph.TextAlignment = alignment;
                return inlineImage;
            }
        }

        /// <summary>
        /// Writes a numbered figure caption first, when one is given, then inserts the image capped
        /// at MaxWidth. Its default here is 625 instead of 640. The caption counts existing images
        /// before this one is added, so the first figure gets 1.
        /// </summary>
        public static ImageInline InsertUIElement(this RadFlowDocumentEditor editor, System.Windows.FrameworkElement visual,
            string Caption = null, Alignment alignment = Alignment.Left, double MaxWidth = 625)
        {
            if (!string.IsNullOrEmpty(Caption)) {
                editor.InsertFigureCaption("Figure", Caption, alignment);
            }

            return InsertUIElement(editor, visual, alignment, MaxWidth);
        }

        /// <summary>
        /// Floating counterpart of the MaxWidth overload, with the same width cap and aspect ratio.
        /// Here the image is positioned relative to the page and centered both vertically and
        /// horizontally.
        /// </summary>
        public static FloatingImage InsertUIElement(this RadFlowDocumentEditor editor, System.Windows.FrameworkElement visual
            , RelativeVerticalAlignment verticalAlignment, RelativeHorizontalAlignment alignment = RelativeHorizontalAlignment.Left
            , double MaxWidth = 640)
        {
            // scale image so the width doesn't exceed the max width
            double width = visual.ActualWidth;
            double height = visual.ActualHeight;
            if (width > MaxWidth)
            {
                width = MaxWidth;
                height = visual.ActualHeight * (width / visual.ActualWidth);
            }

            using (MemoryStream stream = ImageCapturer.ExportToPng(visual))
            {
                FloatingImage image = editor.InsertFloatingImage(stream, "png", new System.Windows.Size(width, height));
                image.VerticalPosition = new VerticalPosition(VerticalRelativeFrom.Page, RelativeVerticalAlignment.Center);
                image.HorizontalPosition = new HorizontalPosition(HorizontalRelativeFrom.Page, RelativeHorizontalAlignment.Center);
                return image;
            }
        }

        /// <summary>
        /// Renders the element through a VisualBrush into a bitmap zoom times its render size at 96
        /// DPI, then inserts it at the unzoomed size, so the image has more pixels per displayed
        /// unit. A 300 by 200 element with zoom 2 becomes a 600 by 400 pixel PNG shown at 300 by
        /// 200. Pixel sizes are truncated to whole numbers.
        /// </summary>
        public static ImageInline SnapShotPNG(this RadFlowDocumentEditor editor, System.Windows.UIElement source, int zoom)
        {
            double actualHeight = source.RenderSize.Height;
            double actualWidth = source.RenderSize.Width;

            double renderHeight = actualHeight * zoom;

            // Render target bitmap
            System.Windows.Media.Imaging.RenderTargetBitmap rtb
                = new System.Windows.Media.Imaging.RenderTargetBitmap((int)(actualWidth * zoom), (int)(renderHeight), 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            System.Windows.Media.VisualBrush sourceBrush = new System.Windows.Media.VisualBrush(source);

            System.Windows.Media.DrawingVisual drawingVisual = new System.Windows.Media.DrawingVisual();
            System.Windows.Media.DrawingContext drawingContext = drawingVisual.RenderOpen();

            using (drawingContext)
            {
                // The scale is pushed before drawing, so the rectangle given in unscaled
                // coordinates fills the whole enlarged bitmap.
                drawingContext.PushTransform(new System.Windows.Media.ScaleTransform(zoom, zoom));
                drawingContext.DrawRectangle(sourceBrush, null, new System.Windows.Rect(new System.Windows.Point(0, 0)
                    , new System.Windows.Point(actualWidth, actualHeight)));
            }
            // Rendering follows the close of the drawing context by the using block, since a
            // DrawingVisual's content is committed when its context closes.
            rtb.Render(drawingVisual);

            System.Windows.Media.Imaging.PngBitmapEncoder encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(rtb));

            using (MemoryStream memoryStream = new MemoryStream())
            {
                encoder.Save(memoryStream);
                return editor.InsertImageInline(memoryStream, "png", new System.Windows.Size(actualWidth, actualHeight));
            }
        }

        // It is possible to call ExportToImage if the element is not loaded and its actual width/height are 0.0.
        // Here is a way to load the element and call ExportToImage on it.
        static void PrepareForExport(System.Windows.FrameworkElement element)
        {
            // Acts only when both actual sizes are 0; an element with just one zero dimension is
            // left alone. A positive Width or Height is used, otherwise 500 and 300. An unset
            // Width is NaN, which fails the test and falls back to 500.
            if ((element.ActualWidth == 0) && (element.ActualHeight == 0))
            {
                double width = element.Width > 0 ? element.Width : 500;
                double height = element.Height > 0 ? element.Height : 300;
                element.Measure(System.Windows.Size.Empty);
                element.Measure(new System.Windows.Size(width, height));
                element.Arrange(new System.Windows.Rect(0, 0, width, height));
                element.UpdateLayout();
            }
        }

        /// <summary>
        /// Static field initializers run in declaration order, so these colors and the none border
        /// must stay above the border sets built from them. Moved below, those sets would be built
        /// from unset values.
        /// </summary>
        static private readonly ThemableColor draroroAccent = ThemableColor.FromArgb(255, 0, 169, 130);
        private static readonly ThemableColor blackColor = ThemableColor.FromArgb(255, 0, 0, 0);
        private static readonly Telerik.Windows.Documents.Flow.Model.Styles.Border none = new Telerik.Windows.Documents.Flow.Model.Styles.Border(BorderStyle.None);
        /// <summary>
        /// Eight-border set with single black lines of width 1 in the second and fourth positions
        /// and none elsewhere; lastcellBorders below differs only by width 3 in the fourth
        /// position.
        /// </summary>
        public static readonly TableCellBorders cellBorders = new TableCellBorders(
                none, new Telerik.Windows.Documents.Flow.Model.Styles.Border(1, BorderStyle.Single, blackColor), none,
                new Telerik.Windows.Documents.Flow.Model.Styles.Border(1, BorderStyle.Single, blackColor), none, none, none, none);

        public static readonly TableCellBorders lastcellBorders = new TableCellBorders(
                none, new Telerik.Windows.Documents.Flow.Model.Styles.Border(1, BorderStyle.Single, blackColor), none,
                new Telerik.Windows.Documents.Flow.Model.Styles.Border(3, BorderStyle.Single, blackColor), none, none, none, none);

        /// <summary>
        /// Only the fourth position has a line, width 6 in the accent color; headerLightBorders is
        /// the same with width 1.
        /// </summary>
        public static readonly TableCellBorders headerBorders = new TableCellBorders(none, none, none,
               new Telerik.Windows.Documents.Flow.Model.Styles.Border(6, BorderStyle.Single, draroroAccent), none, none, none, none);

        public static readonly TableCellBorders headerLightBorders = new TableCellBorders(none, none, none,
               new Telerik.Windows.Documents.Flow.Model.Styles.Border(1, BorderStyle.Single, draroroAccent), none, none, none, none);

        /// <summary>
        /// Four-argument form with every border set to none.
        /// </summary>
        public static readonly TableCellBorders noBorders = new TableCellBorders(none, none, none, none);

        private static readonly Logger _logger = new Logger();
    }
}
