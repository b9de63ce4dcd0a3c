/*
 * Drop target contract: report feedback for a drag state, then complete the drop.
 */
using System.Windows;
using VallaNo.Windows.Behaviors;

namespace VallaNo.Windows.Controls
{
    public interface IDropTarget
    {
        DragResult QueryFeedback(DragOperationState state);

        void CompleteDrop(DragOperationState state);
    }

}
