using VallaNo.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System;
using System.Windows;
using VallaNo.Extensions;

namespace VallaNo.Windows.Behaviors
{
    // Behavior that can be attached on combo box when binding to some cells where all combo boxes share the same ItemsSource.
    public static class GridComboBoxBehavior
    {
        public static readonly DependencyProperty EndEditOnDropDownClosedProperty =
            DependencyProperty.RegisterAttached("EndEditOnDropDownClosed", typeof(bool), typeof(GridComboBoxBehavior), new PropertyMetadata(HookEndEditOnDropDownClosed));

        public static bool GetEndEditOnDropDownClosed(DependencyObject obj)
        {
            return (bool)obj.GetValue(EndEditOnDropDownClosedProperty);
        }

        public static void SetEndEditOnDropDownClosed(DependencyObject obj, bool value)
        {
            obj.SetValue(EndEditOnDropDownClosedProperty, value);
        }

        /// <summary>
        /// The DropDownClosed handler is added only when the value becomes true, and only on a
        /// RadComboBox; other elements ignore the property.
        /// </summary>
        private static void HookEndEditOnDropDownClosed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadComboBox comboBox = d as RadComboBox;

            if (comboBox != null && (bool)e.NewValue)
            {
                comboBox.DropDownClosed += OnDropDownClosed;
            }
        }

        private static void OnDropDownClosed(object sender, EventArgs e)
        {
            RadComboBox comboBox = sender as RadComboBox;

            if (comboBox != null)
            {
                // The nearest RadGridView ancestor is used, so a combo box outside any grid closes
                // with no effect.
                RadGridView grid = XamlExtensions.FindParent<RadGridView>(comboBox);

                if (grid != null)
                {
                    // Workaround Telerik bug where the comboBox is not reset properly to non-edit state
                    grid.CurrentCell.IsInEditMode = false;
                }
            }
        }
    }
}
