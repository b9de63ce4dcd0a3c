/*
 * Keeps a bitmap of each element that has the Name attached property set, so other code can fetch
 * the element or its latest picture by name. Setting a non-empty Name stores the element in a
 * static dictionary and hooks its Unloaded, LayoutUpdated and SizeChanged events. The last two
 * re-render the element into a new RenderTargetBitmap each time they fire. A name holds one
 * element at a time: when another element takes the name, the handlers move to that element.
 * Unloading drops the entry and waits for Loaded to register the element again under its current
 * Name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace VallaNo.Windows.Behaviors
{
    public static class Rasterizer
    {
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.RegisterAttached( "Name", typeof( string ), typeof( TextCase ), new PropertyMetadata( string.Empty, OnDependencyPropertyChanged ) );

        /// <summary>
        /// Keyed by the Name value. Each entry holds the owning element and its latest bitmap until
        /// another element takes the name or the owner unloads.
        /// </summary>
        private static Dictionary<string, RasterElement> elements = new Dictionary<string, RasterElement>();

        public static string GetName( DependencyObject obj )
        {
            return (string)obj.GetValue( NameProperty );
        }

        public static void SetName( DependencyObject obj, string name )
        {
            obj.SetValue( NameProperty, name );
        }

        static void OnDependencyPropertyChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e )
        {
            if( e.Property == NameProperty )
            {
                if( obj != null && obj is FrameworkElement )
                {
                    OnNameChanged( (FrameworkElement)obj, e );
                }
            }
        }

        static void OnNameChanged( FrameworkElement element, DependencyPropertyChangedEventArgs e )
        {
            RegisterElement( element, (string)e.NewValue );
        }

        /// <summary>
        /// A null or empty name does nothing, and changing to an empty name leaves any entry under
        /// the previous name in place. When another element already holds the name, that element's
        /// three handlers are removed before the entry points at the new element, so the old one
        /// stops replacing the bitmap. Setting the same name again on its current owner adds no
        /// handlers and only re-renders.
        /// </summary>
        static void RegisterElement( FrameworkElement element, string name )
        {
            if( false == string.IsNullOrEmpty( name ) )
            {
                if( false == elements.ContainsKey(name) )
                {
                    RasterElement re = new RasterElement() { Name = name, Element = element, CacheImage = null };
                    elements.Add( name, re);

                    element.Unloaded += OnElementUnloaded;
                    element.LayoutUpdated += OnElementLayoutUpdated;
                    element.SizeChanged += OnElementSizeChanged;
                }
                else if( element != elements[name].Element )
                {
                    elements[name].Element.Unloaded -= OnElementUnloaded;
                    elements[name].Element.LayoutUpdated -= OnElementLayoutUpdated;
                    elements[name].Element.SizeChanged -= OnElementSizeChanged;

                    elements[name].Element = element;
                    element.Unloaded += OnElementUnloaded;
                    element.LayoutUpdated += OnElementLayoutUpdated;
                    element.SizeChanged += OnElementSizeChanged;
                }

                UpdateElement( element );
            }
        }

        static void OnElementSizeChanged( object sender, SizeChangedEventArgs e )
        {
            FrameworkElement element = sender as FrameworkElement;

            if( element != null )
            {
                UpdateElement( element );
            }
        }

        /// <summary>
        /// The name is read when the element unloads, so the entry is looked up under the element's
        /// current Name. The three handlers are removed even when another element now owns the
        /// name. The entry is removed, and Loaded hooked, only when this element is still the
        /// owner.
        /// </summary>
        static void UnregisterElement( FrameworkElement element )
        {
            string name = GetName( element );

            if( name != null && elements.ContainsKey( name ) )
            {
                element.Unloaded -= OnElementUnloaded;
                element.LayoutUpdated -= OnElementLayoutUpdated;
                element.SizeChanged -= OnElementSizeChanged;

                if( elements[name].Element == element )
                {
                    elements.Remove( name );
                    // Removing before adding means repeated unloads without a load in between
                    // leave a single Loaded subscription, so the element is not registered twice.
                    element.Loaded -= OnElementLoaded;
                    element.Loaded += OnElementLoaded;
                }
            }
        }

        static void OnElementLayoutUpdated( object sender, EventArgs e )
        {
            FrameworkElement element = sender as FrameworkElement;

            if( element != null )
            {
                UpdateElement( element );
            }
        }

        static void OnElementUnloaded( object sender, RoutedEventArgs e )
        {
            FrameworkElement element = sender as FrameworkElement;

            if( element != null )
            {
                UnregisterElement( element );
            }
        }

        static void OnElementLoaded( object sender, RoutedEventArgs e )
        {
            FrameworkElement element = sender as FrameworkElement;

            if( element != null )
            {
                element.Loaded -= OnElementLoaded;
                RegisterElement( element, GetName( element ) );
            }
        }

        static void UpdateElement( FrameworkElement element )
        {
            string name = Rasterizer.GetName( element );
            if( name != null && elements.ContainsKey( name ) )
            {
                RasterElement re = elements[name];
                // Rendering needs a nonzero size, so an element with zero width or height keeps
                // its previous bitmap, or none if it has never been drawn. The owner check skips
                // an element that has lost its name to another element. Sizes are truncated to
                // whole pixels at 96 dpi, so a 150.7 by 40.2 element gives a 150 by 40 bitmap.
                if( re.Element == element && 0 < element.ActualWidth && 0 < element.ActualHeight )
                {
                    RenderTargetBitmap image = new RenderTargetBitmap( (int)re.Element.ActualWidth, (int)re.Element.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Default );
                    image.Render( re.Element );

                    re.CacheImage = image;
                }
            }
        }

        /// <summary>
        /// Returns null when no element holds the name, or when its owner has not yet had a nonzero
        /// size to render.
        /// </summary>
        public static RenderTargetBitmap GetElementImage( string name )
        {
            RenderTargetBitmap image = null;

            if( elements.ContainsKey( name ) )
            {
                image = elements[name].CacheImage;
            }

            return image;
        }

        public static FrameworkElement GetElement( string name )
        {
            if( elements.ContainsKey( name ) )
            {
                return elements[name].Element;
            }

            return null;
        }
    }

    public class RasterElement
    {
        public string Name { get; set; }
        public FrameworkElement Element { get; set; }
        public RenderTargetBitmap CacheImage { get; set; }
    }
}
