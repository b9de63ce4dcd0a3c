using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace VallaNo.Windows
{
    /// <summary>
    /// Controls utilities used throughout the library
    /// </summary>
    public static class ControlUtility
    {
        /// <summary>
        /// Cached after the first read, so the design-mode answer is computed once per process and
        /// never rechecked.
        /// </summary>
        private static bool? _isInDesignMode;
        public static bool IsInDesignMode
        {
            get
            {
                if (!_isInDesignMode.HasValue)
                {
                    DependencyProperty prop = System.ComponentModel.DesignerProperties.IsInDesignModeProperty;
                    // Reads the default value of the designer's IsInDesignMode metadata rather
                    // than asking a live element, so it works before any element exists.
                    _isInDesignMode = (bool)DependencyPropertyDescriptor.FromProperty(prop, typeof(FrameworkElement)).Metadata.DefaultValue;
                }

                return _isInDesignMode.Value;
            }
        }

        public static Visibility BoolToVisibility(this bool val)
        {
            return val ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Creates a new Rect from the x, y, width, and height while constraining the width and height from being negative
        /// </summary>
        /// <param name="x">The x value</param>
        /// <param name="y">The y value</param>
        /// <param name="width">The width</param>
        /// <param name="height">The height</param>
        /// <returns></returns>
        public static Rect LimitRect(double x, double y, double width, double height)
        {
            return new Rect(x, y, Math.Max(0, width), Math.Max(0, height));
        }

        public static double NotNan(double val, double defaultVal)
        {
            return double.IsNaN(val) ? defaultVal : val;
        }

        /// <summary>
        /// Replaces an infinite measure constraint with the parent's size, so an element measured
        /// inside a scrolling or unconstrained panel gets a finite size.
        /// </summary>
        public static Size LimitInfiniteSize(FrameworkElement parent, Size initialSize)
        {
            // Math.Abs turns a negative input into a positive one, so a width of -30 is measured
            // as 30, not clamped to zero.
            double measureWidth = Math.Abs(initialSize.Width);
            double measureHeight = Math.Abs(initialSize.Height);

            // With a null parent, an infinite dimension stays infinite; callers that need a finite
            // result can pass it through SafeSize.
            if (parent != null)
            {
                // The larger of the laid-out and requested sizes wins, and NaN counts as 0. For
                // example, ActualWidth 120 and Width NaN give 120.
                if (double.IsPositiveInfinity(measureWidth))
                    measureWidth = Math.Max(NotNan(parent.ActualWidth, 0), NotNan(parent.Width, 0));
                if (double.IsPositiveInfinity(measureHeight))
                    measureHeight = Math.Max(NotNan(parent.ActualHeight, 0), NotNan(parent.Height, 0));
            }

            return new Size(measureWidth, measureHeight);
        }
        /// <summary>
        /// Ensures that the width and height are not NaN or Infinite values
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Size SafeSize(Size size)
        {
            if (double.IsInfinity(size.Width) || double.IsNaN(size.Width))
                size.Width = 0;
            if (double.IsInfinity(size.Height) || double.IsNaN(size.Height))
                size.Height = 0;

            return size;
        }

        public static Size GetElementSize(FrameworkElement element)
        {
            // Takes the larger of the actual and requested size on each axis, with NaN treated as
            // 0. An element not yet laid out (Actual 0) with Width 80 reports 80.
            return new Size(Math.Max(NotNan(element.ActualWidth, 0), NotNan(element.Width, 0)), Math.Max(NotNan(element.ActualHeight, 0), NotNan(element.Height, 0)));
        }

        /// <summary>
        /// Arranges the visual by (re)setting its Canvas.Left, Canvas.Top, Width, and Height properties and then calls Arrange on the visual
        /// </summary>
        /// <param name="element"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public static void Arrange(FrameworkElement element, double x, double y, double width, double height)
        {
            Arrange(element, new Rect(x, y, width, height));
        }
        /// <summary>
        /// Arranges the visual by (re)setting its Canvas.Left, Canvas.Top, Width, and Height properties and then calls Arrange on the visual
        /// </summary>
        /// <param name="element"></param>
        /// <param name="rect"></param>
        public static void Arrange(FrameworkElement element, Rect rect)
        {
            SetVisualBounds(element, new Rect(rect.X, rect.Y, rect.Width, rect.Height));
            // A null element is ignored here and in SetVisualBounds, so passing null does nothing.
            if (element != null)
                element.Arrange(rect);
        }
        /// <summary>
        /// Sets the visual attached properties Canvas.Left, Canvas.Top, Width, and Height
        /// </summary>
        /// <param name="element"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public static void SetVisualBounds(FrameworkElement element, double x, double y, double width, double height)
        {
            if (element != null)
            {
                element.SetValue(Canvas.LeftProperty, x);
                element.SetValue(Canvas.TopProperty, y);
                // Width and height are clamped to zero or more, and NaN becomes 0, because a
                // FrameworkElement rejects negative sizes. Canvas.Left and Canvas.Top are stored
                // as given.
                element.Width = Math.Max(0, NotNan(width, 0));
                element.Height = Math.Max(0, NotNan(height, 0));
            }
        }
        /// <summary>
        /// Sets the visual attached properties Canvas.Left, Canvas.Top, Width, and Height
        /// </summary>
        /// <param name="element"></param>
        /// <param name="rect"></param>
        public static void SetVisualBounds(FrameworkElement element, Rect rect)
        {
            SetVisualBounds(element, rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Sets the visual attached properties Canvas.Left, and Canvas.Top
        /// </summary>
        /// <param name="element"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public static void SetVisualLocation(FrameworkElement element, double x, double y)
        {
            if (element != null)
            {
                element.SetValue(Canvas.LeftProperty, x);
                element.SetValue(Canvas.TopProperty, y);
            }
        }
        /// <summary>
        /// Sets the visual attached properties Canvas.Left, and Canvas.Top
        /// </summary>
        /// <param name="element"></param>
        /// <param name="point"></param>
        public static void SetVisualLocation(FrameworkElement element, Point point)
        {
            SetVisualLocation(element, point.X, point.Y);
        }

        public static void CenterVisualAt(FrameworkElement element, Point point)
        {
            // Uses ActualWidth and ActualHeight, so the element must have been laid out at least
            // once. Otherwise both are 0 and its top-left corner lands on the point.
            SetVisualLocation(element, point.X - (element.ActualWidth / 2), point.Y - (element.ActualHeight / 2));
        }

        /// <summary>
        /// Stretch and Center both resolve to the midpoint. For bounds (10,20,100,50) with Right
        /// and Bottom, the result is (110,70); with Center and Center, it is (60,45).
        /// </summary>
        public static Point GetRelativeLocation(Rect bounds, HorizontalAlignment horizontal, VerticalAlignment vertical)
        {
            double x = bounds.X + (bounds.Width / 2), y = bounds.Y + (bounds.Height / 2);
            if (horizontal == HorizontalAlignment.Left)
                x = bounds.X;
            else if (horizontal == HorizontalAlignment.Right)
                x = bounds.Right;

            if (vertical == VerticalAlignment.Top)
                y = bounds.Y;
            else if (vertical == VerticalAlignment.Bottom)
                y = bounds.Bottom;

            return new Point(x, y);
        }

        public static Rect GetVisualBounds(FrameworkElement element)
        {
            // An unset Canvas.Left or Canvas.Top is NaN, so it reads as 0. The size is the
            // laid-out size, not the requested Width and Height.
            double x = NotNan((double)element.GetValue(Canvas.LeftProperty), 0),
                y = NotNan((double)element.GetValue(Canvas.TopProperty), 0),
                width = NotNan(element.ActualWidth, 0),
                height = NotNan(element.ActualHeight, 0);

            return new Rect(x, y, width, height);

        }

        /// <summary>
        /// Retrieves the first child instance of a given type from the given viewer instance (should be used with ScrollViewers mostly)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="viewer"></param>
        /// <returns></returns>
        public static T GetChildOf<T>(ScrollViewer viewer)
            where T : FrameworkElement
        {
            T child = null;
            if (viewer != null && viewer.Content is ItemsPresenter)
            {
                int numChildren = VisualTreeHelper.GetChildrenCount((ItemsPresenter)viewer.Content);
                for (int iChild = 0; iChild < numChildren; iChild++)
                {
                    DependencyObject dependency = VisualTreeHelper.GetChild((ItemsPresenter)viewer.Content, iChild);
                    if (dependency is T)
                    {
                        child = (T)dependency;
                        break;
                    }
                    else if (dependency != null)
                    {
                        child = GetChildOfObject<T>(dependency);
                        if (child != null) return child;
                    }
                }
            }
            return child;
        }
        /// <summary>
        /// Retrieves the first child instance of a given type from the given dependency object instance
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static T GetChildOfObject<T>(DependencyObject instance)
            where T : FrameworkElement
        {
            T child = null;
            if (instance != null)
            {
                int numChildren = VisualTreeHelper.GetChildrenCount(instance);
                for (int iChild = 0; iChild < numChildren; iChild++)
                {
                    DependencyObject dependency = VisualTreeHelper.GetChild(instance, iChild);
                    if (dependency is T)
                    {
                        child = (T)dependency;
                        break;
                    }
                    else if (dependency != null)
                    {
                        child = GetChildOfObject<T>(dependency);
                        if (child != null) return child;
                    }
                }
            }
            return child;
        }

        /// <summary>
        /// Finds a sub visual by its programmatic name or by x:Name property
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static DependencyObject FindName(DependencyObject source, string name)
        {
            if (source != null)
            {
                if (source is FrameworkElement)
                {
                    string sName = ((FrameworkElement)source).Name;
                    if (!string.IsNullOrEmpty(sName))
                    {
                        bool result = string.Compare(sName, name) == 0;
                        if (result)
                            return source;
                    }
                }

                int count = VisualTreeHelper.GetChildrenCount(source);
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        DependencyObject child = FindName(VisualTreeHelper.GetChild(source, i), name);
                        if (child != null)
                            return child;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// An element of type T whose name differs is skipped and its children are not searched. An
        /// element of another type is searched into. A null or empty childName returns the first T
        /// found.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName)
   where T : DependencyObject
        {
            // Confirm parent and childName are valid.
            if (parent == null) return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                T typedChild = child as T;
                if (typedChild == null)
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    // If the child's name is set for search
                    FrameworkElement frameworkElement = child as FrameworkElement;
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        /// <summary>
        /// Walks the visual tree only, not the logical tree. It returns null when no ancestor of
        /// type T exists. VisualTreeHelper.GetParent needs a Visual or Visual3D, so other objects
        /// throw.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            if (parent != null)
                return parent;
            else
                return FindParent<T>(parentObject);
        }

        /// <summary>
        /// The edges count as inside here (the tests use &lt;= and &gt;=). HitTestVisual with
        /// padding 0 treats the edges as outside.
        /// </summary>
        public static bool IsWithinBounds(this FrameworkElement element, MouseEventArgs e)
        {
            Point location = e.GetPosition(element);
            return location.X >= 0 && location.X <= element.ActualWidth && location.Y >= 0 && location.Y <= element.ActualHeight;
        }

        public static string GetStringValue(DependencyObject obj, DependencyProperty prop)
        {
            return GetStringValue(obj, prop, string.Empty);
        }

        /// <summary>
        /// Only a null value gives defaultVal. Any other value, including an empty string, is
        /// returned through ToString.
        /// </summary>
        public static string GetStringValue(DependencyObject obj, DependencyProperty prop, string defaultVal)
        {
            object val = obj.GetValue(prop);
            if (val != null)
                return val.ToString();
            return defaultVal;
        }

        /// <summary>
        /// Determines if the corresponding visual element is hit tested when interacted with by the mouse
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static bool HitTestVisual(FrameworkElement element, MouseEventArgs e)
        {
            return HitTestVisual(element, e, 0);
        }

        /// <summary>
        /// Padding widens the hit area on every side. With padding 4 on a 100x20 element, x from
        /// -3.9 to 103.9 counts as a hit, but exactly -4 does not, because the bounds are
        /// exclusive.
        /// </summary>
        public static bool HitTestVisual(FrameworkElement element, MouseEventArgs e, double padding)
        {
            if (element == null)
                return false;

            Point location = e.GetPosition(element);
            return location.X > -padding && location.X < element.ActualWidth + padding && location.Y > -padding && location.Y < element.ActualHeight + padding;
        }

        /// <summary>
        /// Retrieves a visual state group by its name
        /// </summary>
        /// <param name="element"></param>
        /// <param name="groupName"></param>
        /// <returns></returns>
        public static VisualStateGroup GetVisualStateGroup(FrameworkElement element, string groupName)
        {
            VisualStateGroup group = null;
            IList groups = VisualStateManager.GetVisualStateGroups(element);
            if (groups != null && groups.Count > 0)
            {
                foreach (var g in groups)
                {
                    // Group and state names are matched with a culture-aware, case-sensitive
                    // compare. The first match wins, and null is returned when nothing matches.
                    if (string.Compare(((VisualStateGroup)g).Name, groupName) == 0)
                    {
                        group = (VisualStateGroup)g;
                        break;
                    }
                }
            }
            return group;
        }

        public static VisualState GetVisualState(FrameworkElement element, string groupName, string stateName)
        {
            VisualState state = null;
            VisualStateGroup group = GetVisualStateGroup(element, groupName);
            if (group != null)
            {
                foreach (var s in group.States)
                {
                    if (string.Compare(((VisualState)s).Name, stateName) == 0)
                    {
                        state = (VisualState)s;
                        break;
                    }
                }
            }
            return state;
        }

        /// <summary>
        /// Computes the keyboard delay in milliseconds
        /// </summary>
        /// <returns></returns>
        public static int ComputeKeyboardDelay()
        {
            // SystemParameters.KeyboardDelay runs from 0 to 3, and each step adds 250 ms.
            // Out-of-range values are clamped, so 0 gives 250, 1 gives 500, and 3 gives 1000.
            return (Math.Max(0, Math.Min(3, SystemParameters.KeyboardDelay)) + 1) * 250;
        }

        /// <summary>
        /// Retrieves all child items of the given type from the given source
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static List<T> GetChildrenOf<T>(object source)
            where T : DependencyObject
        {
            List<T> list = new List<T>();
            AccumulateChildrenOf<T>(source, list);
            return list;
        }

        /// <summary>
        /// Adds items of the current source or its children to the given list if they match the given type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="list"></param>
        private static void AccumulateChildrenOf<T>(object source, List<T> list)
            where T : DependencyObject
        {
            if (source != null && source is DependencyObject)
            {
                DependencyObject node = (DependencyObject)source;
                if (node is T)
                    list.Add(node as T);
                int count = VisualTreeHelper.GetChildrenCount(node);
                for (int i = 0; i < count; i++)
                {
                    AccumulateChildrenOf<T>(VisualTreeHelper.GetChild(node, i), list);
                }
            }
        }

        public static void DumpVisual(FrameworkElement element)
        {
        }

        public static string SafeString(string val)
        {
            return !string.IsNullOrEmpty(val) ? val : string.Empty;
        }

        /// <summary>
        /// Splits on '+' and matches modifier names without regard to case. It stops at the first
        /// token that parses as a Key, so any tokens after it are ignored. For example,
        /// "Ctrl+Shift+S" gives Control|Shift with Key.S.
        /// </summary>
        public static bool TryParseInputGesture(string gesture, out Key key, out ModifierKeys mods)
        {
            bool success = false;
            key = Key.None;
            mods = ModifierKeys.None;

            if (!string.IsNullOrEmpty(gesture))
            {
                var bits = gesture.Split('+');
                if (bits != null && bits.Length > 0)
                {
                    for (int i = 0; i < bits.Length; i++)
                    {
                        var bit = bits[i];
                        if (string.Compare("Ctrl", bit, true) == 0)
                            mods |= ModifierKeys.Control;
                        else if (string.Compare("Shift", bit, true) == 0)
                            mods |= ModifierKeys.Shift;
                        else if (string.Compare("Alt", bit, true) == 0)
                            mods |= ModifierKeys.Alt;
                        else if (string.Compare("Windows", bit, true) == 0)
                            mods |= ModifierKeys.Windows;
                        else if (Enum.TryParse<Key>(bit, out key))
                        {
                            success = true;
                            break;
                        }
                    }
                }
            }

            // When it returns false, the modifiers gathered so far stay in mods, but key is
            // Key.None.
            return success;
        }
    }
}
