/*
 * Lets the user resize a FrameworkElement or Window by dragging near its edges. GetSizingFlags
 * maps a mouse point inside the element to the edges whose Margin bands contain it, and GetCursor
 * turns those flags into a resize cursor. A drag runs BeginTracking with the chosen flags, then
 * TrackDrag on each move and EndTracking on release. The mouse-down point and starting bounds
 * stored by BeginTracking are the base every later move is measured from. Windows change through
 * Left, Top, Width and Height, and other elements through ControlUtility.SetVisualBounds, starting
 * from their Canvas position.
 */
namespace VallaNo.Windows
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public class SizingFrame
    {
        public SizingFrame(FrameworkElement element, Thickness margin)
        {
            Element = element;
            Margin = margin;
            IsTracking = false;
        }
        
        #region Properties

        public FrameworkElement Element { get; set; }
        
        public Thickness Margin { get; set; }
        
        public bool IsTracking { get; private set; }

        /// <summary>
        /// Set by BeginTracking and read by TrackDrag. ptMouseDown is in screen device pixels.
        /// </summary>
        Point ptMouseDown;
        SizingFlags dragFlags;
        Rect initialBounds;

        #endregion
        
        #region Methods
        
        public Cursor GetCursor(Size size, Point ptMouse)
        {            
            // Diagonals follow the compass corner: north-east and south-west share SizeNESW,
            // north-west and south-east share SizeNWSE.
            SizingFlags flags = this.GetSizingFlags(size, ptMouse);
            
            if ((flags & SizingFlags.East) == SizingFlags.East)
            {
                if ((flags & SizingFlags.North) == SizingFlags.North)
                    return Cursors.SizeNESW;
                
                if ((flags & SizingFlags.South) == SizingFlags.South)
                    return Cursors.SizeNWSE;
                
                return Cursors.SizeWE;
            }
            
            if ((flags & SizingFlags.West) == SizingFlags.West)
            {
                if ((flags & SizingFlags.North) == SizingFlags.North)
                    return Cursors.SizeNWSE;
                
                if ((flags & SizingFlags.South) == SizingFlags.South)
                    return Cursors.SizeNESW;
                
                return Cursors.SizeWE;
            }
            
            if ((flags & SizingFlags.North) == SizingFlags.North)
                return Cursors.SizeNS;
            
            if ((flags & SizingFlags.South) == SizingFlags.South)
                return Cursors.SizeNS;
            
            return Cursors.Arrow;
        }
        
        /// <summary>
        /// The left band is 0 &lt; X &lt;= Margin.Left and the right band is Width - Margin.Right
        /// &lt;= X &lt; Width. Within either band, Y &lt; Margin.Top adds North and Y &gt; Height -
        /// Margin.Bottom adds South. Example with size 300x200 and margin 5: (3, 2) gives West |
        /// North, (150, 198) gives South and (150, 100) gives None.
        /// </summary>
        public SizingFlags GetSizingFlags(Size size, Point ptMouse)
        {
            SizingFlags flags = SizingFlags.None;
            
            if ((ptMouse.X <= this.Margin.Left) && (ptMouse.X > 0))
            {
                if (ptMouse.Y < this.Margin.Top)
                {
                    flags = SizingFlags.West | SizingFlags.North;
                }
                else if (ptMouse.Y > size.Height - this.Margin.Bottom)
                {
                    flags = SizingFlags.South | SizingFlags.West;
                }
                else
                {
                    flags = SizingFlags.West;
                }
            }
            else if ((ptMouse.X >= size.Width - this.Margin.Right) && (ptMouse.X < size.Width))
            {
                if (ptMouse.Y < this.Margin.Top)
                {
                    flags = SizingFlags.East | SizingFlags.North;
                }
                else if (ptMouse.Y > size.Height - this.Margin.Bottom)
                {
                    flags = SizingFlags.East | SizingFlags.South;
                }
                else
                {
                    flags = SizingFlags.East;
                }
            }
            else if (ptMouse.X > this.Margin.Left)
            {
                // Points between the side bands get only North or South. A point with X at 0 or
                // below, or at Width or beyond, falls through every branch and stays None.
                if (ptMouse.X < size.Width - this.Margin.Right)
                {
                    if (ptMouse.Y < this.Margin.Top)
                    {
                        flags = SizingFlags.North;
                    }
                    else if (ptMouse.Y > size.Height - this.Margin.Bottom)
                    {
                        flags = SizingFlags.South;
                    }
                    else
                    {
                        flags = SizingFlags.None;
                    }
                }
            }
            
            return flags;
        }

        public void BeginTracking(SizingFlags flags, MouseEventArgs e)
        {
            // None is ignored, so a press away from the edges never starts a drag.
            if (flags != SizingFlags.None)
            {
                this.IsTracking = true;
                this.dragFlags = flags;
                // Kept in screen coordinates so later deltas stay correct while the element itself
                // moves under the mouse.
                this.ptMouseDown = this.Element.PointToScreen(e.GetPosition(this.Element));
                
                if (this.Element is Window)
                {
                    Window window = (Window)this.Element;
                    this.initialBounds = new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight);
                }
                else
                {
                    // A non-window element takes its starting position from the Canvas.Left and
                    // Canvas.Top attached properties.
                    this.initialBounds = new Rect(
                        Canvas.GetLeft(this.Element), 
                        Canvas.GetTop(this.Element), 
                        this.Element.ActualWidth, 
                        this.Element.ActualHeight);
                }
            }
        }
        
        public void TrackDrag(MouseEventArgs e)
        {
            if (this.IsTracking)
            {
                Point ptCurrentMouse = this.Element.PointToScreen(
                    e.GetPosition(this.Element));
                const int offset = 0;
                
                // The delta is measured from the original mouse-down point, not the previous move,
                // so each call recomputes bounds from initialBounds and nothing accumulates.
                // TransformFromDevice converts the pixel delta to device-independent units to
                // match the element's sizes.
                Point ptChange = (Point)PresentationSource.FromVisual(this.Element).CompositionTarget.TransformFromDevice.Transform(
                    new Vector(ptCurrentMouse.X - this.ptMouseDown.X, ptCurrentMouse.Y - this.ptMouseDown.Y));
                
                double left = this.initialBounds.X;
                double top = this.initialBounds.Y;
                double width = this.initialBounds.Width;
                double height = this.initialBounds.Height;
                
                if ((this.dragFlags & SizingFlags.West) == SizingFlags.West) 
                {
                    // Dragging the west edge keeps the right edge fixed. With X 100, width 400 and
                    // a delta of -20, left becomes 80 and width becomes 420.
                    width = this.initialBounds.Width - (ptChange.X + offset);
                    left =  this.initialBounds.X - offset + ptChange.X;
                }
                else if ((this.dragFlags & SizingFlags.East) == SizingFlags.East) 
                {
                    width = this.initialBounds.Width + ptChange.X + offset;
                }

                if ((this.dragFlags & SizingFlags.South) == SizingFlags.South) 
                {
                    height = (this.initialBounds.Height + ptChange.Y + offset);
                }
                else if ((this.dragFlags & SizingFlags.North) == SizingFlags.North) 
                {
                    // North works the same way on the vertical axis, moving top and changing
                    // height by the same delta in opposite directions.
                    height = this.initialBounds.Height - (ptChange.Y + offset);
                    top = this.initialBounds.Y - offset + ptChange.Y;
                }
                
                if (this.Element is Window)
                {
                    Window window = (Window)this.Element;
                    
                    // Each axis is applied only when its new edge is at 0 or beyond and its size
                    // is above 200 wide or 150 high. Otherwise that axis keeps its last applied
                    // value while the other axis can still change.
                    if (left >= 0 && width > 200)
                    {
                        window.SetValue(Window.LeftProperty, left);
                        window.Width = width;
                    }
                    
                    if (top >= 0 && height > 150)
                    {
                        window.SetValue(Window.TopProperty, top);
                        window.Height = height;
                    }
                }
                else
                {
                    ControlUtility.SetVisualBounds(this.Element, new Rect(left, top, width, height));
                }
            }
        }

        public void EndTracking(MouseEventArgs e)
        {
            if (this.IsTracking)
            {
                // The release position is applied once more before the state is cleared, so the
                // final bounds match where the button came up.
                this.TrackDrag(e);
                this.IsTracking = false;
                this.dragFlags = SizingFlags.None;
            }
        }

        #endregion
    }
}
