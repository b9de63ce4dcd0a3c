using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VallaNo.Reflection;

namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// A combo box for choosing a day of the week
    /// </summary>
    public class ScheduleCombo : ItemsControl<ScheduleComboItem>
    {
        /// <summary>
        /// DayPath property
        /// </summary>
        public static readonly DependencyProperty DayPathProperty =
            ItemsControl<ScheduleComboItem>.RegisterProperty<string, ScheduleCombo>("DayPath", "Day");

        /// <summary>
        /// IsDropDownOpen property
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty =
            ItemsControl<ScheduleComboItem>.RegisterProperty<bool, ScheduleCombo>("IsDropDownOpen", default(bool));

        /// <summary>
        /// SelectedItem property
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            ItemsControl<ScheduleComboItem>.RegisterProperty<object, ScheduleCombo>("SelectedItem", null);

        /// <summary>
        /// SelectedItemTemplate property
        /// </summary>
        public static readonly DependencyProperty SelectedItemTemplateProperty =
            ItemsControl<ScheduleComboItem>.RegisterProperty<DataTemplate, ScheduleCombo>("SelectedItemTemplate", null);

        /// <summary>
        /// MaxDropDownHeight property
        /// </summary>
        public static readonly DependencyProperty MaxDropDownHeightProperty =
            ItemsControl<ScheduleComboItem>.RegisterProperty<double, ScheduleCombo>("MaxDropDownHeight", 200d);

        /// <summary>
        /// Initializes a new instance of the <see cref="ScheduleCombo"/> class
        /// </summary>
        public ScheduleCombo()
        {
            // Points WPF at the implicit style keyed by this exact type, so the look comes from
            // the theme dictionary rather than the base class style.
            DefaultStyleKey = typeof(ScheduleCombo);
        }

        /// <summary>
        /// Gets or sets the path to the day of each item
        /// </summary>
        /// <value>The day path.</value>
        public string DayPath
        {
            // Read through the dependency property so bindings, styles and the "Day" default all
            // feed the same value.
            get { return (string)GetValue(DayPathProperty); }
            set { SetValue(DayPathProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is drop down open.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is drop down open; otherwise, <c>false</c>.
        /// </value>
        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>The selected item.</value>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Gets or sets the selected item template.
        /// </summary>
        /// <value>The selected item template.</value>
        public DataTemplate SelectedItemTemplate
        {
            get { return (DataTemplate)GetValue(SelectedItemTemplateProperty); }
            set { SetValue(SelectedItemTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the drop down control's maximum height.
        /// </summary>
        /// <value>The maximum height of the drop down control.</value>
        public double MaxDropDownHeight
        {
            get { return (double)GetValue(MaxDropDownHeightProperty); }
            set { SetValue(MaxDropDownHeightProperty, value); }
        }

        /// <summary>
        /// Called when dependency property values change.
        /// </summary>
        /// <param name="e">The event agrs.</param>
        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);

            // Only a DayPath change forces a rebind; other properties are left to the base class
            // handling.
            if (e.Property == DayPathProperty)
            {
                OnDayPathChanged((string)e.OldValue, (string)e.NewValue);
            }
        }

        /// <summary>
        /// Called when day path changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected void OnDayPathChanged(string oldValue, string newValue)
        {
            // A new path only takes effect when containers are prepared again, so the items are
            // re-added rather than patched in place.
            Rebind();
        }

        /// <summary>
        /// Rebind the control.
        /// </summary>
        private void Rebind()
        {
            // Items are copied out first because the collection is cleared before they are added
            // back, and the snapshot is the only place they survive.
            List<object> items = new List<object>();

            foreach (var item in Items)
            {
                items.Add(item);
            }

            // Clearing and re-adding makes every container go through
            // PrepareContainerForItemOverride again with the new path. Selection tied to the old
            // containers does not carry over.
            Items.Clear();

            foreach (var item in items)
            {
                Items.Add(item);
            }
        }

        /// <summary>
        /// Prepares the container for item.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="item">The item.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            // With an empty or null path no reflection lookup happens, and the container keeps
            // whatever Day it already has.
            if (element is ScheduleComboItem && !String.IsNullOrEmpty(DayPath))
            {
                ((ScheduleComboItem)element).Day = ReflectionUtility.GetValue<DayOfWeek>(item, DayPath, DayOfWeek.Sunday);
            }
        }
    }

    /// <summary>
    /// The schedule combo item which displays a day label
    /// </summary>
    public class ScheduleComboItem : ContentControl
    {
        /// <summary>
        /// Day property
        /// </summary>
        public static readonly DependencyProperty DayProperty =
            ContentControl.RegisterProperty<DayOfWeek, ScheduleComboItem>("Day", DayOfWeek.Sunday);

        /// <summary>
        /// The day label
        /// </summary>
        private TextBlock DayLabel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScheduleComboItem"/> class
        /// </summary>
        public ScheduleComboItem()
        {
            // Ties the item to its own implicit style, which is expected to hold the "DayLabel"
            // text block.
            DefaultStyleKey = typeof(ScheduleComboItem);
        }

        /// <summary>
        /// Gets or sets the day of the week.
        /// </summary>
        /// <value>The day of the week.</value>
        public DayOfWeek Day
        {
            get { return (DayOfWeek)GetValue(DayProperty); }
            set { SetValue(DayProperty, value); }
        }

        /// <summary>
        /// Called when dependency property values change.
        /// </summary>
        /// <param name="e">The event agrs.</param>
        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);

            if (e.Property == DayProperty)
            {
                OnDayChanged((DayOfWeek)e.OldValue, (DayOfWeek)e.NewValue);
            }
        }

        /// <summary>
        /// Called when the day changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnDayChanged(DayOfWeek oldValue, DayOfWeek newValue)
        {
            // Before the template is applied there is no label, so the change is ignored here and
            // replayed from OnApplyTemplate.
            if (DayLabel != null)
            {
                // A value outside the seven named days matches no case, and the label keeps its
                // previous text.
                switch (newValue)
                {
                    case DayOfWeek.Sunday: DayLabel.Text = FrameworkResources.Sun; break;
                    case DayOfWeek.Monday: DayLabel.Text = FrameworkResources.Mon; break;
                    case DayOfWeek.Tuesday: DayLabel.Text = FrameworkResources.Tue; break;
                    case DayOfWeek.Wednesday: DayLabel.Text = FrameworkResources.Wed; break;
                    case DayOfWeek.Thursday: DayLabel.Text = FrameworkResources.Thu; break;
                    case DayOfWeek.Friday: DayLabel.Text = FrameworkResources.Fri; break;
                    case DayOfWeek.Saturday: DayLabel.Text = FrameworkResources.Sat; break;
                }
            }
        }

        /// <summary>
        /// Applies the template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The label is optional; a template without "DayLabel" just leaves the day unshown.
            DayLabel = GetTemplateChild<TextBlock>("DayLabel", false);
            // Passing the current day as both old and new value replays the change, so a Day set
            // before the template loaded still reaches the label.
            OnDayChanged(Day, Day);
        }
    }
}
