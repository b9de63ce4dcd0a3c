using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VallaNo.Windows.Controls;
using System.Reflection;
using TextBox = System.Windows.Controls.TextBox;

namespace VallaNo.Windows.Behaviors
{
    /// <summary>
    /// Defines an attached property that changes the capitalization of text
    /// </summary>
    public static class TextCase
    {
        /// <summary>
        /// TextCase attached property
        /// </summary>
        public static readonly DependencyProperty CaseProperty =
            DependencyProperty.RegisterAttached( "Case", typeof( TextCasing ), typeof( TextCase ), new PropertyMetadata( TextCasing.Normal, OnDependencyPropertyChanged ) );

        /// <summary>
        /// Text attached property
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached( "Text", typeof( string ), typeof( TextCase ), new PropertyMetadata( string.Empty, OnDependencyPropertyChanged ) );

        /// <summary>
        /// Holds only TextBox and TextBlock instances that have been cased, until they unload.
        /// </summary>
        private static HashSet<FrameworkElement> elements = new HashSet<FrameworkElement>();

        /// <summary>
        /// Raised when an attached property value changes
        /// </summary>
        /// <param name="obj">Object that contains attached property</param>
        /// <param name="e">Property event data</param>
        static void OnDependencyPropertyChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e )
        {
            // Changes to the Text attached property are ignored here, because Text only stores the
            // uncased original.
            if( e.Property == CaseProperty )
            {
                OnCaseChanged( obj, (TextCasing)e.OldValue, (TextCasing)e.NewValue );
            }
        }

        /// <summary>
        /// Gets the TextCase attached property
        /// </summary>
        /// <param name="obj">Object that contains the attached property</param>
        /// <returns>Value of the TextCase attached property</returns>
        public static TextCasing GetCase( DependencyObject obj )
        {
            return (TextCasing)obj.GetValue( CaseProperty );
        }

        /// <summary>
        /// Sets the TextCase attached property
        /// </summary>
        /// <param name="obj">Object to set the attached property for</param>
        /// <param name="value">Value to set attached proeprty to</param>
        public static void SetCase( DependencyObject obj, TextCasing value )
        {
            obj.SetValue( CaseProperty, value );
        }

        /// <summary>
        /// Gets the Text attached property
        /// </summary>
        /// <param name="obj">Object to get the attached property for</param>
        /// <returns>Value of the text attached property</returns>
        public static string GetText( DependencyObject obj )
        {
            return (string)obj.GetValue( TextProperty ); ;
        }

        /// <summary>
        /// Sets the Text attached property
        /// </summary>
        /// <param name="obj">Object to set the attached property for</param>
        /// <param name="value">Value to add attached property for</param>
        public static void SetText( DependencyObject obj, string value )
        {
            obj.SetValue( TextProperty, value );
        }

        /// <summary>
        /// Raised when the TextCase attached property value changes
        /// </summary>
        /// <param name="obj">Object that contains the attached propety</param>
        /// <param name="oldValue">Old TextCase property</param>
        /// <param name="newValue">New TextCase property</param>
        static void OnCaseChanged( DependencyObject obj, TextCasing oldValue, TextCasing newValue )
        {
            if( obj is FrameworkElement )
            {
                Register( (FrameworkElement)obj, newValue );
            }
        }

        /// <summary>
        /// Registers a controls text and sets its Capitalization
        /// </summary>
        /// <param name="element">Element to be captitalized</param>
        /// <param name="casing">Capitalization Value</param>
        static void Register( FrameworkElement element, TextCasing casing )
        {
            // An element already registered is left as it is, so a later Case value does not
            // recase it until it has unloaded.
            if( false == elements.Contains( element ) )
            {
                bool found = false;

                if( element is TextBox )
                {
                    var textBox = (TextBox)element;

                    // The first text seen is kept as the original, and a non-empty Text value is
                    // not overwritten. For example, a box showing "Save" with Upper displays
                    // "SAVE" while Text holds "Save".
                    if( string.IsNullOrEmpty( GetText( textBox ) ) )
                    {
                        SetText( textBox, textBox.Text );
                    }

                    found = true;
                    textBox.Text = GetCasedText( textBox.Text, casing );
                }
                else if( element is TextBlock )
                {
                    var textBlock = (TextBlock)element;

                    if( string.IsNullOrEmpty( GetText( textBlock ) ) )
                    {
                        SetText( textBlock, textBlock.Text );
                    }

                    found = true;
                    textBlock.Text = GetCasedText( textBlock.Text, casing );
                }
                else if( false == SetCasedProperty( element, "Text", casing ) )
                {
                    // The properties are tried in the order Text, Content, Header. The first one
                    // that exists ends the search, whether or not its value is a string.
                    if( false == SetCasedProperty( element, "Content", casing, false ) )
                    {
                        SetCasedProperty( element, "Header", casing, false );
                    }
                }

                // Only TextBox and TextBlock are tracked. Elements cased through reflection are
                // not added, so every Case change applies to them again.
                if( found )
                {
                    elements.Add( element );
                    element.Unloaded += OnElementUnloaded;
                }
            }
        }

        /// <summary>
        /// Returns true whenever the public property exists, even when its value is not a string
        /// and nothing is changed. Each call stores the current value in Text.
        /// </summary>
        static bool SetCasedProperty( FrameworkElement element, string propName, TextCasing casing, bool enforceType = true )
        {
            if( element != null )
            {
                PropertyInfo pi = element.GetType().GetProperty( propName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.SetProperty );
                if( pi != null )
                {
                    // With enforceType off, or a declared type other than string, the value is
                    // cased only when it is a string at run time, such as a Button whose Content
                    // is "Save".
                    if( enforceType && pi.PropertyType == typeof( string ) )
                    {
                        var original = (string)pi.GetValue( element );

                        SetText( element, original );
                        pi.SetValue( element, GetCasedText( original, casing ) );
                    }
                    else
                    {
                        object value = pi.GetValue( element );
                        if( value != null && value is string )
                        {
                            string text = value.ToString();
                            SetText( element, text );
                            pi.SetValue( element, GetCasedText( text, casing ) );
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Raised when an element is unloaded
        /// </summary>
        /// <param name="sender">The object that fired the event</param>
        /// <param name="e">Event data</param>
        static void OnElementUnloaded( object sender, RoutedEventArgs e )
        {
            // Removal also unhooks the handler, so a reloaded element is cased again the next time
            // Case changes.
            if( sender != null && sender is FrameworkElement )
            {
                FrameworkElement element = (FrameworkElement)sender;

                if( elements.Contains(element) )
                {
                    element.Unloaded -= OnElementUnloaded;
                    elements.Remove( element );
                }
            }
        }

        /// <summary>
        /// Gets a casted string for for an elements text
        /// </summary>
        /// <param name="text">Text to be captilized</param>
        /// <param name="casing">Capitalization value</param>
        /// <returns>Captitalized text</returns>
        static string GetCasedText( string text, TextCasing casing )
        {
            // Normal, or any other value, returns the text unchanged, including null. Upper and
            // Lower turn null or empty into string.Empty and use the current culture.
            string cased = text;

            switch( casing )
            {
                case TextCasing.Upper:
                    cased = string.IsNullOrEmpty( text ) ? string.Empty : text.ToUpper();
                    break;

                case TextCasing.Lower:
                    cased = string.IsNullOrEmpty( text ) ? string.Empty : text.ToLower();
                    break;
            }

            return cased;
        }
    }
}
