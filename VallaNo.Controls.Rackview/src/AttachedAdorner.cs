/*
 * Lets markup attach an adorner to an element by naming the adorner's Type. Setting the attached
 * property hooks the element's Loaded event. On load, an instance of the stored type is built with
 * the element as its constructor argument and added to the element's adorner layer.
 */
using System;
using System.Windows;
using System.Windows.Documents;

namespace RackViewer
{
    public class AttachedAdorner
    {
        public static readonly DependencyProperty AdornerProperty = DependencyProperty.RegisterAttached(
            "Adorner",
            typeof (Type),
            typeof (AttachedAdorner),
            new FrameworkPropertyMetadata(null, PropertyChangedCallback)
        );


        private static void PropertyChangedCallback(DependencyObject dependencyObject,
                                                    DependencyPropertyChangedEventArgs
                                                        dependencyPropertyChangedEventArgs)
        {
            // Only FrameworkElement targets are hooked; any other DependencyObject keeps the value
            // but never gets an adorner.
            FrameworkElement frameworkElement = dependencyObject as FrameworkElement;

            if (frameworkElement != null)
            {
                frameworkElement.Loaded += (frameworkElement_Loaded);
            }
        }

        private static void frameworkElement_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                // The type is read when Loaded fires, not when the property was set, so the value
                // current at load time is the one used.
                var adornerType = GetAdorner(frameworkElement);

                // The type needs a public constructor taking the element; if the result is not an
                // Adorner, the cast gives null and nothing is added.
                var adorner = Activator.CreateInstance(adornerType, frameworkElement) as Adorner;

                if (adorner != null)
                {
                    // GetAdornerLayer returns null when the element has no adorner layer above it,
                    // and the adorner is then dropped.
                    AdornerLayer.GetAdornerLayer(frameworkElement)?.Add(adorner);
                }
            }
        }

        public static void SetAdorner(DependencyObject element, Type value)
        {
            element.SetValue(AdornerProperty, value);
        }

        public static Type GetAdorner(DependencyObject element)
        {
            return (Type) element.GetValue(AdornerProperty);
        }
    }
}
