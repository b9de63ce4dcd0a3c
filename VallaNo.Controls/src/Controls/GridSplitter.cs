/*
 * A skinnable version of the WPF GridSplitter: it moves between "MouseOver" and "Normal" visual
 * states on hover and shows one of two template parts, depending on the direction it resizes.
 * SyncTemplates runs after the template is applied, after each render size change and whenever
 * ResizeDirection changes, so the visible part keeps up with the effective direction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace VallaNo.Windows.Controls{
	/// <summary>
	/// A skinnable GridSplitter control.
	/// </summary>
	public class GridSplitter : System.Windows.Controls.GridSplitter {

		#region Constructors

		public GridSplitter() {
			this.DefaultStyleKey = typeof(GridSplitter);
		}

		#endregion

		#region MouseOver

		protected override void OnMouseEnter(MouseEventArgs e) {
			base.OnMouseEnter(e);
			// If the template defines no state with this name, GoToState changes nothing.
			VisualStateManager.GoToState(this, "MouseOver", true);
		}

		protected override void OnMouseLeave(MouseEventArgs e) {
			base.OnMouseLeave(e);
			VisualStateManager.GoToState(this, "Normal", true);
		}

		#endregion

		#region Templates

		private FrameworkElement verticalTemplate;
		private FrameworkElement horizontalTemplate;

		/// <summary>
		/// Initializes template parts.
		/// </summary>
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();

			// Both parts are optional; a missing part stays null and SyncTemplates skips it.
			verticalTemplate = GetTemplateChild("VerticalTemplate") as FrameworkElement;
			horizontalTemplate = GetTemplateChild("HorizontalTemplate") as FrameworkElement;

			SyncTemplates();
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo) {
			base.OnRenderSizeChanged(sizeInfo);
			SyncTemplates();
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
			base.OnPropertyChanged(e);
			if (e.Property == ResizeDirectionProperty)
				SyncTemplates();
		}

		private void SyncTemplates() {
			GridResizeDirection resizeDirection = GetResizeDirection();

			// The vertical part is tied to Columns resizing and the horizontal part to Rows.
			if (verticalTemplate != null)
				verticalTemplate.Visibility = ControlUtility.BoolToVisibility(resizeDirection == GridResizeDirection.Columns);

			if (horizontalTemplate != null)
				horizontalTemplate.Visibility = ControlUtility.BoolToVisibility(resizeDirection == GridResizeDirection.Rows);
		}

		/// <summary>
		/// Decide whether the splitter is moving along the Y axis (left to right) or the X axis (top to bottom).
		/// see GridSplitter.ResizeDirection
		/// </summary>
		private GridResizeDirection GetResizeDirection() {
			GridResizeDirection direction = ResizeDirection;

			// Auto is resolved the same way the base splitter does it: a splitter that is not
			// stretched horizontally resizes columns, one not stretched vertically resizes rows,
			// and otherwise the shape decides. For example, 5 wide by 200 tall gives Columns, and
			// equal sides also give Columns.
			if (direction == GridResizeDirection.Auto) {
				if (HorizontalAlignment != HorizontalAlignment.Stretch)
					direction = GridResizeDirection.Columns;
				else if (VerticalAlignment != VerticalAlignment.Stretch)
					direction = GridResizeDirection.Rows;
				else
					direction = ActualWidth <= ActualHeight ? GridResizeDirection.Columns : GridResizeDirection.Rows;
			}
			return direction;
		}

		#endregion
	}
}
