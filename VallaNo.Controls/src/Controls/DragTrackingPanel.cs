/*
 * Hosts a drag. BeginDrag fills and shows a DragMomento from the template, captures the mouse, and
 * positions it. Mouse moves then reposition the momento and refresh its CanDrop from
 * DragOps.QueryDrop. Releasing the left button ends the drag and resolves the drop, while Escape
 * ends it without resolving. The dragging flag is shared by all of these handlers, and it is set
 * only when mouse capture succeeds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VallaNo.Windows.Controls
{
	public class DragTrackingPanel : ContentControl
	{
		#region Constructors
		public DragTrackingPanel()
			: base()
		{
			DefaultStyleKey = typeof(DragTrackingPanel);
		}
		#endregion
		#region Members
		Canvas TrackingPanel;
		DragMomento momento;
		bool dragging;
		Point ptOffset;
		#endregion
		#region Public methods
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Both parts may be absent; without a TrackingPanel canvas, BeginDrag and EndDrag do
			// nothing.
			TrackingPanel = this.GetTemplateChild<Canvas>("TrackingPanel", false);
			momento = this.GetTemplateChild<DragMomento>("Momento", false);
		}
		public void BeginDrag(object dragContent, Point? offset = null)
		{
			if (TrackingPanel != null)
			{
				// give the momento content
				if (momento != null)
				{
					momento.Content = FormulateDragContent(dragContent);
				}
				ShowMomento();
				if (momento != null)
				{
					// Measuring with unbounded space fills DesiredSize before the offset below is
					// computed, even though the momento has not been laid out yet.
					momento.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
				}
				// With no offset given, the momento is centred on the pointer. For example, a
				// 120×40 momento gives an offset of (60, 20), so a pointer at (200, 100) places it
				// at (140, 80).
				ptOffset = offset.HasValue ? offset.Value : (momento == null) ? new Point() :
									new Point(momento.DesiredSize.Width / 2, momento.DesiredSize.Height / 2);
								// If capture fails, dragging stays false and the tracking and end
								// handlers do nothing.
								dragging = CaptureMouse();
								// go into track
								TrackDrag();
			}
		}
		private object FormulateDragContent(object suppliedContent)
		{
			if (suppliedContent != null)
			{
				return suppliedContent;
			}
			return new TextBlock()
			{
				Text = "Example Drag Content",
				Margin = new Thickness(8)
			};
		}
		#endregion
		#region Tracking & cancel
		protected void TrackDrag()
		{
			if ((TrackingPanel != null) && dragging)
			{
				// move the momento
				Point ptMouse = Mouse.GetPosition(TrackingPanel);
				Point ptLocation = new Point(ptMouse.X - ptOffset.X, ptMouse.Y - ptOffset.Y);
				if (momento != null)
				{
					ControlUtility.SetVisualLocation(momento, ptLocation);
					Behaviors.DragResult dragResult = Behaviors.DragOps.QueryDrop();
					momento.CanDrop = dragResult.CanDrop;
				}
			}
		}
		protected void EndDrag(bool resolve = true)
		{
			if ((TrackingPanel != null) && dragging)
			{
				// A final track updates the position and CanDrop from the last pointer location
				// before the momento is hidden.
				TrackDrag();
				dragging = false;
				ShowMomento(false);
				ReleaseMouseCapture();
				// resolve any targets under
				if (resolve)
				{
					var dr = Behaviors.DragOps.QueryDrop();
					// A drop completes only when there is a target, the effects are not None, and
					// QueryModelDrop accepts it; every other case cancels the drag.
					if (dr.Target != null && dr.DropEffects != DragDropEffects.None)
					{
						if (Behaviors.DragOps.QueryModelDrop(dr))
						{
							Behaviors.DragOps.CompleteDrag(dr);
						}
						else
						{
							Behaviors.DragOps.CancelDrag();
						}
					}
					else
					{
						Behaviors.DragOps.CancelDrag();
					}
				}
			}
		}
		#endregion
		#region Overridden events
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (dragging)
			{
				TrackDrag();
			}
		}
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			if (dragging)
			{
				EndDrag();
			}
		}
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			if (e.Key == Key.Escape)
			{
				// Escape passes resolve = false: the momento is hidden and capture is released,
				// but none of the DragOps completion or cancel calls run.
				EndDrag(false);
			}
		}
		#endregion
		#region Helper methods
		protected void ShowMomento(bool show = true)
		{
			if (momento != null)
			{
				momento.Visibility = ControlUtility.BoolToVisibility(show);
			}
		}
		#endregion
	}
}
