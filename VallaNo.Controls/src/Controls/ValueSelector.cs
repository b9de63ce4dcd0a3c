using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using VallaNo.Windows.Text;

namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// A combo box whose Increment and Decrement template buttons step the selection forward and
    /// back, wrapping at both ends.
    /// </summary>
    public class ValueSelector : ComboBox
    {
        #region Construction

        /// <summary>
        /// Creates a new instance of our ValueSelector
        /// </summary>
        public ValueSelector()
        {
            DefaultStyleKey = typeof(ValueSelector);
        }

        #endregion
        #region Members

        Button Increment = null;
        Button Decrement = null;

        #endregion
        #region Protected Functions
        
        /// <summary>
        /// Called when this control's template has applied.
        /// We'll use this as a hook to re-aquire our visual controls
        /// and then have them automatically wire themselves in.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Both buttons are optional template parts. Without them the control behaves as a
            // plain combo box.
            Increment = GetTemplateChild(
                "Increment") as Button;
            
            if (Increment != null)
            {
                Increment.Click += OnIncrement;
            }

            Decrement = GetTemplateChild(
                "Decrement") as Button;
            
            if (Decrement != null)
            {
                Decrement.Click += OnDecrement;
            }
        }
        #endregion
        #region Private Functions

        /// <summary>
        /// Handles the click event of the increment button.
        /// </summary>
        private void OnIncrement(object sender, RoutedEventArgs e)
        {
            // With nothing selected, SelectedIndex is -1, so the target becomes the first item.
            // From the last item of three (index 2), the target 3 wraps to 0.
            var targetIndex = SelectedIndex + 1;
            if (targetIndex > Items.Count - 1)
            {
                targetIndex = 0;
            }

            // With no items, the wrapped target 0 is still out of range, so the selection is left
            // unchanged.
            if (targetIndex >= 0 && targetIndex < Items.Count)
            {
                SelectedItem = Items[targetIndex];
            }
        }

        /// <summary>
        /// Handles the click event of the decrement button.
        /// </summary>
        private void OnDecrement(object sender, RoutedEventArgs e)
        {
            // With nothing selected, -1 - 1 = -2 wraps to the last item. From index 0 of three
            // items, the target wraps to 2.
            var targetIndex = SelectedIndex - 1;
            if (targetIndex < 0)
            {
                targetIndex = Items.Count - 1;
            }

            // With no items, the wrapped target is -1, so the selection is left unchanged.
            if (targetIndex >= 0 && targetIndex < Items.Count)
            {
                SelectedItem = Items[targetIndex];
            }
        }

        #endregion
    }
}
