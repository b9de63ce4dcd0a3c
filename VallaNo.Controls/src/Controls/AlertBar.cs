/*
 * A content bar that shows an alert. Its IsActive value follows its content, and its Mode picks
 * the visual state of the template. IsActive and Mode changes come through
 * OnDependencyPropertyChanged and become GoToState calls. OnApplyTemplate replays both current
 * values, because a template that arrives late has not yet seen any earlier changes. Each mode has
 * a background and foreground brush property that the template can bind to.
 */
using System.Windows;
using System.Windows.Media;

namespace VallaNo.Windows.Controls
{
	public class AlertBar : ContentControl
	{
		/// <summary>
		/// IsActive is normally driven by OnContentChanged rather than set by callers, though its
		/// setter is public.
		/// </summary>
		public static readonly DependencyProperty IsActiveProperty = RegisterProperty<bool, AlertBar>("IsActive", false);
		public static readonly DependencyProperty ModeProperty = RegisterProperty<AlertMode, AlertBar>("Mode", AlertMode.Info);

		public static readonly DependencyProperty InformationalBackgroundProperty = RegisterProperty<Brush, AlertBar>("InformationalBackground", new SolidColorBrush(Colors.Transparent));
		public static readonly DependencyProperty InformationalForegroundProperty = RegisterProperty<Brush, AlertBar>("InformationalForeground", new SolidColorBrush(Colors.Black));

		public static readonly DependencyProperty WarningBackgroundProperty = RegisterProperty<Brush, AlertBar>("WarningBackground", new SolidColorBrush(Color.FromArgb(255,255,209,68)));
		public static readonly DependencyProperty WarningForegroundProperty = RegisterProperty<Brush, AlertBar>("WarningForeground", new SolidColorBrush(Colors.Black));

				public static readonly DependencyProperty CriticalBackgroundProperty = RegisterProperty<Brush, AlertBar>("CriticalBackground", new SolidColorBrush(Color.FromArgb(255,240,73,83)));
		public static readonly DependencyProperty CriticalForegroundProperty = RegisterProperty<Brush, AlertBar>("CriticalForeground", new SolidColorBrush(Color.FromArgb(255,255,255,255)));

		static AlertBar()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AlertBar), new FrameworkPropertyMetadata(typeof(AlertBar)));
		}
		public AlertBar()
			: base()
		{
			DefaultStyleKey = typeof(AlertBar);
		}
		#region Properties
		public bool IsActive { get { return (bool)GetValue(IsActiveProperty); } set { SetValue(IsActiveProperty, value); } }
		public AlertMode Mode { get { return (AlertMode)GetValue(ModeProperty); } set { SetValue(ModeProperty, value); } }
		public Brush InformationalBackground { get { return (Brush)GetValue(InformationalBackgroundProperty); } set { SetValue(InformationalBackgroundProperty, value); } }
		public Brush InformationalForeground { get { return (Brush)GetValue(InformationalForegroundProperty); } set { SetValue(InformationalForegroundProperty, value); } }
		public Brush WarningBackground { get { return (Brush)GetValue(WarningBackgroundProperty); } set { SetValue(WarningBackgroundProperty, value); } }
		public Brush WarningForeground { get { return (Brush)GetValue(WarningForegroundProperty); } set { SetValue(WarningForegroundProperty, value); } }
		public Brush CriticalBackground { get { return (Brush)GetValue(CriticalBackgroundProperty); } set { SetValue(CriticalBackgroundProperty, value); } }
		public Brush CriticalForeground { get { return (Brush)GetValue(CriticalForegroundProperty); } set { SetValue(CriticalForegroundProperty, value); } }
		#endregion
		#region Control property changed
		protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnDependencyPropertyChanged(e);
			// Old and new values are unboxed to their declared types before dispatch, so each
			// handler gets typed arguments.
			if (e.Property == ModeProperty)
			{
				OnModeChanged((AlertMode)e.OldValue, (AlertMode)e.NewValue);
			}
			else if (e.Property == IsActiveProperty)
			{
				OnIsActiveChanged((bool)e.OldValue, (bool)e.NewValue);
			}
		}
		protected override void OnContentChanged(object oldContent, object newContent)
		{
			base.OnContentChanged(oldContent, newContent);
			// The bar is active for any non-null content except the empty string. For example, ""
			// gives false, "Saved" gives true, and a non-string object such as 5 gives true,
			// because the as-cast yields null and null is not equal to string.Empty.
			IsActive = ((newContent != null) && ((newContent as string) != string.Empty));
		}

		protected virtual void OnIsActiveChanged(bool oldValue, bool newValue)
		{
			// The state names "Active" and "Inactive" must exist in the control template for the
			// call to have a visible effect.
			GoToState(true, newValue ? "Active" : "Inactive");
		}
		protected virtual void OnModeChanged(AlertMode oldValue, AlertMode newValue)
		{
			// The state name is the enum member's name, so AlertMode.Warning asks for a state
			// called "Warning", and the template must use matching names.
			GoToState(true, newValue.ToString());
		}
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Passing the current value as both old and new re-sends the present states to the
			// freshly built template.
			OnIsActiveChanged(IsActive, IsActive);
			OnModeChanged(Mode, Mode);
		}
		#endregion
	}
}
