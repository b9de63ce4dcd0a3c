/*
 * Declares a modal presenter that is activated with a context and deactivated with a completion
 * flag, plus a result callback that receives a completed flag.
 */
using VallaNo.Windows;
using VallaNo.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace VallaNo.Windows
{
    public interface IModalPresenter
    {
        IModalResult ModalResult { get; set; }

        string ContextName { get; }

        object Content { get; }

        void Activate(object context);

        void Deactivate(bool completed);
    }

    public interface IModalResult
    {
        void OnCompleted(bool completed);
    }

}
