/*
 * Places a dragged element at a given point on a canvas. Elements that implement ICartesianVisual
 * move themselves through MoveTo. Any other element is positioned through the Canvas.Left and
 * Canvas.Top attached properties, and a null element is ignored.
 */
using System.Windows;
using System.Windows.Controls;


namespace VallaNo.Windows.Controls.Diagrams
{
    public class CanvasDragOperation<T> : DragOperation<T>
        where T : FrameworkElement
    {
        public CanvasDragOperation(FrameworkElement container)
            : base(container)
        {
        }

        public override void MoveElement(T element, Point position)
        {
            if (element != null)
            {
                // For a CartesianVisual, MoveTo also redoes the layout of dependent visuals and
                // tells its parent view about the new location. The attached-property branch only
                // moves the element when its parent panel reads those properties.
                if (element is ICartesianVisual)
                {
                    ((ICartesianVisual) element).MoveTo(position);
                }
                else
                {
                    Canvas.SetLeft(element, position.X);
                    Canvas.SetTop(element, position.Y);
                }
            }
        }
    }
}
