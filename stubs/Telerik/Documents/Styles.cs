// Stand-in for the Telerik flow document styles, shapes and themable values, written for this
// project: the members that the callers use. Colours are kept as ARGB bytes.
using System.Collections.Generic;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace Telerik.Windows.Documents.Flow.Model.Styles
{
    public enum Alignment { Left, Center, Right, Justified }

    public enum VerticalAlignment { Top, Center, Bottom }

    public enum BorderStyle { None, Single, Double, Dotted, Dashed, Thick }

    public enum TableWidthUnitType { Auto, Fixed, Percent }

    public enum HeightType { Auto, AtLeast, Exact }

    public enum StyleType { Paragraph, Character, Table }

    public class Border
    {
        public Border(BorderStyle style) : this(0, style, null) { }

        public Border(double thickness, BorderStyle style, ThemableColor color)
        {
            Thickness = thickness;
            Style = style;
            Color = color;
        }

        public double Thickness { get; }
        public BorderStyle Style { get; }
        public ThemableColor Color { get; }
    }

    public class TableCellBorders
    {
        public TableCellBorders(Border left, Border top, Border right, Border bottom)
            : this(left, top, right, bottom, null, null, null, null) { }

        /// <summary>
        /// The inside and diagonal borders are accepted but not kept in this stub, and no
        /// properties expose them; Telerik's TableCellBorders keeps all eight borders.
        /// </summary>
        public TableCellBorders(Border left, Border top, Border right, Border bottom,
            Border insideHorizontal, Border insideVertical, Border diagonalDown, Border diagonalUp)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public Border Left { get; }
        public Border Top { get; }
        public Border Right { get; }
        public Border Bottom { get; }
    }

    public class TableWidthUnit
    {
        public TableWidthUnit(TableWidthUnitType type, double value)
        {
            Type = type;
            Value = value;
        }

        public TableWidthUnitType Type { get; }
        public double Value { get; }
    }

    public class TableRowHeight
    {
        public TableRowHeight(HeightType type, double value)
        {
            Type = type;
            Value = value;
        }

        public HeightType Type { get; }
        public double Value { get; }
    }

    public class Style
    {
        public Style(string styleId, StyleType styleType)
        {
            Id = styleId;
            StyleType = styleType;
        }

        public string Id { get; }
        public StyleType StyleType { get; }
        public string Name { get; set; }
    }

    /// <summary>The styles of a document by id; built-in styles are added by id only.</summary>
    public class StyleRepository
    {
        private readonly Dictionary<string, Style> styles = new Dictionary<string, Style>();

        public void Add(Style style) => styles[style.Id] = style;

        /// <summary>
        /// Any id gets a plain paragraph-type style, named after its id and carrying no formatting.
        /// Telerik instead creates the built-in style with its own type and properties, for example
        /// a table style for a table style id.
        /// </summary>
        public Style AddBuiltInStyle(string styleId)
        {
            if (!styles.TryGetValue(styleId, out var style))
            {
                style = new Style(styleId, StyleType.Paragraph) { Name = styleId };
                styles.Add(styleId, style);
            }
            return style;
        }

        public bool Contains(string styleId) => styles.ContainsKey(styleId);

        public Style GetStyle(string styleId) => styles.TryGetValue(styleId, out var style) ? style : null;

        public IEnumerable<Style> Styles => styles.Values;
    }

    /// <summary>A formatting value set on the editor; null means none is set.</summary>
    public class LocalProperty<T>
    {
        public T LocalValue { get; set; }
    }

    public class CharacterProperties
    {
        public LocalProperty<ThemableFontFamily> FontFamily { get; } = new LocalProperty<ThemableFontFamily>();
        public LocalProperty<double?> FontSize { get; } = new LocalProperty<double?>();
        public LocalProperty<System.Windows.FontWeight?> FontWeight { get; } = new LocalProperty<System.Windows.FontWeight?>();
        public LocalProperty<System.Windows.FontStyle?> FontStyle { get; } = new LocalProperty<System.Windows.FontStyle?>();
    }
}

namespace Telerik.Windows.Documents.Flow.Model.Shapes
{
    public enum RelativeVerticalAlignment { Top, Center, Bottom, Inside, Outside }

    public enum RelativeHorizontalAlignment { Left, Center, Right, Inside, Outside }

    public enum VerticalRelativeFrom { Page, Margin, Paragraph, Line }

    public enum HorizontalRelativeFrom { Page, Margin, Column, Character }

    public class VerticalPosition
    {
        public VerticalPosition(VerticalRelativeFrom relativeFrom, RelativeVerticalAlignment alignment)
        {
            RelativeFrom = relativeFrom;
            Alignment = alignment;
        }

        public VerticalRelativeFrom RelativeFrom { get; }
        public RelativeVerticalAlignment Alignment { get; }
    }

    public class HorizontalPosition
    {
        public HorizontalPosition(HorizontalRelativeFrom relativeFrom, RelativeHorizontalAlignment alignment)
        {
            RelativeFrom = relativeFrom;
            Alignment = alignment;
        }

        public HorizontalRelativeFrom RelativeFrom { get; }
        public RelativeHorizontalAlignment Alignment { get; }
    }
}

namespace Telerik.Windows.Documents.Spreadsheet.Model
{
    public class ThemableColor
    {
        public ThemableColor(System.Windows.Media.Color color) : this(color.A, color.R, color.G, color.B) { }

        private ThemableColor(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public static ThemableColor FromArgb(byte a, byte r, byte g, byte b) => new ThemableColor(a, r, g, b);

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        /// <summary>RRGGBB, as DOCX writes colours.</summary>
        public string ToHex() => $"{R:X2}{G:X2}{B:X2}";
    }

    public class ThemableFontFamily
    {
        public ThemableFontFamily(string familyName) { FamilyName = familyName; }

        public string FamilyName { get; }
    }
}

namespace Telerik.Windows.Documents.Common.FormatProviders
{
    public interface IFormatProvider<T>
    {
        T Import(System.IO.Stream input);

        void Export(T document, System.IO.Stream output);
    }
}
