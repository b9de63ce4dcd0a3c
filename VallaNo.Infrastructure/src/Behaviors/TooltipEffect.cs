using System.Windows;
using System.Windows.Media.Effects;

namespace VallaNo.Infrastructure.Behaviors
{
    /// <summary>
    /// Attached switch for a tooltip's visual effects: when false the element's Effect (its shadow)
    /// is removed.
    /// </summary>
    public static class TooltipEffect
    {
        public static readonly DependencyProperty AreEffectsEnabledProperty =
            DependencyProperty.RegisterAttached("AreEffectsEnabled", typeof(bool), typeof(TooltipEffect),
                new PropertyMetadata(true, (d, e) => { if (d is UIElement element && !(bool)e.NewValue) element.Effect = null; }));

        public static bool GetAreEffectsEnabled(DependencyObject element) => (bool)element.GetValue(AreEffectsEnabledProperty);

        public static void SetAreEffectsEnabled(DependencyObject element, bool value) => element.SetValue(AreEffectsEnabledProperty, value);
    }
}
