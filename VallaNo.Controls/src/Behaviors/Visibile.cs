using System;
using System.Windows;
using System.Windows.Controls;

namespace VallaNo.Windows.Behaviors
{
    /// <summary>
    /// Defines an attached property that changes the visible state of an element
    /// </summary>
    public static class Visibile
    {
        /// <summary>
        /// Context attached property
        /// </summary>
        public static readonly DependencyProperty ContextProperty =
            DependencyProperty.RegisterAttached( "Context", typeof( object ), typeof( Visibile ), new PropertyMetadata( null, OnDependencyPropertyChanged ) );

        /// <summary>
        /// Raised when an attached property value changes
        /// </summary>
        /// <param name="obj">Object that the attached property is on</param>
        /// <param name="e">Event data</param>
        static void OnDependencyPropertyChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e )
        {
            if( e.Property == ContextProperty )
            {
                // The old value is passed on, but only the new value decides visibility.
                OnContextChanged( obj, e.OldValue, e.NewValue );
            }
        }

        /// <summary>
        /// Gets the Context attached property
        /// </summary>
        /// <param name="obj">object to get the attached property from</param>
        /// <returns>Value of the Context attached property</returns>
        public static object GetContext( DependencyObject obj )
        {
            return obj.GetValue( ContextProperty ); ;
        }

        /// <summary>
        /// Sets the Context attached property
        /// </summary>
        /// <param name="obj">Object to set the attached property for</param>
        /// <param name="value">Object value to set in the attached property</param>
        public static void SetContext( DependencyObject obj, object value )
        {
            obj.SetValue( ContextProperty, value );
        }

        /// <summary>
        /// Raised when a Context attached property value changes
        /// </summary>
        /// <param name="obj">Object that contains the attached property</param>
        /// <param name="oldValue">Old attached property value</param>
        /// <param name="newValue">New attached property value</param>
        static void OnContextChanged( DependencyObject obj, object oldValue, object newValue )
        {
            // Targets that are not a FrameworkElement keep their visibility.
            if( obj is FrameworkElement )
            {
                SetVisibility( (FrameworkElement)obj, newValue );
            }
        }

        /// <summary>
        /// Sets the visibility of an element based on its Context attached property
        /// </summary>
        /// <param name="element">Element to set visibility for</param>
        /// <param name="context">Attached Property Value to set visible state to</param>
        static void SetVisibility( FrameworkElement element, object context )
        {
            // Null gives Collapsed, and a bool goes through ControlUtility.BoolToVisibility. Any
            // other value, such as the number 0 or an object, gives Visible.
            var visibility = Visibility.Visible;

            if( context == null )
            {
                visibility = Visibility.Collapsed;
            }
            else if( context is bool )
            {
                visibility = ControlUtility.BoolToVisibility( (bool)context );
            }

            // Set as a local value, so it takes precedence over style setters and replaces a
            // one-way binding on Visibility.
            element.Visibility = visibility;
        }
    }
}
