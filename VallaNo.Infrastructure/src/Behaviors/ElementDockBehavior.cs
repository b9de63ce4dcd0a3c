using System.Windows;

namespace VallaNo.Infrastructure.Behaviors
{
    /// <summary>
    /// Attached default dock state of an element (a grid column): whether it starts docked.
    /// </summary>
    public static class ElementDockBehavior
    {
        public static readonly DependencyProperty DefaultDockStateProperty =
            DependencyProperty.RegisterAttached("DefaultDockState", typeof(bool), typeof(ElementDockBehavior), new PropertyMetadata(true));

        public static bool GetDefaultDockState(DependencyObject element) => (bool)element.GetValue(DefaultDockStateProperty);

        public static void SetDefaultDockState(DependencyObject element, bool value) => element.SetValue(DefaultDockStateProperty, value);
    }
}
