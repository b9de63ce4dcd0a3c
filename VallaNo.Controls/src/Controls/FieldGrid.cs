/*
 * A Grid that lays out children as labelled fields. Each child that is not itself a header gets a
 * header ContentPresenter built from its attached Header and HeaderTemplate. The header sits in
 * column 0 beside the field when Orientation is Vertical, or in row 0 above it otherwise. The
 * presenter is stored on the child through the attached HeaderPresenter property, so later measure
 * passes reuse it instead of creating another. MeasureOverride assigns grid cells, adds any new
 * presenters to Children, and resizes the row or column definitions to the number of fields on
 * every measure.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
namespace VallaNo.Windows.Controls
{
	public class FieldGrid : Grid
	{
		#region Attached properties
		public static readonly DependencyProperty HeaderProperty = DependencyProperty.RegisterAttached("Header", typeof(object), typeof(FieldGrid));
		public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.RegisterAttached("HeaderTemplate", typeof(DataTemplate), typeof(FieldGrid));
		public static readonly DependencyProperty HeaderPresenterProperty = DependencyProperty.RegisterAttached("HeaderPresenter", typeof(FrameworkElement), typeof(FieldGrid));
		public static object GetHeader(DependencyObject obj) { return obj.GetValue(HeaderProperty); }
		public static void SetHeader(DependencyObject obj, object value) { obj.SetValue(HeaderProperty, value); }
		public static DataTemplate GetHeaderTemplate(DependencyObject obj) { return (DataTemplate)obj.GetValue(HeaderTemplateProperty); }
		public static void SetHeaderTemplate(DependencyObject obj, DataTemplate value) { obj.SetValue(HeaderTemplateProperty, value); }
		public static ContentPresenter GetHeaderPresenter(DependencyObject obj) { return (ContentPresenter)obj.GetValue(HeaderPresenterProperty); }
		public static void SetHeaderPresenter(DependencyObject obj, ContentPresenter value) { obj.SetValue(HeaderPresenterProperty, value); }
		/// <summary>
		/// When given a FieldGrid and an Orientation change, this forwards the old and new values
		/// to that grid's OnOrientationChanged; any other object or property is ignored.
		/// </summary>
		private static void OnDependencyPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			if (obj is FieldGrid)
			{
				FieldGrid fg = (FieldGrid)obj;
				if (e.Property == OrientationProperty)
				{
					fg.OnOrientationChanged((Orientation)e.OldValue, (Orientation)e.NewValue);
				}
			}
		}
		/// <summary>
		/// Vertical layout uses a header column sized by HeaderGridLength beside a star-sized field
		/// column. The other branch uses a header row over an Auto field row. Definitions are
		/// rebuilt only when their count is not two, so an existing pair keeps its sizes.
		/// </summary>
		protected virtual void OnOrientationChanged(Orientation oldValue, Orientation newValue)
		{
			if (newValue == Orientation.Vertical && ColumnDefinitions.Count != 2)
			{
				ColumnDefinitions.Clear();
				ColumnDefinitions.Add(new ColumnDefinition() { Width = HeaderGridLength });
				ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });
				return;
			}
			if (RowDefinitions.Count != 2)
			{
				RowDefinitions.Clear();
				RowDefinitions.Add(new RowDefinition() { Height = HeaderGridLength });
				RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
			}
		}
		#endregion
		#region Dependency properties
		public static readonly DependencyProperty HeaderStyleProperty = DependencyProperty.Register("HeaderStyle", typeof(Style), typeof(FieldGrid), new PropertyMetadata(null, null));
		public static readonly DependencyProperty HeaderMarginProperty = DependencyProperty.Register("HeaderMargin", typeof(Thickness), typeof(FieldGrid), new PropertyMetadata(new Thickness(6), null));
		public static readonly DependencyProperty HeaderFontSizeProperty = DependencyProperty.Register("HeaderFontSize", typeof(double?), typeof(FieldGrid), new PropertyMetadata(null, null));
		public static readonly DependencyProperty HeaderFontWeightProperty = DependencyProperty.Register("HeaderFontWeight", typeof(FontWeight), typeof(FieldGrid), new PropertyMetadata(FontWeights.SemiBold, null));
		public static readonly DependencyProperty HeaderGridLengthProperty = DependencyProperty.Register("HeaderGridLength", typeof(GridLength), typeof(FieldGrid), new PropertyMetadata(GridLength.Auto, null));
		public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(FieldGrid), new PropertyMetadata(Orientation.Vertical));
		#endregion
		#region Constructor
		/// <summary>
		/// Running the orientation setup in the constructor means the default Vertical layout
		/// already has its two columns before the first measure.
		/// </summary>
		public FieldGrid()
		{
			// constructor method to initialize the panel
			OnOrientationChanged(Orientation, Orientation);
		}
		#endregion
		#region Properties
		public Style HeaderStyle { get { return (Style)GetValue(HeaderStyleProperty); } set { SetValue(HeaderStyleProperty, value); } }
		public Thickness HeaderMargin { get { return (Thickness)GetValue(HeaderMarginProperty); } set { SetValue(HeaderMarginProperty, value); } }
		public double? HeaderFontSize { get { return (double?)GetValue(HeaderFontSizeProperty); } set { SetValue(HeaderFontSizeProperty, value); } }
		public FontWeight HeaderFontWeight { get { return (FontWeight)GetValue(HeaderFontWeightProperty); } set { SetValue(HeaderFontWeightProperty, value); } }
		public GridLength HeaderGridLength { get { return (GridLength)GetValue(HeaderGridLengthProperty); } set { SetValue(HeaderGridLengthProperty, value); } }
		public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }
		#endregion
		#region Overridden methods
		/// <summary>
		/// Shims the FieldGrid in for each element that does not have an attached ContentPresenter.
		/// </summary>
		/// <param name="constraint"></param>
		/// <returns></returns>
		protected override Size MeasureOverride(Size constraint)
		{
			int index = 0;
			// Repeated on every measure, so an Orientation change is applied even without a change
			// callback.
			OnOrientationChanged(Orientation, Orientation);
			List<ContentPresenter> shims = new List<ContentPresenter>();
			for (int i = 0; i < this.Children.Count; i++)
			{
				// Children that are not FrameworkElements get no cell and no header. Any child
				// whose Tag text is "HeaderLabel", including the presenters added below, is
				// treated as a header and skipped.
				FrameworkElement element = this.Children[i] as FrameworkElement;
				// is this a label?
				if (element != null && (element.Tag == null || element.Tag.ToString() != "HeaderLabel"))
				{
					// establish if horizontal or vertical.
					if (Orientation == Orientation.Vertical)
					{
						// In vertical mode, field number index goes to column 1, row index;
						// horizontally it goes to row 1, column index.
						SetColumn(element, 1);
						SetRow(element, index);
					}
					else
					{
						SetColumn(element, index);
						SetRow(element, 1);
					}
					// A presenter that already exists is reused, so Header, HeaderTemplate and the
					// header styling values below are read only when the presenter is first
					// created.
					var presenter = GetHeaderPresenter(element);
					if (presenter == null)
					{
						object content = GetHeader(element);
						if (content == null)
						{
							// A null header still gets a presenter with empty content, which keeps
							// every field's header cell in step with its field.
							content = string.Empty;
						}
						presenter = new ContentPresenter();
						presenter.Content = content;
						presenter.ContentTemplate = GetHeaderTemplate(element);
						// HeaderStyle, HeaderMargin, HeaderFontWeight and HeaderFontSize are
						// copied at creation; later changes to them do not reach presenters that
						// were already built.
						presenter.Style = HeaderStyle;
						// horizontal or vertical?
						if (Orientation == Orientation.Vertical)
						{
							presenter.HorizontalAlignment = HorizontalAlignment.Right;
						}
						else
						{
							presenter.HorizontalAlignment = HorizontalAlignment.Left;
						}
						presenter.Margin = HeaderMargin;
						presenter.Tag = "HeaderLabel";
						// Font weight is set on the presenter as an inherited text property, so
						// text inside the header content takes it up.
						TextElement.SetFontWeight(presenter, this.HeaderFontWeight);
						if (HeaderFontSize.HasValue)
						{
							TextElement.SetFontSize(presenter, HeaderFontSize.Value);
						}
						SetHeaderPresenter(element, presenter);
						// New presenters are collected rather than added at once, because adding
						// to Children inside the loop would change the Count the loop is walking.
						if (!this.Children.Contains(presenter))
						{
							shims.Add(presenter);
						}
					}
					if (presenter != null)
					{
						// The header mirrors the field's Visibility, so hiding a field also hides
						// its label.
						presenter.Visibility = element.Visibility;
						if (Orientation == Orientation.Vertical)
						{
							SetColumn(presenter, 0);
							SetRow(presenter, index);
						}
						else
						{
							SetRow(presenter, 0);
							SetColumn(presenter, index);
						}
					}
					index++;
				}
			}
			// add in any shims
			foreach (var shim in shims)
			{
				// Shims are added after the loop. The next measure pass skips them by their
				// "HeaderLabel" tag and reaches them through HeaderPresenter.
				this.Children.Add(shim);
			}
			if (Orientation == Orientation.Vertical)
			{
				// Vertical layout needs one Auto row per field. For example, three fields give
				// rows 0 to 2, with headers in column 0 and fields in column 1.
				if (RowDefinitions.Count != index)
				{
					RowDefinitions.Clear();
					for (int i = 0; i < index; i++)
					{
						RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
					}
				}
			}
			else
			{
				// Horizontal layout needs one star column per field, so the fields share the width
				// equally, with headers in row 0 and fields in row 1.
				if (ColumnDefinitions.Count != index)
				{
					ColumnDefinitions.Clear();
					for (int i = 0; i < index; i++)
					{
						ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });
					}
				}
			}
			// The base Grid measure runs only after the cells and definitions are final, so it
			// sizes the updated layout.
			return base.MeasureOverride(constraint);
		}
		#endregion
	}
}
