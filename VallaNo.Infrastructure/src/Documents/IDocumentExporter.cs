/*
 * Contract for building a Telerik flow document and saving it: set variables and styles, insert
 * text, paragraphs, images of WPF visuals, tables and cells, then write to a file. The Style and
 * VerticalAlignment aliases pick the Telerik flow types over the WPF types of the same names,
 * which the System.Windows import would otherwise make ambiguous.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Telerik.Windows.Documents.Flow.Model;
using Telerik.Windows.Documents.Flow.Model.Editing;
using Telerik.Windows.Documents.Flow.Model.Shapes;
using Telerik.Windows.Documents.Flow.Model.Styles;
using Style = Telerik.Windows.Documents.Flow.Model.Styles.Style;
using VerticalAlignment = Telerik.Windows.Documents.Flow.Model.Styles.VerticalAlignment;

namespace VallaNo.Infrastructure.Documents
{
    public interface IDocumentExporter
    {
        void SetVariable(string name, object value);

        List<InlineBase> EnumerateFields();

        void AddBuiltInStyle(string styleId);

        void AddStyle(Style style);

        /// <summary>
        /// Exposes the Telerik editor itself, so callers can use editing operations that this
        /// interface does not wrap.
        /// </summary>
        RadFlowDocumentEditor Editor { get; }

        /// <summary>
        /// Size and weight are nullable, so a caller may pass null for either while still giving a
        /// family name.
        /// </summary>
        void SetFont(string familyName, double? fontSize, FontWeight? weight);

        /// <summary>
        /// Each overload adds, in order, a font name, size, style and weight. Each returns a Run,
        /// which MoveToStart(Run) accepts.
        /// </summary>
        Run InsertText(string text);

        Run InsertText(string text, string fontName);

        Run InsertText(string text, string fontName, double fontSize);

        Run InsertText(string text, string fontName, double fontSize, FontStyle style);


        Run InsertText(string text, string fontName, double fontSize, FontStyle style, FontWeight weight);

        /// <summary>
        /// Spacing overloads take before, then after. The returned Paragraph can be passed to
        /// MoveToStart(Paragraph).
        /// </summary>
        Paragraph InsertParagraph();

        Paragraph InsertParagraph(double spacingBefore);

        Paragraph InsertParagraph(double spacingBefore, double spacingAfter);

        void MoveToStart(Paragraph paragraph);

        void MoveToStart(Run run);

        ImageInline InsertVisual(FrameworkElement visual, double width, Alignment alignment);

        ImageInline InsertVisual(FrameworkElement visual, double width, bool scaleHeight);

        ImageInline InsertVisual(FrameworkElement visual, double width);

        ImageInline InsertVisual(FrameworkElement visual);

        /// <summary>
        /// These overloads take a parent element and a string name instead of the visual itself.
        /// </summary>
        ImageInline InsertVisual(FrameworkElement parent, string name, double width, Alignment alignment);
        
        ImageInline InsertVisual(FrameworkElement parent, string name, double width);
        
        ImageInline InsertVisual(FrameworkElement parent, string name);

        /// <summary>
        /// Returns a FloatingImage placed by relative vertical and horizontal alignment, rather
        /// than an ImageInline.
        /// </summary>
        FloatingImage InsertFloatingVisual(FrameworkElement visual, RelativeVerticalAlignment verticalAlignment,
            RelativeHorizontalAlignment horizontalAlignment);

        /// <summary>
        /// Takes a bitmap that has already been rendered, instead of a FrameworkElement.
        /// </summary>
        ImageInline InsertImage(RenderTargetBitmap bitmap);

        /// <summary>
        /// Indent, header borders and font size default to null. The shorter overloads below drop
        /// width, then style id, then headers.
        /// </summary>
        Table InsertTable(string[] headers, string styleId, TableWidthUnit width,
            Color headerColor,
            double? indent = null,
            TableCellBorders headerBorders = null,
            double? fontSize = null);

        Table InsertTable(string[] headers, string styleId, TableWidthUnit width);

        Table InsertTable(string[] headers, string styleId);

        Table InsertTable(string[] headers);

        Table InsertTable();

        /// <summary>
        /// The text parameter is typed object, so values other than strings can be passed.
        /// Defaults: Left, Top, not bold, and null for the rest.
        /// </summary>
        TableCell InsertCell(TableRow row, object text, Color color,
            Alignment alignment = Alignment.Left,
            VerticalAlignment verticalAlignment = VerticalAlignment.Top,
            bool bold = false,
            double? fontSize = null,
            TableCellBorders borders = null,
            FontStyle? fontStyle = null);

        /// <summary>
        /// outputPath is passed by ref, so the call can change the caller's path variable.
        /// </summary>
        void Write(ref string outputPath, string extension);
    }
}
