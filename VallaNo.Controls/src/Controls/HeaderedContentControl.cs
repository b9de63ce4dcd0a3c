/*
 * A ContentControl that carries a header object, a header template, and the header's alignment and
 * padding; GroupPanel and HeaderPanel build on it. The properties are registered once in the
 * static constructor. Changes to Header or HeaderTemplate go through virtual methods that raise
 * HeaderChanged and HeaderTemplateChanged, so a subclass that overrides them without calling base
 * stops those events.
 */
using System.Windows;
using System.Windows.Controls;

namespace VallaNo.Windows.Controls {
	public class HeaderedContentControl : ContentControl {
		public static readonly DependencyProperty HeaderProperty;
		public static readonly DependencyProperty HeaderTemplateProperty;
		public static readonly DependencyProperty HeaderHorizontalAlignmentProperty;
		public static readonly DependencyProperty HeaderVerticalAlignmentProperty;
		public static readonly DependencyProperty HeaderPaddingProperty;

		public event RoutedPropertyChangedEventHandler<object> HeaderChanged;
		public event RoutedPropertyChangedEventHandler<DataTemplate> HeaderTemplateChanged;

		public HeaderedContentControl() : base() {
		}

		/// <summary>
		/// Registering here, instead of in field initializers, puts all five properties in place
		/// before any instance or subclass uses them.
		/// </summary>
		static HeaderedContentControl() {
			HeaderProperty = RegisterProperty<object, HeaderedContentControl>("Header", null);
			HeaderTemplateProperty = RegisterProperty<DataTemplate, HeaderedContentControl>("HeaderTemplate", null);
			HeaderHorizontalAlignmentProperty = RegisterProperty<HorizontalAlignment, HeaderedContentControl>("HeaderHorizontalAlignment", HorizontalAlignment.Left);
			HeaderVerticalAlignmentProperty = RegisterProperty<VerticalAlignment, HeaderedContentControl>("HeaderVerticalAlignment", VerticalAlignment.Center);
			// The header defaults to left alignment, vertical centering and 4 units of padding on
			// each side.
			HeaderPaddingProperty = RegisterProperty<Thickness, HeaderedContentControl>("HeaderPadding", new Thickness(4));
		}

		protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e) {
			base.OnDependencyPropertyChanged(e);

			if (e.Property == HeaderProperty) {
				OnHeaderPropertyChanged(e.OldValue, e.NewValue);
			}
			else if (e.Property == HeaderTemplateProperty) {
				// The "as" casts turn any value that is not a DataTemplate into null before the
				// event is raised.
				OnHeaderTemplatePropertyChanged(e.OldValue as DataTemplate, e.NewValue as DataTemplate);
			}
		}

		public object Header {
			get { return GetValue(HeaderProperty); }
			set { SetValue(HeaderProperty, value); }
		}

		public DataTemplate HeaderTemplate {
			// Uses "as", so a stored value that is not a DataTemplate reads back as null instead
			// of throwing.
			get { return GetValue(HeaderTemplateProperty) as DataTemplate; }
			set { SetValue(HeaderTemplateProperty, value); }
		}

		public HorizontalAlignment HeaderHorizontalAlignment {
			get { return (HorizontalAlignment)GetValue(HeaderHorizontalAlignmentProperty); }
			set { SetValue(HeaderHorizontalAlignmentProperty, value); }
		}

		public VerticalAlignment HeaderVerticalAlignment {
			get { return (VerticalAlignment)GetValue(HeaderVerticalAlignmentProperty); }
			set { SetValue(HeaderVerticalAlignmentProperty, value); }
		}

		public Thickness HeaderPadding {
			get { return (Thickness)GetValue(HeaderPaddingProperty); }
			set { SetValue(HeaderPaddingProperty, value); }
		}

		protected virtual void OnHeaderPropertyChanged(object oldValue, object newValue) {

			if (HeaderChanged != null) {
				// The old and new values come straight from the property change.
				HeaderChanged(this, new RoutedPropertyChangedEventArgs<object>(oldValue, newValue));
			}
		}

		protected virtual void OnHeaderTemplatePropertyChanged(DataTemplate oldValue, DataTemplate newValue) {

			if (HeaderTemplateChanged != null) {
				HeaderTemplateChanged(this, new RoutedPropertyChangedEventArgs<DataTemplate>(oldValue, newValue));
			}
		}
	}
}
