// Stand-in for the other Telerik controls this program names (ribbon window and tab, tree view, menus,
// tool tip, desktop alert, watermark box, helpers), written for this project: plain WPF kin.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Telerik.Windows
{
    public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);

    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }
}

namespace Telerik.Windows.Controls.Primitives
{
    public class ItemsControlSelector : ListBox { }
}

namespace Telerik.Windows.Controls
{
    public class RadRibbonWindow : Window { }

    public class RadRibbonTab : TabItem
    {
        /// <summary>
        /// Only stored here: nothing groups or hides the tab by it, whereas in Telerik's ribbon it
        /// ties the tab to the contextual group of that name.
        /// </summary>
        public static readonly DependencyProperty ContextualGroupNameProperty = DependencyProperty.Register(nameof(ContextualGroupName), typeof(string), typeof(RadRibbonTab));
        public string ContextualGroupName { get => (string)GetValue(ContextualGroupNameProperty); set => SetValue(ContextualGroupNameProperty, value); }
    }

    /// <summary>A tree view that also reports selection changes as SelectionChanged.</summary>
    public class RadTreeView : TreeView
    {
        public event SelectionChangedEventHandler SelectionChanged;

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            // Each list holds at most one item, since the base TreeView selects only one, while
            // Telerik's RadTreeView can select several.
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent,
                e.OldValue == null ? new object[0] : new[] { e.OldValue }, e.NewValue == null ? new object[0] : new[] { e.NewValue }));
        }
    }

    /// <summary>A context menu; RadContextMenu.ContextMenu sets it as an element's ContextMenu.</summary>
    public class RadContextMenu : ContextMenu
    {
        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached("ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu),
            new PropertyMetadata((d, e) => { if (d is FrameworkElement fe) fe.ContextMenu = (ContextMenu)e.NewValue; }));
        public static RadContextMenu GetContextMenu(DependencyObject element) => (RadContextMenu)element.GetValue(ContextMenuProperty);
        public static void SetContextMenu(DependencyObject element, RadContextMenu value) => element.SetValue(ContextMenuProperty, value);
    }

    /// <summary>A menu item whose Click carries RadRoutedEventArgs.</summary>
    public class RadMenuItem : MenuItem
    {
        public static new readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadMenuItem));
        public new event RadRoutedEventHandler Click { add => AddHandler(ClickEvent, value); remove => RemoveHandler(ClickEvent, value); }

        protected override void OnClick()
        {
            base.OnClick();
            RaiseEvent(new RadRoutedEventArgs(ClickEvent, this));
        }
    }

    public class RadToolTip : ToolTip { }

    /// <summary>
    /// A plain TextBox with no watermark of its own, unlike Telerik's, which shows its
    /// WatermarkContent while empty.
    /// </summary>
    public class RadWatermarkTextBox : TextBox { }

    /// <summary>Gives the parameter (the watermark) in place of a null or empty value.</summary>
    public class WatermarkConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value == null || value as string == "" ? parameter : value;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Equals(value, parameter) ? null : value;
    }

    /// <summary>Settings for the predefined dialogs.</summary>
    public class DialogParameters { }

    public class PageIndexChangedEventArgs : EventArgs
    {
        public PageIndexChangedEventArgs(int oldPageIndex, int newPageIndex) { OldPageIndex = oldPageIndex; NewPageIndex = newPageIndex; }
        public int OldPageIndex { get; }
        public int NewPageIndex { get; }
    }

    public static class ChildrenOfTypeExtensions
    {
        /// <summary>All descendants of the given type in the visual tree, depth first.</summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T t) yield return t;
                foreach (var d in child.ChildrenOfType<T>()) yield return d;
            }
        }
    }

    /// <summary>A notice with an icon, a header and content.</summary>
    public class RadDesktopAlert : HeaderedContentControl
    {
        static RadDesktopAlert() => DefaultStyleKeyProperty.OverrideMetadata(typeof(RadDesktopAlert), new FrameworkPropertyMetadata(typeof(RadDesktopAlert)));
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(object), typeof(RadDesktopAlert));
        public static readonly DependencyProperty IconColumnWidthProperty = DependencyProperty.Register(nameof(IconColumnWidth), typeof(double), typeof(RadDesktopAlert), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty IconMarginProperty = DependencyProperty.Register(nameof(IconMargin), typeof(Thickness), typeof(RadDesktopAlert));
        public object Icon { get => GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public double IconColumnWidth { get => (double)GetValue(IconColumnWidthProperty); set => SetValue(IconColumnWidthProperty, value); }
        public Thickness IconMargin { get => (Thickness)GetValue(IconMarginProperty); set => SetValue(IconMarginProperty, value); }
        public TimeSpan ShowDuration { get; set; } = TimeSpan.FromSeconds(5);
    }

    /// <summary>Shows alerts in a borderless topmost window at the bottom right of the work area for the alert's ShowDuration.</summary>
    public class RadDesktopAlertManager
    {
        public void ShowAlert(RadDesktopAlert alert, bool useAnimation)
        {
            var window = new Window
            {
                WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize, ShowInTaskbar = false, Topmost = true, ShowActivated = false,
                SizeToContent = SizeToContent.WidthAndHeight, Content = alert, Opacity = useAnimation ? 0 : 1,
            };
            window.Loaded += (s, e) =>
            {
                var area = SystemParameters.WorkArea;
                // Every alert goes to the same corner spot, so several alerts overlap, where
                // Telerik's manager stacks them.
                window.Left = area.Right - window.ActualWidth - 8;
                window.Top = area.Bottom - window.ActualHeight - 8;
                if (useAnimation) window.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(1, TimeSpan.FromMilliseconds(300)));
            };
            var timer = new DispatcherTimer { Interval = alert.ShowDuration };
            timer.Tick += (s, e) => { timer.Stop(); window.Close(); };
            window.Show();
            timer.Start();
        }
    }
}
