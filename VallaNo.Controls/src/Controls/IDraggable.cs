/*
 * Three-step drag contract driven by mouse events: begin, track, then end.
 */
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;


namespace VallaNo.Windows.Controls
{
    public interface IDraggable
    {
        void BeginDrag(MouseEventArgs e);

        void TrackDrag(MouseEventArgs e);

        void EndDrag(MouseEventArgs e);
    }

}
