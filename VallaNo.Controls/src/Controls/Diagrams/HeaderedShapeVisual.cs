/*
 * Adds header content and a header data template, both defaulting to null, as dependency
 * properties on top of ShapeVisual.
 */
using System.Windows;
using System.Windows.Controls;

namespace VallaNo.Windows.Controls.Diagrams
{
    public class HeaderedShapeVisual : ShapeVisual
    {
        public static readonly DependencyProperty HeaderProperty = Control.RegisterProperty<object, HeaderedShapeVisual>(nameof(Header), null);
        public static readonly DependencyProperty HeaderTemplateProperty = Control.RegisterProperty<DataTemplate, HeaderedShapeVisual>(nameof(HeaderTemplate), null);

        public HeaderedShapeVisual()
        {
            // Derived constructors run after this one, so a DefaultStyleKey they set, as
            // ExpanderShapeVisual does, replaces this one.
            DefaultStyleKey = typeof(HeaderedShapeVisual);
        }

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public DataTemplate HeaderTemplate
        {
            get => (DataTemplate)GetValue(HeaderTemplateProperty);
            set => SetValue(HeaderTemplateProperty, value);
        }
    }
}
