/*
 * UpdateMode recomputes Content and ToolTip from IsChecked whenever the button is checked or
 * unchecked and whenever any of the four mode properties changes. Because of this, the mode values
 * can be set in XAML in any order and the current state still ends up shown.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace VallaNo.Infrastructure
{
    /// <summary>
    /// A toggle button that shows one content and tooltip when on (expert mode) and another when off.
    /// </summary>
    public class ExpertModeToggle : ToggleButton
    {
        public static readonly DependencyProperty ModeOnContentProperty = DependencyProperty.Register(nameof(ModeOnContent), typeof(object), typeof(ExpertModeToggle), new PropertyMetadata(null, (d, e) => ((ExpertModeToggle)d).UpdateMode()));
        public static readonly DependencyProperty ModeOffContentProperty = DependencyProperty.Register(nameof(ModeOffContent), typeof(object), typeof(ExpertModeToggle), new PropertyMetadata(null, (d, e) => ((ExpertModeToggle)d).UpdateMode()));
        public static readonly DependencyProperty ModeOnToolTipProperty = DependencyProperty.Register(nameof(ModeOnToolTip), typeof(object), typeof(ExpertModeToggle), new PropertyMetadata(null, (d, e) => ((ExpertModeToggle)d).UpdateMode()));
        public static readonly DependencyProperty ModeOffToolTipProperty = DependencyProperty.Register(nameof(ModeOffToolTip), typeof(object), typeof(ExpertModeToggle), new PropertyMetadata(null, (d, e) => ((ExpertModeToggle)d).UpdateMode()));

        public object ModeOnContent { get => GetValue(ModeOnContentProperty); set => SetValue(ModeOnContentProperty, value); }
        public object ModeOffContent { get => GetValue(ModeOffContentProperty); set => SetValue(ModeOffContentProperty, value); }
        public object ModeOnToolTip { get => GetValue(ModeOnToolTipProperty); set => SetValue(ModeOnToolTipProperty, value); }
        public object ModeOffToolTip { get => GetValue(ModeOffToolTipProperty); set => SetValue(ModeOffToolTipProperty, value); }

        protected override void OnChecked(RoutedEventArgs e) { base.OnChecked(e); UpdateMode(); }

        protected override void OnUnchecked(RoutedEventArgs e) { base.OnUnchecked(e); UpdateMode(); }

        private void UpdateMode()
        {
            // A null (indeterminate) IsChecked counts as off here, but OnIndeterminate is not
            // overridden, so entering that state leaves whatever content was shown before.
            bool on = IsChecked == true;
            // Content and ToolTip are set locally on every update, overwriting any value given to
            // them directly, so they should be supplied through the mode properties.
            Content = on ? ModeOnContent : ModeOffContent;
            ToolTip = on ? ModeOnToolTip : ModeOffToolTip;
        }
    }
}
