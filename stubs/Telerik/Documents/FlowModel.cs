// Stand-in for the Telerik flow document model (RadFlowDocument and its sections, paragraphs, runs,
// tables, images, fields and styles), written for this project: members that the callers use only.
// Formatting that needs WPF types (font weight/style, colours) is kept boxed or as bytes, so the
// model and its providers load where WPF does not.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Telerik.Windows.Documents.Flow.Model.Fields;
using Telerik.Windows.Documents.Flow.Model.Shapes;
using Telerik.Windows.Documents.Flow.Model.Styles;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace Telerik.Windows.Documents.Flow.Model
{
    public abstract class DocumentElementBase
    {
        protected DocumentElementBase(RadFlowDocument document) { Document = document; }

        public RadFlowDocument Document { get; internal set; }

        public DocumentElementBase Parent { get; internal set; }

        internal virtual IEnumerable<DocumentElementBase> Children => Enumerable.Empty<DocumentElementBase>();

        /// <summary>All descendants of type T, in document order.</summary>
        public IEnumerable<T> EnumerateChildrenOfType<T>() where T : DocumentElementBase
        {
            foreach (var child in Children)
            {
                if (child is T match) yield return match;
                foreach (var inner in child.EnumerateChildrenOfType<T>()) yield return inner;
            }
        }
    }

    /// <summary>A list whose items get this element as parent when added.</summary>
    public class ElementCollection<T> : Collection<T> where T : DocumentElementBase
    {
        private readonly DocumentElementBase owner;

        internal ElementCollection(DocumentElementBase owner) { this.owner = owner; }

        protected override void InsertItem(int index, T item)
        {
            item.Parent = owner;
            item.Document = owner.Document;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            item.Parent = owner;
            item.Document = owner.Document;
            base.SetItem(index, item);
        }
    }

    public class RadFlowDocument : DocumentElementBase
    {
        public RadFlowDocument() : base(null)
        {
            Document = this;
            Sections = new SectionCollection(this);
        }

        public SectionCollection Sections { get; }

        public DocumentVariableCollection DocumentVariables { get; } = new DocumentVariableCollection();

        public StyleRepository StyleRepository { get; } = new StyleRepository();

        /// <summary>The template's styles part as read; the DOCX export writes it back.</summary>
        internal byte[] StylesPart { get; set; }

        internal override IEnumerable<DocumentElementBase> Children
            => Sections.SelectMany(s => s.Headers.Concat<DocumentElementBase>(new[] { s }).Concat(s.Footers));

        /// <summary>Recomputes every field's result in document order.</summary>
        public void UpdateFields()
        {
            foreach (var field in EnumerateChildrenOfType<FieldCharacter>().Select(f => f.FieldInfo).Distinct().ToList())
            {
                field.UpdateField();
            }
        }
    }

    public class SectionCollection : ElementCollection<Section>
    {
        private readonly RadFlowDocument document;

        internal SectionCollection(RadFlowDocument document) : base(document) { this.document = document; }

        public Section AddSection()
        {
            var section = new Section(document);
            Add(section);
            return section;
        }
    }

    public class DocumentVariableCollection : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string this[string name] { get => values[name]; set => values[name] = value; }

        public bool Contains(string name) => values.ContainsKey(name);

        public void Add(string name, string value) => values.Add(name, value);

        public bool Remove(string name) => values.Remove(name);

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => values.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class BlockContainerBase : DocumentElementBase
    {
        protected BlockContainerBase(RadFlowDocument document) : base(document) { Blocks = new BlockCollection(this); }

        public BlockCollection Blocks { get; }

        internal override IEnumerable<DocumentElementBase> Children => Blocks;
    }

    public class BlockCollection : ElementCollection<BlockBase>
    {
        private readonly BlockContainerBase owner;

        internal BlockCollection(BlockContainerBase owner) : base(owner) { this.owner = owner; }

        public Paragraph AddParagraph()
        {
            var paragraph = new Paragraph(owner.Document);
            Add(paragraph);
            return paragraph;
        }

        public Table AddTable()
        {
            var table = new Table(owner.Document);
            Add(table);
            return table;
        }
    }

    public class Section : BlockContainerBase
    {
        public Section(RadFlowDocument document) : base(document)
        {
            Headers = new HeaderFooterCollection<Header>(this, d => new Header(d));
            Footers = new HeaderFooterCollection<Footer>(this, d => new Footer(d));
        }

        public HeaderFooterCollection<Header> Headers { get; }

        public HeaderFooterCollection<Footer> Footers { get; }

        /// <summary>Page size in device-independent pixels (twips / 15), A4 unless a template gives one.</summary>
        internal double PageWidth { get; set; } = 11906 / 15.0;
        internal double PageHeight { get; set; } = 16838 / 15.0;

        /// <summary>The template's page margins (w:pgMar) as read; the DOCX export writes them back.</summary>
        internal DocumentFormat.OpenXml.Wordprocessing.PageMargin PageMargins { get; set; }
    }

    public class HeaderFooterCollection<T> : IEnumerable<T> where T : BlockContainerBase
    {
        private readonly Section section;
        private readonly Func<RadFlowDocument, T> create;
        private T item;

        internal HeaderFooterCollection(Section section, Func<RadFlowDocument, T> create)
        {
            this.section = section;
            this.create = create;
        }

        /// <summary>The default header or footer of the section (one per section here).</summary>
        public T Default => item;

        public T Add()
        {
            item = create(section.Document);
            item.Parent = section;
            return item;
        }

        public IEnumerator<T> GetEnumerator() => (item == null ? Enumerable.Empty<T>() : new[] { item }).GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Header : BlockContainerBase
    {
        internal Header(RadFlowDocument document) : base(document) { }
    }

    public class Footer : BlockContainerBase
    {
        internal Footer(RadFlowDocument document) : base(document) { }
    }

    public abstract class BlockBase : DocumentElementBase
    {
        protected BlockBase(RadFlowDocument document) : base(document) { }

        public BlockContainerBase BlockContainer => Parent as BlockContainerBase;
    }

    public class ParagraphSpacing
    {
        public double SpacingBefore { get; set; }
        public double SpacingAfter { get; set; }
    }

    public class Paragraph : BlockBase
    {
        public Paragraph(RadFlowDocument document) : base(document) { Inlines = new InlineCollection(this); }

        public InlineCollection Inlines { get; }

        public Alignment TextAlignment { get; set; } = Alignment.Left;

        public ParagraphSpacing Spacing { get; } = new ParagraphSpacing();

        public string StyleId { get; set; }

        internal override IEnumerable<DocumentElementBase> Children => Inlines;
    }

    public class InlineCollection : ElementCollection<InlineBase>
    {
        private readonly Paragraph owner;

        internal InlineCollection(Paragraph owner) : base(owner) { this.owner = owner; }

        public Run AddRun(string text)
        {
            var run = new Run(owner.Document) { Text = text };
            Add(run);
            return run;
        }

        public Run AddRun() => AddRun(string.Empty);
    }

    public abstract class InlineBase : DocumentElementBase
    {
        protected InlineBase(RadFlowDocument document) : base(document) { }

        public Paragraph Paragraph => Parent as Paragraph;
    }

    public class Run : InlineBase
    {
        // WPF FontWeight/FontStyle values, boxed so that the type loads without WPF.
        private object fontWeight;
        private object fontStyle;

        public Run(RadFlowDocument document) : base(document) { }

        public string Text { get; set; } = string.Empty;

        public ThemableFontFamily FontFamily { get; set; }

        private double? fontSize;

        /// <summary>In device-independent pixels (1/96 inch); 11 pt when not set.</summary>
        public double FontSize { get => fontSize ?? 11 / 0.75; set => fontSize = value; }

        internal bool HasFontSize => fontSize.HasValue;

        public System.Windows.FontWeight FontWeight
        {
            get => fontWeight is System.Windows.FontWeight w ? w : System.Windows.FontWeights.Normal;
            set => fontWeight = value;
        }

        public System.Windows.FontStyle FontStyle
        {
            get => fontStyle is System.Windows.FontStyle s ? s : System.Windows.FontStyles.Normal;
            set => fontStyle = value;
        }

        internal bool IsBold => fontWeight != null && WeightIsBold();

        internal bool IsItalic => fontStyle != null && StyleIsItalic();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool WeightIsBold() => ((System.Windows.FontWeight)fontWeight).ToOpenTypeWeight() >= 600;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool StyleIsItalic() => (System.Windows.FontStyle)fontStyle != System.Windows.FontStyles.Normal;

        internal void SetFormatting(object weight, object style)
        {
            fontWeight = weight;
            fontStyle = style;
        }
    }

    /// <summary>An image in the text flow, kept as the encoded bytes and its display size.</summary>
    public class ImageInline : InlineBase
    {
        public ImageInline(RadFlowDocument document) : base(document) { }

        public byte[] ImageData { get; set; }

        public string Extension { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    /// <summary>An image placed relative to the page; written like an inline image.</summary>
    public class FloatingImage : ImageInline
    {
        /// <summary>
        /// Here a FloatingImage derives from ImageInline, so any code that takes an ImageInline
        /// also takes a floating image. In Telerik the two are separate shape types, and each holds
        /// its picture in an Image object rather than as raw bytes.
        /// </summary>
        public FloatingImage(RadFlowDocument document) : base(document) { }

        public VerticalPosition VerticalPosition { get; set; }

        public HorizontalPosition HorizontalPosition { get; set; }
    }

    /// <summary>Marks a field in a paragraph; the field's result is the run that follows it.</summary>
    public class FieldCharacter : InlineBase
    {
        /// <summary>
        /// A field is marked here by a single character with no type. Telerik's FieldCharacter
        /// carries a FieldCharacterType, and a field has separate start, separator and end
        /// characters with the code runs between them.
        /// </summary>
        public FieldCharacter(RadFlowDocument document, FieldInfo field) : base(document) { FieldInfo = field; }

        public FieldInfo FieldInfo { get; }
    }

    public class Table : BlockBase
    {
        public Table(RadFlowDocument document) : base(document) { Rows = new TableRowCollection(this); }

        public TableRowCollection Rows { get; }

        public string StyleId { get; set; }

        public TableWidthUnit PreferredWidth { get; set; }

        public double Indent { get; set; }

        internal override IEnumerable<DocumentElementBase> Children => Rows;
    }

    public class TableRowCollection : ElementCollection<TableRow>
    {
        private readonly Table table;

        internal TableRowCollection(Table table) : base(table) { this.table = table; }

        public TableRow AddTableRow()
        {
            var row = new TableRow(table.Document);
            Add(row);
            return row;
        }
    }

    public class TableRow : DocumentElementBase
    {
        public TableRow(RadFlowDocument document) : base(document) { Cells = new TableCellCollection(this); }

        public TableCellCollection Cells { get; }

        public TableRowHeight Height { get; set; }

        public Table Table => Parent as Table;

        internal override IEnumerable<DocumentElementBase> Children => Cells;
    }

    public class TableCellCollection : ElementCollection<TableCell>
    {
        private readonly TableRow row;

        internal TableCellCollection(TableRow row) : base(row) { this.row = row; }

        public TableCell AddTableCell()
        {
            var cell = new TableCell(row.Document);
            Add(cell);
            return cell;
        }
    }

    public class TableCellShading
    {
        public ThemableColor BackgroundColor { get; set; }
    }

    public class TableCell : BlockContainerBase
    {
        public TableCell(RadFlowDocument document) : base(document) { }

        public TableCellShading Shading { get; } = new TableCellShading();

        public TableCellBorders Borders { get; set; }

        public Styles.VerticalAlignment VerticalAlignment { get; set; } = Styles.VerticalAlignment.Top;

        public TableWidthUnit PreferredWidth { get; set; }

        public TableRow Row => Parent as TableRow;
    }
}

namespace Telerik.Windows.Documents.Flow.Model.Fields
{
    /// <summary>
    /// A field: its code and its result run. SEQ fields count the same-named SEQ fields before
    /// them; DOCVARIABLE fields show the document variable; other codes keep their result.
    /// </summary>
    public class FieldInfo
    {
        public FieldInfo(RadFlowDocument document, string code, Run result)
        {
            Document = document;
            Code = code;
            Result = result;
        }

        public RadFlowDocument Document { get; }

        public string Code { get; }

        public Run Result { get; }

        public void UpdateField()
        {
            var parts = (Code ?? string.Empty).Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2 || Result == null) return;
            // Only SEQ and DOCVARIABLE codes are evaluated here. Any switches after the identifier
            // are ignored, so SEQ simply counts matching fields up to this one. Telerik's field
            // update also computes other field types, such as DATE.
            switch (parts[0].ToUpperInvariant())
            {
                case "SEQ":
                    int number = 0;
                    foreach (var field in Document.EnumerateChildrenOfType<FieldCharacter>().Select(f => f.FieldInfo).Distinct())
                    {
                        var p = field.Code.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (p.Length > 1 && p[0].Equals("SEQ", StringComparison.OrdinalIgnoreCase) && p[1] == parts[1]) number++;
                        if (field == this) break;
                    }
                    Result.Text = number.ToString();
                    break;
                case "DOCVARIABLE":
                    var name = parts[1].Trim('"');
                    if (Document.DocumentVariables.Contains(name)) Result.Text = Document.DocumentVariables[name];
                    break;
            }
        }
    }
}
