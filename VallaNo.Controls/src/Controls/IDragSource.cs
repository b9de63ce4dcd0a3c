/*
 * Callback a drag source receives when a drop completes; effects default to Move.
 */
using System.Windows;
using VallaNo.Windows.Behaviors;

namespace VallaNo.Windows.Controls
{
    public interface IDragSource
    {
        void OnCompleteDrop(DragOperationState state, DragDropEffects effects = DragDropEffects.Move);
    }


}
