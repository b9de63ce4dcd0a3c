/*
 * A headered content control that adds an icon, a header stroke brush and thickness, a header
 * style, and size bounds for the icon. No code here reacts to these values; they reach the screen
 * only through the control's template, which is found through DefaultStyleKey.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;

namespace VallaNo.Windows.Controls {
	public class GroupPanel : HeaderedContentControl {
		/// <summary>
		/// A null default means no image is supplied.
		/// </summary>
		public static readonly DependencyProperty IconProperty = RegisterProperty<ImageSource, GroupPanel>("Icon", null);
		/// <summary>
		/// This default brush lives in property metadata, so every GroupPanel that does not set its
		/// own stroke shares the same instance.
		/// </summary>
		public static readonly DependencyProperty HeaderStrokeProperty = RegisterProperty<Brush, GroupPanel>("HeaderStroke", new SolidColorBrush(Colors.Red));
		public static readonly DependencyProperty HeaderStrokeThicknessProperty = RegisterProperty<double, GroupPanel>("HeaderStrokeThickness", 2.0);
		public static readonly DependencyProperty HeaderStyleProperty = RegisterProperty<Style, GroupPanel>("HeaderStyle", null);
		/// <summary>
		/// Together with the max properties, these bound the icon between 0 and 48 units on each
		/// side by default.
		/// </summary>
		public static readonly DependencyProperty IconMinWidthProperty = RegisterProperty<double, GroupPanel>("IconMinWidth", 0.0);
		public static readonly DependencyProperty IconMinHeightProperty = RegisterProperty<double, GroupPanel>("IconMinHeight", 0.0);
		public static readonly DependencyProperty IconMaxWidthProperty = RegisterProperty<double, GroupPanel>("IconMaxWidth", 48.0);
		public static readonly DependencyProperty IconMaxHeightProperty = RegisterProperty<double, GroupPanel>("IconMaxHeight", 48.0);

		public GroupPanel() : base() {
			DefaultStyleKey = typeof(GroupPanel);
		}

		public ImageSource Icon {
			get { return (ImageSource)GetValue(IconProperty); }
			set { SetValue(IconProperty, value); }
		}

		public Brush HeaderStroke {
			get { return (Brush)GetValue(HeaderStrokeProperty); }
			set { SetValue(HeaderStrokeProperty, value); }
		}

		public double HeaderStrokeThickness {
			get { return (double)GetValue(HeaderStrokeThicknessProperty); }
			set { SetValue(HeaderStrokeThicknessProperty, value); }
		}

		public Style HeaderStyle {
			get { return (Style)GetValue(HeaderStyleProperty); }
			set { SetValue(HeaderStyleProperty, value); }
		}

		public double IconMinWidth {
			get { return (double)GetValue(IconMinWidthProperty); }
			set { SetValue(IconMinWidthProperty, value); }
		}

		public double IconMinHeight {
			get { return (double)GetValue(IconMinHeightProperty); }
			set { SetValue(IconMinHeightProperty, value); }
		}

		public double IconMaxWidth {
			get { return (double)GetValue(IconMaxWidthProperty); }
			set { SetValue(IconMaxWidthProperty, value); }
		}

		public double IconMaxHeight {
			get { return (double)GetValue(IconMaxHeightProperty); }
			set { SetValue(IconMaxHeightProperty, value); }
		}
	}
}
