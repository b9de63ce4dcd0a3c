using System;
using System.Windows.Input;

namespace VallaNo.Windows.Input
{
    /// <summary>
    /// A command that runs an action with the command parameter. Without a predicate it can always
    /// execute.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _Execute;
        private readonly Func<object, bool> _CanExecute;

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _Execute = execute;
            _CanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) { return _CanExecute == null || _CanExecute(parameter); }

        public void Execute(object parameter) { _Execute?.Invoke(parameter); }

        public void RaiseCanExecuteChanged() { CanExecuteChanged?.Invoke(this, EventArgs.Empty); }
    }

    /// <summary>
    /// A command whose action is handed in later by the visual it is bound to (see
    /// <see cref="IInvocation"/>); it can execute once an action is set.
    /// </summary>
    public class InvocationCommand<T> : IInvocation, ICommand
    {
        private Action<object> _Action;

        public Action<object> Action
        {
            get { return _Action; }
            set { _Action = value; CanExecuteChanged?.Invoke(this, EventArgs.Empty); }
        }

        public event EventHandler CanExecuteChanged;

        public void Invoke(object context) { _Action?.Invoke(context); }

        public bool CanExecute(object parameter) { return _Action != null; }

        public void Execute(object parameter) { Invoke(parameter); }
    }

    /// <summary>
    /// Marks a view-model command as the cancel or complete command of the modal named by ContextName.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ModalContextCommandAttribute : Attribute
    {
        public ModalContextCommandAttribute(ModalCommands command) { Command = command; }

        public ModalCommands Command { get; set; }

        public string ContextName { get; set; }
    }
}
