using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using System.Windows.Interactivity;

namespace VallaNo.Windows.Behaviors
{
    /// <summary>
    /// Provides a custom interaction with a RadListBox when it has been selected
    /// </summary>
    public class UnselectableRadListBoxBehavior : Behavior<RadListBox>
    {
        /// <summary>
        /// Identifies the IsAttached dependency property
        /// </summary>
        public static DependencyProperty IsAttachedProperty = DependencyProperty.RegisterAttached(
        "IsAttached", typeof( bool ), typeof( UnselectableRadListBoxBehavior ),
        new FrameworkPropertyMetadata( false, new PropertyChangedCallback( OnIsAttachedChanged ) ) );

        /// <summary>
        /// Gets the IsAttached attached property
        /// </summary>
        /// <param name="o">Objec to get the attached property from</param>
        /// <returns>Value of IsAttached attached property</returns>
        public static bool GetIsAttached( DependencyObject o )
        {
            return (bool)o.GetValue( IsAttachedProperty );
        }

        /// <summary>
        /// Sets the IsAttached attached property
        /// </summary>
        /// <param name="o">Object to set the attached property for</param>
        /// <param name="value">Object value to set for the attached property</param>
        public static void SetIsAttached( DependencyObject o, bool value )
        {
            o.SetValue( IsAttachedProperty, value );
        }

        /// <summary>
        /// Raised when a behavior has been attached to an object
        /// </summary>
        protected override void OnAttached()
        {
            // Clears the selection once on attach and again on every SelectionChanged, so the list
            // never keeps a selected item. The direct call passes null event data, which the
            // handler never reads.
            base.OnAttached();
            this.AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
            AssociatedObject_SelectionChanged( this.AssociatedObject, null );
        }

        /// <summary>
        /// Raised when a behavior has been detached from an object
        /// </summary>
        protected override void OnDetaching()
        {
            // After unhooking, selections made in the list stay in place.
            base.OnDetaching();
            this.AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;
        }

        /// <summary>
        /// Raised when a selection has changed within an object
        /// </summary>
        /// <param name="sender">Object that fired the event</param>
        /// <param name="e">Event data</param>
        static void AssociatedObject_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // The handler is static, so it reaches the list through sender rather than
            // AssociatedObject. Senders that are not a RadListBox are ignored.
            var listBox = sender as RadListBox;
            if( null != listBox )
            {
                listBox.SelectionHelper.ClearSelection();
            }
        }

        /// <summary>
        /// Raised when an attached property has changed in within an object
        /// </summary>
        /// <param name="o">Object that fired the event</param>
        /// <param name="e">Event data</param>
        static void OnIsAttachedChanged( DependencyObject o, DependencyPropertyChangedEventArgs e )
        {
        }
    }
}
