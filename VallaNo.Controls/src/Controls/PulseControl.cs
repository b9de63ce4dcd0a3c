using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// Control that fades its content in with two quick opacity pulses, holds it visible for
    /// DisplayDuration seconds and then fades it out. The animation runs each time Content is set
    /// to a non-null value after the template has been applied.
    /// </summary>
    public class PulseControl : Control
    {
        /// <summary>
        /// Register the Content property
        /// </summary>
        public static readonly DependencyProperty ContentProperty = RegisterProperty<object, PulseControl>("Content", null);

        /// <summary>
        /// Register the ContentTemplate property
        /// </summary>
        public static readonly DependencyProperty ContentTemplateProperty = RegisterProperty<DataTemplate, PulseControl>("ContentTemplate", null);
        
        /// <summary>
        /// Register the DisplayDuration property
        /// </summary>
        public static readonly DependencyProperty DisplayDurationProperty = RegisterProperty<Double, PulseControl>("DisplayDuration", 5);

        /// <summary>
        /// The story board
        /// </summary>
        private Storyboard story;

        /// <summary>
        /// The content
        /// </summary>
        private System.Windows.Controls.ContentPresenter content;

        /// <summary>
        /// Initializes a new instance of the <see cref="PulseControl"/> class.
        /// </summary>
        public PulseControl()
        {
            // Ties the control to its default style, which must supply a ContentPresenter named
            // "Content".
            this.DefaultStyleKey = typeof(PulseControl);
        }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>The content.</value>
        public object Content
        {
            get { return this.GetValue(ContentProperty); }
            set { this.SetValue(ContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the content template.
        /// </summary>
        /// <value>The content template.</value>
        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)this.GetValue(ContentTemplateProperty); }
            set { this.SetValue(ContentTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the duration of the display.
        /// </summary>
        /// <value>The duration of the display.</value>
        public Double DisplayDuration
        {
            get { return (Double)this.GetValue(DisplayDurationProperty); }
            set { this.SetValue(DisplayDurationProperty, value); }
        }

        /// <summary>
        /// Handles when a Dependency Property has been changed
        /// </summary>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);
            
            if (e.Property == ContentProperty)
            {
                this.OnContentChanged(e.OldValue, e.NewValue);
            }
        }

        /// <summary>
        /// Called when the content has changed.
        /// </summary>
        /// <param name="oldContent">The old content.</param>
        /// <param name="newContent">The new content.</param>
        protected virtual void OnContentChanged(Object oldContent, Object newContent)
        {
            // Show the content
            if (newContent != null && this.story != null)
            {
                this.story.Begin();
            }
        }

        /// <summary>
        /// Called when the ApplyTemplate is called and can be used to end initialization logic
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Get the parts
            this.content = this.GetTemplateChild<System.Windows.Controls.ContentPresenter>("Content", true);

            // The storyboard reads DisplayDuration once here, so a later change to DisplayDuration
            // takes effect only when the template is applied again.
            this.CreateStoryboard();
        }

        /// <summary>
        /// Builds the opacity timeline. With the default DisplayDuration of 5 and two pulses, the
        /// total is 5 + 1 + 0.75 = 6.75 seconds.
        /// </summary>
        private void CreateStoryboard()
        {
            // Settings
            var pulses = 2;
            // Durations below one second are raised to one, so the hold phase never collapses to
            // zero.
            var activeDuration = Math.Max(this.DisplayDuration, 1);
            // Each pulse takes 0.5 seconds, and a further 0.75 seconds covers the final fade in and
            // fade out.
            var duration = activeDuration + (0.5 * pulses) + 0.75;

            // Create the story board
            this.story = new Storyboard();
            this.story.Duration = new Duration(TimeSpan.FromSeconds(duration));

            // Create the opacity animation
            var animation = new DoubleAnimationUsingKeyFrames() { Duration = this.story.Duration };
            Storyboard.SetTarget(animation, this);
            Storyboard.SetTargetProperty(animation, new PropertyPath("Opacity"));

            // Add the pulse keyframes
            var offset = 0.0;

            // Each pulse snaps opacity to 0 at its start and ramps it to 1 over 0.25 seconds. With
            // two pulses, the keys fall at 0, 0.25, 0.5 and 0.75 seconds.
            for (var i = 0; i < pulses; i++)
            {
                animation.KeyFrames.Add(new LinearDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(offset))));
                animation.KeyFrames.Add(new LinearDoubleKeyFrame(1.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(offset + 0.25))));

                // Offset ends at 1.0 after two pulses, and the hold phase starts from there.
                offset += 0.5;
            }

            // Keep active for the display duration
            animation.KeyFrames.Add(new LinearDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(offset))));
            animation.KeyFrames.Add(new LinearDoubleKeyFrame(1.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(offset + 0.25))));
            // Holds full opacity for activeDuration seconds, then fades out over the last 0.5
            // seconds. With the default of 5, the fade ends at 6.75 seconds, matching the
            // storyboard duration.
            animation.KeyFrames.Add(new LinearDoubleKeyFrame(1.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(offset + 0.25 + activeDuration))));
            animation.KeyFrames.Add(new LinearDoubleKeyFrame(0.0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(offset + 0.75 + activeDuration))));
                        
            this.story.Children.Add(animation);

            // A new Guid key is used on every call, so reapplying the template adds another
            // storyboard to Resources instead of replacing the earlier one.
            this.Resources.Add(Guid.NewGuid(), this.story);
        }
    }
}
