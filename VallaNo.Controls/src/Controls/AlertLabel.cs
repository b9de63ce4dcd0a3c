/*
 * A label that shows text next to exactly one of four optional template icons, chosen by Kind.
 * OnApplyTemplate looks up the icon parts, and then OnKindPropertyChanged (also called on every
 * Kind change) shows the icon that matches and collapses the others. Text is normalized so that it
 * is never null through its setter.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace VallaNo.Windows.Controls
{
	[TemplatePart(Name = "PositiveIcon", Type = typeof(FrameworkElement))]
	[TemplatePart(Name = "InfoIcon", Type = typeof(FrameworkElement))]
	[TemplatePart(Name = "WarningIcon", Type = typeof(FrameworkElement))]
	[TemplatePart(Name = "ErrorIcon", Type = typeof(FrameworkElement))]
	public class AlertLabel : Control
	{
		public static readonly DependencyProperty KindProperty = RegisterProperty<AlertIconKinds, AlertLabel>("Kind", AlertIconKinds.Information);
		public static readonly DependencyProperty TextProperty = RegisterProperty<string, AlertLabel>("Text", string.Empty);

		private FrameworkElement positiveIcon;
		private FrameworkElement infoIcon;
		private FrameworkElement warningIcon;
		private FrameworkElement errorIcon;
		public AlertLabel()
			: base()
		{
			DefaultStyleKey = typeof(AlertLabel);
		}

		protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnDependencyPropertyChanged(e);
			if (e.Property == KindProperty)
			{
				OnKindPropertyChanged((AlertIconKinds)e.OldValue, (AlertIconKinds)e.NewValue);
			}
		}

		/// <summary>
		/// Each icon is visible only when Kind matches it. Any Kind value outside these four
		/// collapses all icons that were found. Icons missing from the template stay null and are
		/// skipped.
		/// </summary>
		protected virtual void OnKindPropertyChanged(AlertIconKinds oldKind, AlertIconKinds newKind)
		{
			if (positiveIcon != null)
			{
				positiveIcon.Visibility = (newKind == AlertIconKinds.Positive) ? Visibility.Visible : Visibility.Collapsed;
			}
			if (infoIcon != null)
			{
				infoIcon.Visibility = (newKind == AlertIconKinds.Information) ? Visibility.Visible : Visibility.Collapsed;
			}
			if (warningIcon != null)
			{
				warningIcon.Visibility = (newKind == AlertIconKinds.Warning) ? Visibility.Visible : Visibility.Collapsed;
			}
			if (errorIcon != null)
			{
				errorIcon.Visibility = (newKind == AlertIconKinds.Error) ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Null and empty input are both stored as string.Empty, so readers of Text through this
		/// property do not see null from this setter.
		/// </summary>
		public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, (string.IsNullOrEmpty(value) ? string.Empty : value)); } }
		public AlertIconKinds Kind { get { return (AlertIconKinds)GetValue(KindProperty); } set { SetValue(KindProperty, value); } }
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// The false argument lets a template leave out any icon; the null checks in
			// OnKindPropertyChanged rely on this.
			positiveIcon = this.GetTemplateChild<FrameworkElement>("PositiveIcon", false);
			infoIcon = this.GetTemplateChild<FrameworkElement>("InfoIcon", false);
			warningIcon = this.GetTemplateChild<FrameworkElement>("WarningIcon", false);
			errorIcon = this.GetTemplateChild<FrameworkElement>("ErrorIcon", false);
			// Kind may have been set before the template existed, so icon visibility is applied
			// again now that the parts are known.
			OnKindPropertyChanged(Kind, Kind);
		}
	}
}
