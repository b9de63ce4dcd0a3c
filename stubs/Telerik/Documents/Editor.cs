// Stand-in for the Telerik RadFlowDocumentEditor, written for this project: inserts text, paragraphs,
// tables, fields and images at a caret (a paragraph and a position in its inlines).
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.Flow.Model.Fields;
using Telerik.Windows.Documents.Flow.Model.Styles;

namespace Telerik.Windows.Documents.Flow.Model.Editing
{
    public class RadFlowDocumentEditor
    {
        private Paragraph paragraph;
        private int position;
        private CharacterProperties characterFormatting;

        public RadFlowDocumentEditor(RadFlowDocument document) { Document = document; }

        public RadFlowDocument Document { get; }

        /// <summary>Formatting applied to the text inserted from now on.</summary>
        public CharacterProperties CharacterFormatting => characterFormatting ?? (characterFormatting = new CharacterProperties());

        public void MoveToParagraphStart(Paragraph target)
        {
            paragraph = target;
            position = 0;
        }

        public Run InsertText(string text)
        {
            var run = new Run(Document) { Text = text ?? string.Empty };
            if (characterFormatting != null) ApplyFormatting(run);
            Insert(run);
            return run;
        }

        /// <summary>Splits the current paragraph at the caret; the caret moves to the new one.</summary>
        public Paragraph InsertParagraph()
        {
            var current = Current();
            var next = new Paragraph(Document) { TextAlignment = current.TextAlignment, StyleId = current.StyleId };
            var blocks = current.BlockContainer.Blocks;
            blocks.Insert(blocks.IndexOf(current) + 1, next);
            while (current.Inlines.Count > position)
            {
                var inline = current.Inlines[position];
                current.Inlines.RemoveAt(position);
                next.Inlines.Add(inline);
            }
            MoveToParagraphStart(next);
            return next;
        }

        /// <summary>Inserts an empty table after the current paragraph; the caret moves past it.</summary>
        public Table InsertTable()
        {
            var current = Current();
            var blocks = current.BlockContainer.Blocks;
            var table = new Table(Document);
            blocks.Insert(blocks.IndexOf(current) + 1, table);
            var after = new Paragraph(Document);
            blocks.Insert(blocks.IndexOf(table) + 1, after);
            MoveToParagraphStart(after);
            return table;
        }

        /// <summary>A table of the grid's visible columns: a header row, then a row for each item.</summary>
        public Table InsertTable(RadGridView gridView)
        {
            var table = InsertTable();
            foreach (var values in GridViewExport.GetRows(gridView, null))
            {
                var row = table.Rows.AddTableRow();
                foreach (var value in values)
                {
                    row.Cells.AddTableCell().Blocks.AddParagraph().Inlines.AddRun(value);
                }
            }
            return table;
        }

        /// <summary>Inserts a field with its code and an initial result.</summary>
        public FieldInfo InsertField(string code, string result)
        {
            var resultRun = new Run(Document) { Text = result ?? string.Empty };
            if (characterFormatting != null) ApplyFormatting(resultRun);
            var field = new FieldInfo(Document, code, resultRun);
            // Only one field character and the result run are inserted here. Telerik's editor
            // writes a start character, a run holding the code, a separator character, the result
            // and an end character.
            Insert(new FieldCharacter(Document, field));
            Insert(resultRun);
            return field;
        }

        public ImageInline InsertImageInline(Stream stream, string extension)
            => InsertImage(new ImageInline(Document), stream, extension, 0, 0);

        public ImageInline InsertImageInline(Stream stream, string extension, System.Windows.Size size)
            => InsertImage(new ImageInline(Document), stream, extension, size.Width, size.Height);

        public FloatingImage InsertFloatingImage(Stream stream, string extension, System.Windows.Size size)
            => InsertImage(new FloatingImage(Document), stream, extension, size.Width, size.Height);

        private T InsertImage<T>(T image, Stream stream, string extension, double width, double height) where T : ImageInline
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                image.ImageData = copy.ToArray();
            }
            image.Extension = extension;
            image.Width = width;
            image.Height = height;
            if (width <= 0 || height <= 0) ImageSize.Read(image);
            Insert(image);
            return image;
        }

        private void Insert(InlineBase inline)
        {
            var current = Current();
            current.Inlines.Insert(position++, inline);
        }

        private Paragraph Current()
        {
            if (paragraph == null)
            {
                var section = Document.Sections.FirstOrDefault() ?? Document.Sections.AddSection();
                paragraph = section.Blocks.OfType<Paragraph>().LastOrDefault() ?? section.Blocks.AddParagraph();
                position = paragraph.Inlines.Count;
            }
            return paragraph;
        }

        /// <summary>
        /// Only the font family, size, weight and style are copied to the run here. Telerik's
        /// editor applies all of its character formatting to inserted text, colour and underline
        /// included.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyFormatting(Run run)
        {
            if (characterFormatting.FontFamily.LocalValue != null) run.FontFamily = characterFormatting.FontFamily.LocalValue;
            if (characterFormatting.FontSize.LocalValue.HasValue) run.FontSize = characterFormatting.FontSize.LocalValue.Value;
            run.SetFormatting(characterFormatting.FontWeight.LocalValue, characterFormatting.FontStyle.LocalValue);
        }
    }

    /// <summary>Reads the pixel size of a PNG or JPEG (at 96 DPI) when no display size is given.</summary>
    internal static class ImageSize
    {
        internal static void Read(ImageInline image)
        {
            var d = image.ImageData;
            if (d.Length > 24 && d[0] == 0x89 && d[1] == 0x50)
            {
                image.Width = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                image.Height = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return;
            }
            for (int i = 2; i + 8 < d.Length && d[0] == 0xFF && d[1] == 0xD8;)
            {
                int marker = d[i + 1], length = (d[i + 2] << 8) | d[i + 3];
                if (marker >= 0xC0 && marker <= 0xC3)
                {
                    image.Height = (d[i + 5] << 8) | d[i + 6];
                    image.Width = (d[i + 7] << 8) | d[i + 8];
                    return;
                }
                i += 2 + length;
            }
            image.Width = image.Width > 0 ? image.Width : 100;
            image.Height = image.Height > 0 ? image.Height : 100;
        }
    }
}
