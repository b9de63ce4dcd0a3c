using VallaNo.Reflection;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Telerik.Windows.Controls;

namespace VallaNo.Windows.Behaviors
{
    /// <summary>
    /// Provides a behavior for selecting all text in a Text Box when it gets focus
    /// </summary>
    public class SelectAllTextBoxBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Raised when a behavior is attached to an object
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            // Every GotFocus selects the whole text, so typing after tabbing in replaces the
            // contents rather than appending to them.
            this.AssociatedObject.GotFocus += OnTextBoxGotFocus;
        }

        /// <summary>
        /// Raised when a behavior is detached from an object
        /// </summary>
        protected override void OnDetaching()
        {
            // Unhooked so the box stops selecting its text once the behavior is removed.
            this.AssociatedObject.GotFocus -= OnTextBoxGotFocus;
            base.OnDetaching();
        }

        /// <summary>
        /// Raised when the Text Box gets focus
        /// </summary>
        /// <param name="sender">Object that fired the event</param>
        /// <param name="e">Event data</param>
        void OnTextBoxGotFocus( object sender, RoutedEventArgs e )
        {
            this.AssociatedObject.SelectAll();
        }
    }
}
