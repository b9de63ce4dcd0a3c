/*
 * Contract for a visual that shows progress messages, optionally with a percentage, under a named
 * context.
 */
using System.Windows;
using System.Windows.Controls;


namespace VallaNo.Windows
{
    public interface IProgressVisual
    {
        string ProgressContext { get; set; }

        bool IsActive { get; set; }

        void OnProgressChanged(string message, double? percentComplete = null);
    }
}
