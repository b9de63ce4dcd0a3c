/*
 * Attached properties and a trigger action for WPF views. Each of the three decorators replaces a
 * selector's ItemsSource in the same order: take and clear the SelectedValue binding, assign the
 * new items, then put the binding back. This stops the item swap from overwriting the bound source
 * value and lets the selection be matched against the new items. ComboBoxItemsSourceDecorator
 * targets WPF Selector controls, and the other two target Telerik ItemsControlSelector controls.
 * DesktopAlertAction turns a Prism notification request into a Telerik desktop alert.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interactivity;
using System.Windows.Media.Imaging;
using Prism.Interactivity.InteractionRequest;
using Telerik.Windows.Controls;
using ItemsControlSelector = Telerik.Windows.Controls.Primitives.ItemsControlSelector;

namespace VallaNo.Infrastructure
{
    /// <summary>
    /// Demonstrates sophisticated technique to preserve two-way binding SelectedValue after updating the ItemsSource for both ComboBox and ListBox
    /// </summary>
    public static class ComboBoxItemsSourceDecorator
    {
        /// <summary>
        /// Views set this attached property instead of ItemsSource directly, so every change goes
        /// through ItemsSourcePropertyChanged. Its default is null.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.RegisterAttached("ItemsSource", typeof(IEnumerable), typeof(ComboBoxItemsSourceDecorator),
                                                new PropertyMetadata(null, ItemsSourcePropertyChanged));

        /// <summary>
        /// Any UIElement can hold the value, but only Selector elements react to it. Other elements
        /// just store it.
        /// </summary>
        public static void SetItemsSource(UIElement element, IEnumerable value)
        {
            element.SetValue(ItemsSourceProperty, value);
        }

        public static IEnumerable GetItemsSource(UIElement element)
        {
            return (IEnumerable)element.GetValue(ItemsSourceProperty);
        }

        private static void ItemsSourcePropertyChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            Selector selector = element as Selector;
            if (selector == null)
            {
                return;
            }

            //first remove the selected value binding
            Binding selectedValueBinding = BindingOperations.GetBinding(selector, Selector.SelectedValueProperty);
            // If the binding stayed attached, replacing the items could make the selector reset
            // SelectedValue, for example to null when the old selection is missing from the new
            // list, and a two-way binding would write that null back to the source.
            BindingOperations.ClearBinding(selector, Selector.SelectedValueProperty);

            //then change the ItemsSource
            try
            {
                // A null value or a value that is not IEnumerable becomes null, which leaves the
                // selector with no items.
                selector.ItemsSource = e.NewValue as IEnumerable;
            }
            finally
            {
                //and the re-add the SelectedValue binding
                if (selectedValueBinding != null)
                {
                    // Reattaching makes the binding read the source value again, so the selector
                    // picks the matching item from the new list if there is one. Because this runs
                    // in the finally block, the binding is restored even if the assignment throws.
                    BindingOperations.SetBinding(selector, Selector.SelectedValueProperty, selectedValueBinding);
                }
            }
        }
    }

    public static class ListBoxItemsSourceDecorator
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.RegisterAttached("ItemsSource", typeof(IEnumerable), typeof(ListBoxItemsSourceDecorator),
                                                new PropertyMetadata(null, ItemsSourcePropertyChanged));

        public static void SetItemsSource(UIElement element, IEnumerable value)
        {
            element.SetValue(ItemsSourceProperty, value);
        }

        public static IEnumerable GetItemsSource(UIElement element)
        {
            return (IEnumerable)element.GetValue(ItemsSourceProperty);
        }

        private static void ItemsSourcePropertyChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            // Same clear, assign and restore sequence, but it matches Telerik ItemsControlSelector
            // controls and uses their own SelectedValueProperty. Any other element is ignored.
            ItemsControlSelector selector = element as ItemsControlSelector;
            if (selector == null)
            {
                return;
            }

            //first remove the selected value binding
            Binding selectedValueBinding = BindingOperations.GetBinding(selector, ItemsControlSelector.SelectedValueProperty);
            // The binding must be removed before the swap for the same reason as in the ComboBox
            // version: a reset during the swap must not reach the source.
            BindingOperations.ClearBinding(selector, ItemsControlSelector.SelectedValueProperty);

            //then change the ItemsSource
            try
            {
                selector.ItemsSource = e.NewValue as IEnumerable;
            }
            finally
            {
                //and the re-add the SelectedValue binding
                if (selectedValueBinding != null)
                {
                    BindingOperations.SetBinding(selector, ItemsControlSelector.SelectedValueProperty, selectedValueBinding);
                }
            }
        }
    }

    public static class ItemsSourceDecorator
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.RegisterAttached("ItemsSource", typeof(IEnumerable), typeof(ItemsSourceDecorator),
                                                new PropertyMetadata(null, ItemsSourcePropertyChanged));

        public static void SetItemsSource(UIElement element, IEnumerable value)
        {
            element.SetValue(ItemsSourceProperty, value);
        }

        public static IEnumerable GetItemsSource(UIElement element)
        {
            return (IEnumerable)element.GetValue(ItemsSourceProperty);
        }

        private static void ItemsSourcePropertyChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            // This is the same sequence again for Telerik selectors. The null check wraps the work
            // here instead of returning early.
            ItemsControlSelector selector = element as ItemsControlSelector;
            if (selector != null)
            {
                //first remove the selected value binding
                Binding selectedValueBinding = BindingOperations.GetBinding(selector, ItemsControlSelector.SelectedValueProperty);
                BindingOperations.ClearBinding(selector, ItemsControlSelector.SelectedValueProperty);

                //then change the ItemsSource
                try
                {
                    selector.ItemsSource = e.NewValue as IEnumerable;
                }
                finally
                {
                    //and the re-add the SelectedValue binding
                    if (selectedValueBinding != null)
                    {
                        BindingOperations.SetBinding(selector, ItemsControlSelector.SelectedValueProperty, selectedValueBinding);
                    }
                }
            }
        }
    }

    public class DesktopAlertAction : TriggerAction<FrameworkElement>
    {
        protected override void Invoke(object parameter)
        {
            // Parameters of any other type are ignored without showing anything, and so are
            // contexts that are not a Notification.
            InteractionRequestedEventArgs args = parameter as InteractionRequestedEventArgs;
            if (args == null)
            {
                return;
            }

            Notification notification = args.Context as Notification;
            if (notification != null)
            {
                // The icon comes from a pack URI into the VallaNo.Controls resources. BitmapImage
                // requires UriSource to be set between BeginInit and EndInit.
                BitmapImage ninja = new BitmapImage();

                ninja.BeginInit();
                ninja.UriSource = new Uri("pack://application:,,,/VallaNo.Controls;component/Resources/Images/VallaNo_white_48x.png");
                ninja.EndInit();

                // The alert shows the notification's Title as its header and its Content as its
                // body. The 48-pixel icon sits in a 48-wide column, with a margin on its left and
                // right.
                RadDesktopAlert alert = new RadDesktopAlert()
                {
                    Header = notification.Title,
                    Content = notification.Content,
                    Icon = new Image() { Source = ninja, Width = 48, Height = 48 },
                    IconColumnWidth = 48,
                    IconMargin = new Thickness(10, 0, 20, 0)
                };

                // A new manager is created for each alert.
                RadDesktopAlertManager manager = new RadDesktopAlertManager();
                manager.ShowAlert(alert, true);
            }
        }
    }
}
