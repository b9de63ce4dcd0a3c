/*
 * Declares callbacks a hosting visual implements to receive drag feedback with coordinates and
 * effect, the start and completion of named actions, and error reports.
 */
using System.Windows;

namespace VallaNo.Windows.Behaviors
{
    /// <summary>
    /// Provides feedback to a hosting visual.
    /// </summary>
    public interface IFeedbackContainer
    {
        void OnDragFeedback(object source, FrameworkElement subject, double x, double y, DragDropEffects effect);

        void BeginAction(object source, string action);

        void CompletAction(object source, string action);

        void ReportError(object source, string error);
    }
}
