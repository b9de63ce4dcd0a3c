/*
 * Defines an attached integer Index, default 0, that any element can carry. The change callback is
 * empty, so setting Index only stores the value for code that reads it back through GetIndex.
 */
using System.Windows;

namespace VallaNo.Windows.Behaviors
{
    public static class IndexedElementBehavior
    {
        public static readonly DependencyProperty IndexProperty =
            DependencyProperty.RegisterAttached("Index", typeof(int), typeof(IndexedElementBehavior), new PropertyMetadata(0, OnIndexChanged));

        public static int GetIndex(DependencyObject obj)
        {
            return (int)obj.GetValue(IndexProperty);
        }

        public static void SetIndex(DependencyObject obj, int value)
        {
            obj.SetValue(IndexProperty, value);
        }

        private static void OnIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }
    }
}
