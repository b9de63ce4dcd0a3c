using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VallaNo.Data;

namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// Schedule week header
    /// </summary>
    public class ScheduleWeekHeader : Control
    {
        /// <summary>
        /// Name length property
        /// </summary>
        public static readonly DependencyProperty NameLengthProperty =
            Control.RegisterProperty<NameLengths, ScheduleWeekHeader>("NameLength", NameLengths.Letter);

        /// <summary>
        /// List of day name labels
        /// </summary>
        private List<TextBlock> labels = new List<TextBlock>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ScheduleWeekHeader"/> class
        /// </summary>
        public ScheduleWeekHeader()
        {
            // Picks up the implicit style that supplies the "Day0" to "Day6" text blocks.
            DefaultStyleKey = typeof(ScheduleWeekHeader);
        }

        /// <summary>
        /// Gets or sets the length of the day names.
        /// </summary>
        /// <value>The length of the day names.</value>
        public NameLengths NameLength
        {
            get { return (NameLengths)GetValue(NameLengthProperty); }
            set { SetValue(NameLengthProperty, value); }
        }

        /// <summary>
        /// Called when dependency property values change.
        /// </summary>
        /// <param name="e">The event agrs.</param>
        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);

            if (e.Property == NameLengthProperty)
            {
                OnNameLengthChanged((NameLengths)e.OldValue, (NameLengths)e.NewValue);
            }
        }

        /// <summary>
        /// Called when name length changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected void OnNameLengthChanged(NameLengths oldValue, NameLengths newValue)
        {
            // Labels are filled in template order, so label 0 gets the first letter or name. Each
            // list starts with Sunday.
            if (newValue == NameLengths.Letter)
            {
				    string letters = FrameworkResources.DayLetters;

                // Bounded by both counts, so a short letters resource or a missing label never
                // indexes past the end. For example, 5 labels and 7 letters fill only 5 labels.
                for (int i = 0; i < labels.Count && i < letters.Length; i++)
                {
                    // Each day uses exactly one character of the resource string, so letter i
                    // belongs to day i.
                    labels[i].Text = letters.Substring(i, 1);
                }
            }
            else if (newValue == NameLengths.Short)
            {
					string[] names = new string[] { FrameworkResources.Sun, FrameworkResources.Mon, FrameworkResources.Tue, 
						FrameworkResources.Wed, FrameworkResources.Thu, FrameworkResources.Fri, FrameworkResources.Sat };

                for (int i = 0; i < labels.Count && i < names.Length; i++)
                {
                    labels[i].Text = names[i];
                }
            }
            else if (newValue == NameLengths.Long)
            {
					string[] names = new string[] { FrameworkResources.Sunday, FrameworkResources.Monday,
						FrameworkResources.Tuesday, FrameworkResources.Wednesday, FrameworkResources.Thursday,
						FrameworkResources.Friday, FrameworkResources.Saturday };
					
					for (int i = 0; i < labels.Count && i < names.Length; i++)
                {
                    labels[i].Text = names[i];
                }
            }
        }

        /// <summary>
        /// Applies the template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Cleared first so that applying the template again does not append a second set of
            // labels behind the old one.
            labels.Clear();

            // Day indexes 0 to 6 map to the names "Day0" to "Day6" in the template.
            for (int day = 0; day <= 6; day++)
            {
                // Each label is requested as required, so a missing or wrongly typed part throws
                // and does not come back null.
                TextBlock label = GetTemplateChild<TextBlock>(String.Format("Day{0}", day), true);

                if (label != null)
                {
                    labels.Add(label);
                }
            }

            // Replays the current name length now that labels exist, since earlier changes had
            // nothing to write to.
            OnNameLengthChanged(NameLength, NameLength);
        }
    }
}
