/*
 * Builds Word or PDF output from a template held as an embedded resource. CreateExporter picks the
 * exporter type from the moniker's file extension, and the constructor opens the template and
 * wraps it in a RadFlowDocumentEditor. Every insert method then adds content at that editor's
 * current position, so callers add content in the order it should appear and use MoveToStart to
 * reposition. SetVariable stores values that field updates read, and Write refreshes fields and
 * serializes the document to a path, asking the user for one when none is given. Dispose only
 * drops the document and editor references.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

using Telerik.Windows.Controls;
using Telerik.Windows.Documents;
using Telerik.Windows.Documents.Flow.FormatProviders;
using Telerik.Windows.Documents.Flow.FormatProviders.Pdf;
using Telerik.Windows.Documents.Flow.Model;
using Telerik.Windows.Documents.Flow.Model.Editing;
using Telerik.Windows.Documents.Flow.Model.Shapes;
using Telerik.Windows.Documents.Flow.Model.Styles;
using Telerik.Windows.Documents.Spreadsheet.Model;
using System.Windows.Controls;
using Telerik.Windows.Documents.Flow.FormatProviders.Docx;
using Style = Telerik.Windows.Documents.Flow.Model.Styles.Style;
using VerticalAlignment = Telerik.Windows.Documents.Flow.Model.Styles.VerticalAlignment;

namespace VallaNo.Infrastructure.Documents
{
    public class DocumentExporter : IDocumentExporter, IDisposable
    {
        private const string DOCX = ".docx";
        private const string PDF = ".pdf";

        /// <summary>
        /// Accepts only .docx and .pdf, compared case-insensitively, so "Report_A4.DOCX" passes;
        /// both map to FlowDocumentExporter, and any other extension, including none, throws.
        /// </summary>
        public static IDocumentExporter CreateExporter(DocumentResourceMoniker document)
        {
            String extension = System.IO.Path.GetExtension(document.Filename);
            if (0 == String.Compare(extension, DOCX, true)
                || 0 == String.Compare(extension, PDF, true))
            {
                return new FlowDocumentExporter(document);
            }
            else
            {
                throw new ApplicationException("The document resource moniker points to a file of an invalid or unsupported type.");
            }
        }

        private DocumentResourceMoniker _Moniker = null;

        /// <summary>
        /// The template document and the editor over it; the editor keeps the insertion position
        /// that every Insert method writes at, so calls on one exporter build the document in call
        /// order.
        /// </summary>
        private RadFlowDocument _Document = null;
        private RadFlowDocumentEditor _Editor = null;

        public DocumentExporter(DocumentResourceMoniker moniker)
        {
            _Moniker = moniker;
            _Document = DocumentExporterHelpers.OpenDocumentTemplate(moniker);
            _Editor = new RadFlowDocumentEditor(_Document);
        }

        public RadFlowDocumentEditor Editor
        {
            get { return _Editor; }
        }
        /// <summary>
        /// Removing an existing name before adding it means a repeated name replaces the earlier
        /// value. Values are stored as strings, with null becoming an empty string, and fields show
        /// them once Write calls UpdateFields.
        /// </summary>
        public void SetVariable(string name, object value)
        {
            // You can update the internal document with Document variables that it will 
            // store and then you can use the Field functionality of the editor to replace. 
            if (_Document.DocumentVariables.Contains(name))
            {
                _Document.DocumentVariables.Remove(name);
            }
            _Document.DocumentVariables.Add(name, (null == value ? string.Empty : value.ToString()));
        }

        public virtual List<InlineBase> EnumerateFields()
        {
            return _Document.FindFields();
        }

        public virtual Run InsertText(string text)
        {
            return _Editor.InsertText(text);
        }

        /// <summary>
        /// A null or empty font name leaves the run in the editor's current font; the longer
        /// overloads follow the same rule and always apply the size, style and weight they are
        /// given.
        /// </summary>
        public virtual Run InsertText(string text, string fontName)
        {
            Run run = _Editor.InsertText(text);
            if (!String.IsNullOrEmpty(fontName))
            {
                run.FontFamily = new ThemableFontFamily(fontName);
            }
            return run;
        }
        
        public virtual Run InsertText(string text, string fontName, double fontSize)
        {
            Run run = _Editor.InsertText(text);
            if (!String.IsNullOrEmpty(fontName))
            {
                run.FontFamily = new ThemableFontFamily(fontName);
            }
            run.FontSize = fontSize;
            return run;
        }

        public virtual Run InsertText(string text, string fontName, double fontSize, FontStyle style)
        {
            Run run = _Editor.InsertText(text);
            if (!String.IsNullOrEmpty(fontName))
            {
                run.FontFamily = new ThemableFontFamily(fontName);
            }
            run.FontSize = fontSize;
            run.FontStyle = style;
            return run;
        }

        public virtual Run InsertText(string text, string fontName, double fontSize, FontStyle style, FontWeight weight)
        {
            Run run = _Editor.InsertText(text);
            if (!String.IsNullOrEmpty(fontName))
            {
                run.FontFamily = new ThemableFontFamily(fontName);
            }
            run.FontSize = fontSize;
            run.FontStyle = style;
            run.FontWeight = weight;
            return run;
        }

        public virtual Paragraph InsertParagraph()
        {
            return _Editor.InsertParagraph();
        }

        /// <summary>
        /// Spacing is set only on the returned paragraph, not on paragraphs inserted later.
        /// </summary>
        public virtual Paragraph InsertParagraph(double spacingBefore)
        {
            Paragraph paragraph = _Editor.InsertParagraph();
            paragraph.Spacing.SpacingBefore = spacingBefore;
            return paragraph;
        }


        public virtual Paragraph InsertParagraph(double spacingBefore, double spacingAfter)
        {
            Paragraph paragraph = _Editor.InsertParagraph();
            paragraph.Spacing.SpacingBefore = spacingBefore;
            paragraph.Spacing.SpacingAfter = spacingAfter;
            return paragraph;
        }

        public virtual void MoveToStart(Paragraph paragraph)
        {
            _Editor.MoveToParagraphStart(paragraph);
        }

        /// <summary>
        /// Moves to the start of the run's paragraph, not to the run itself.
        /// </summary>
        public virtual void MoveToStart(Run run)
        {
            _Editor.MoveToParagraphStart(run.Paragraph);
        }

        public virtual void AddBuiltInStyle(String styleId)
        {
            _Document.StyleRepository.AddBuiltInStyle(styleId);
        }

        public virtual void AddStyle(Style style)
        {
            _Document.StyleRepository.Add(style);
        }

        /// <summary>
        /// Sets the editor's character formatting rather than any existing run, so it shapes text
        /// inserted after the call; the nullable size and weight are assigned as given, null
        /// included.
        /// </summary>
        public virtual void SetFont(String familyName, double? fontSize, FontWeight? weight)
        {
            ThemableFontFamily themableFontFamily = new ThemableFontFamily(familyName);
            _Editor.CharacterFormatting.FontFamily.LocalValue = themableFontFamily;
            _Editor.CharacterFormatting.FontSize.LocalValue = fontSize;
            _Editor.CharacterFormatting.FontWeight.LocalValue = weight;
        }

        
        /// <summary>
        /// Each visual overload forces a layout first so that an element not yet measured is
        /// captured at a real size rather than empty.
        /// </summary>
        public virtual ImageInline InsertVisual(FrameworkElement visual, double width, Alignment alignment)
        {
            ForceElementLayout(visual);
            return _Editor.InsertUIElement(visual, width, alignment);
        }

        public virtual ImageInline InsertVisual(FrameworkElement visual, double width)
        {
            ForceElementLayout(visual);
            return _Editor.InsertUIElement(visual, width, Alignment.Left);
        }

        /// <summary>
        /// By C# overload resolution, a call with only visual and width binds to the two-parameter
        /// overload above, so this one is reached only when scaleHeight is passed explicitly.
        /// </summary>
        public virtual ImageInline InsertVisual(FrameworkElement visual, double width, bool scaleHeight = true)
        {
            ForceElementLayout(visual);
            return _Editor.InsertUIElement(visual, width, Alignment.Left, scaleHeight);
        }

        public virtual ImageInline InsertVisual(FrameworkElement visual)
        {
            ForceElementLayout(visual);
            return _Editor.InsertUIElement(visual, Alignment.Left);
        }

        public virtual FloatingImage InsertFloatingVisual(FrameworkElement visual, RelativeVerticalAlignment verticalAlignment, RelativeHorizontalAlignment horizontalAlignment)
        {
            ForceElementLayout(visual);
            return _Editor.InsertUIElement(visual, verticalAlignment, horizontalAlignment);
        }

        /// <summary>
        /// Looks the name up in the parent's name scope and returns null, inserting nothing, when
        /// no FrameworkElement has that name.
        /// </summary>
        public virtual ImageInline InsertVisual(FrameworkElement parent, string name, double width, Alignment alignment)
        {
            FrameworkElement child = parent.FindName(name) as FrameworkElement;
            if (null != child)
            {
                return this.InsertVisual(child, width, alignment);
            }
            return null;
        }

        public virtual ImageInline InsertVisual(FrameworkElement parent, string name, double width)
        {
            FrameworkElement child = parent.FindName(name) as FrameworkElement;
            if (null != child)
            {
                return this.InsertVisual(child, width);
            }
            return null;
        }

        /// <summary>
        /// Resolves a dotted path one segment at a time, e.g. "Chart.Plot" finds Chart in parent
        /// and then Plot in Chart. A segment that is not found leaves the search scope where it
        /// was, and only the last segment decides the result: null is returned when it is not
        /// found.
        /// </summary>
        public virtual ImageInline InsertVisual(FrameworkElement parent, string name)
        {
            String[] names = name.Split('.');
            FrameworkElement current = parent;
            FrameworkElement child = null;
            for( int i =0; i < names.Length; i ++ )
            {
                child = current.FindName(names[i]) as FrameworkElement;
                if( null != child )
                {
                    current = child;
                }
            }
            
            if( null != child )
            {
                return this.InsertVisual(child);
            }
            return null;
        }

        /// <summary>
        /// Encodes the bitmap as a single-frame PNG in memory and inserts it inline at the editor's
        /// position.
        /// </summary>
        public virtual ImageInline InsertImage(RenderTargetBitmap bitmap)
        {
            ImageInline image = null;
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));

            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                // Saving leaves the stream at its end; rewinding lets the editor read the encoded
                // image from the first byte.
                stream.Seek(0, SeekOrigin.Begin);

                image = _Editor.InsertImageInline(stream, "png");
            }

            return image;
        }


        /// <summary>
        /// Runs only when the element has no width or height yet. UpdateLayout measures and
        /// arranges it, and the synchronous Invoke of an empty action at Background priority blocks
        /// until the dispatcher has handled queued work of higher priority, such as rendering,
        /// before the element is captured.
        /// </summary>
        private void ForceElementLayout( FrameworkElement visual )
        {
            if ((0 == visual.ActualWidth) || (0 == visual.ActualHeight) )
            {
                visual.UpdateLayout();

                Application.Current.Dispatcher.Invoke(
                    new Action(() => { }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        public virtual Table InsertTable(RadGridView gridView)
        {
            return _Editor.InsertTable(gridView);
        }

        /// <summary>
        /// Adds a table at the insertion point and, when headers has entries, one header row of
        /// bold, left-aligned, bottom-aligned cells. A null or empty styleId, null width and null
        /// indent leave those settings untouched; Colors.Transparent means no header shading and
        /// null headerBorders keeps the default borders. The shorter overloads pass Transparent and
        /// nulls, so InsertTable(new[] { "Name", "Qty" }) gives an unstyled two-cell header row.
        /// </summary>
        public virtual Table InsertTable(string[] headers, string styleId, TableWidthUnit width, Color headerColor, double? indent = null, TableCellBorders headerBorders = null, double? fontSize = null)
        {
            Table table = _Editor.InsertTable();
            if (!String.IsNullOrEmpty(styleId))
            {
                table.StyleId = styleId;
            }

            if (null != width)
            {
                table.PreferredWidth = width;
            }

            if (indent.HasValue)
            {
                table.Indent = indent.Value;
            }

            if (null != headers && 0 < headers.Length)
            {
                TableRow headerRow = table.Rows.AddTableRow();
                for (int i = 0; i < headers.Length; i++)
                {
                    TableCell headerCell = headerRow.AddTableCell(headers[i], Alignment.Left, true, fontSize, VerticalAlignment.Bottom);
                    if (Colors.Transparent != headerColor)
                    {
                        headerCell.Shading.BackgroundColor = new ThemableColor(headerColor);
                    }
                    if (null != headerBorders)
                    {
                        headerCell.Borders = headerBorders;
                    }
                }
            }

            return table;
        }

        public virtual Table InsertTable(string[] headers, string styleId, TableWidthUnit width)
        {
            return InsertTable(headers, styleId, width, Colors.Transparent);
        }

        public virtual Table InsertTable(string[] headers, string styleId)
        {
            return InsertTable(headers, styleId, null, Colors.Transparent);
        }

        public virtual Table InsertTable(string[] headers)
        {
            return InsertTable(headers, null, null, Colors.Transparent);
        }

        public virtual Table InsertTable()
        {
            return _Editor.InsertTable();
        }

        /// <summary>
        /// Null text gives an empty cell and any other value is written through ToString, so 12.5
        /// appears as its current-culture string. Colors.Transparent leaves the cell unshaded and
        /// null borders keeps the default borders.
        /// </summary>
        public virtual TableCell InsertCell(TableRow row, object text, Color color, Alignment alignment = Alignment.Left, VerticalAlignment verticalAlignment = default(VerticalAlignment), bool bold = false, double? fontSize = null, TableCellBorders borders = null, FontStyle? fontStyle = null)
        {
            TableCell cell = row.AddTableCell((null != text ? text.ToString() : string.Empty), alignment, bold, fontSize, verticalAlignment, fontStyle);
            if (Colors.Transparent != color)
            {
                cell.Shading.BackgroundColor = new ThemableColor(color);
            }
            if (null != borders)
            {
                cell.Borders = borders;
            }
            return cell;
        }


        /// <summary>
        /// filePath is passed by ref: when it is null or empty a save dialog asks for a path and
        /// the chosen one is passed back, and if the dialog is cancelled nothing is written.
        /// extension is given without a dot, e.g. "pdf", which also builds the dialog filter from
        /// the PDF label followed by "(*.pdf)|*.pdf" and an all-files entry.
        /// </summary>
        public virtual void Write( ref string filePath, String extension )
        {
            if (String.IsNullOrEmpty(filePath) )
            {
                Microsoft.Win32.SaveFileDialog saveDialog = new Microsoft.Win32.SaveFileDialog();

                saveDialog.DefaultExt = extension;
                saveDialog.Filter = String.Format("{1}(*.{0})|*.{0}|All files (*.*)|*.*", extension, GetTypeName(extension));
                if (true == saveDialog.ShowDialog())
                {
                    filePath = saveDialog.FileName;
                }
            }

            if (!String.IsNullOrEmpty(filePath))
            {
                // FileMode.OpenOrCreate does not truncate an existing file, so deleting it first
                // keeps a shorter export from leaving old bytes at the end.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                using (Stream stream = new FileStream(filePath, FileMode.OpenOrCreate))
                {
                    // Refreshes fields so their results reflect the current document variables
                    // before export.
                    _Document?.UpdateFields();

                    // Only "pdf", in any case, writes PDF; every other extension, "docx" or not,
                    // is written as DOCX.
                    if (0 == String.Compare(extension, "pdf", true))
                    {
                        new PdfFormatProvider().Export(_Document, stream);
                    }
                    else
                    {
                        new DocxFormatProvider().Export(_Document, stream);
                    }
                }
            }
        }

        /// <summary>
        /// Maps "docx" and "pdf", case-insensitively, to their file-type labels for the dialog
        /// filter; anything else gets the all-files label.
        /// </summary>
        protected virtual string GetTypeName(string extension)
        {
            string result = FrameworkResources.AllFiles;
            switch( extension.ToLower() )
            {
                case "docx":
                    result = FrameworkResources.WordFiles;
                    break;
                case "pdf":
                    result = FrameworkResources.AdobePDFFiles;
                    break;
                default:
                    result = FrameworkResources.AllFiles;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Only clears the document and editor references, so the exporter is not usable
        /// afterwards.
        /// </summary>
        public virtual void Dispose()
        {
            this._Editor = null;
            this._Document = null;
        }

    }
}
