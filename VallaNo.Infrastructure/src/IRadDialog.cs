using Prism.Interactivity.InteractionRequest;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace VallaNo.Infrastructure
{
    /// <summary>
    /// This interface exposes the properties of the DialogService's
    /// RadWindows RadDialogRequest objects. It exposes Entity
    /// for allowing implementations of the interface to reference
    /// different Telerik UI controls.
    /// </summary>
    public interface IRadDialog : INotification
    {
        /// <summary>
        /// null means the dialog was closed without an explicit result.
        /// </summary>
        bool? DialogResult { get; set; }

        DialogParameters DialogParameters { get; set; }

        /// <summary>
        /// This holds the text entered when the dialog is a prompt.
        /// </summary>
        string PromptResult { get; set; }
    }
}
