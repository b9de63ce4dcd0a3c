/*
 * A headered content control that adds brushes, border thickness, corner radii and a style for its
 * header, plus its own corner radius. It only declares dependency properties with defaults; its
 * template, which is found through DefaultStyleKey, uses them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VallaNo.Windows.Controls {
	public class HeaderPanel : HeaderedContentControl {
		/// <summary>
		/// The default brushes live in property metadata and are shared by every HeaderPanel that
		/// does not set its own. The background defaults to opaque RGB 40, 40, 40.
		/// </summary>
		public static readonly DependencyProperty HeaderBackgroundProperty = RegisterProperty<Brush, HeaderPanel>("HeaderBackground", new SolidColorBrush(Color.FromArgb(255, 40, 40, 40)));
		/// <summary>
		/// The border defaults to a slightly lighter grey than the background, RGB 60, 60, 60.
		/// </summary>
		public static readonly DependencyProperty HeaderBorderBrushProperty = RegisterProperty<Brush, HeaderPanel>("HeaderBorderBrush", new SolidColorBrush(Color.FromArgb(255, 60, 60, 60)));
		public static readonly DependencyProperty HeaderBorderThicknessProperty = RegisterProperty<Thickness, HeaderPanel>("HeaderBorderThickness", new Thickness(1));
		/// <summary>
		/// Applies to the header only, separate from CornerRadius.
		/// </summary>
		public static readonly DependencyProperty HeaderCornerRadiusProperty = RegisterProperty<CornerRadius, HeaderPanel>("HeaderCornerRadius", new CornerRadius(0));
		public static readonly DependencyProperty HeaderAccentBrushProperty = RegisterProperty<Brush, HeaderPanel>("HeaderAccentBrush", new SolidColorBrush(Colors.DodgerBlue));
		/// <summary>
		/// Both radii default to 0, giving square corners.
		/// </summary>
		public static readonly DependencyProperty CornerRadiusProperty = RegisterProperty<CornerRadius, HeaderPanel>("CornerRadius", new CornerRadius(0));
		public static readonly DependencyProperty HeaderStyleProperty = RegisterProperty<Style, HeaderPanel>("HeaderStyle", null);

		public HeaderPanel() : base() {
			DefaultStyleKey = typeof(HeaderPanel);
		}

		public Brush HeaderBackground {
			get { return (Brush)GetValue(HeaderBackgroundProperty); }
			set { SetValue(HeaderBackgroundProperty, value); }
		}

		public Brush HeaderBorderBrush {
			get { return (Brush)GetValue(HeaderBorderBrushProperty); }
			set { SetValue(HeaderBorderBrushProperty, value); }
		}

		public Thickness HeaderBorderThickness {
			get { return (Thickness)GetValue(HeaderBorderThicknessProperty); }
			set { SetValue(HeaderBorderThicknessProperty, value); }
		}

		public Brush HeaderAccentBrush {
			get { return (Brush)GetValue(HeaderAccentBrushProperty); }
			set { SetValue(HeaderAccentBrushProperty, value); }
		}

		public CornerRadius CornerRadius {
			get { return (CornerRadius)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}

		public CornerRadius HeaderCornerRadius {
			get { return (CornerRadius)GetValue(HeaderCornerRadiusProperty); }
			set { SetValue(HeaderCornerRadiusProperty, value); }
		}

		public Style HeaderStyle {
			get { return (Style)GetValue(HeaderStyleProperty); }
			set { SetValue(HeaderStyleProperty, value); }
		}
	}
}
