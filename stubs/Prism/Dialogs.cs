// Stand-in for the Prism library (dialog service, dialog and navigation parameters, interaction
// requests, command behaviours), written for this project.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Common
{
    /// <summary>Ordered key/value pairs; read from and written as a query string (?a=1&amp;b=2).</summary>
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        protected ParametersBase() { }

        protected ParametersBase(string query)
        {
            foreach (var pair in (query ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = pair.IndexOf('=');
                Add(Uri.UnescapeDataString(i < 0 ? pair : pair.Substring(0, i)), i < 0 ? "" : Uri.UnescapeDataString(pair.Substring(i + 1)));
            }
        }

        /// <summary>The value under the key, or null.</summary>
        public object this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        /// <summary>The value under the key as a T (converted when it is, say, a query string's text), or default.</summary>
        public T GetValue<T>(string key)
        {
            var value = this[key];
            return value is T t ? t : value == null ? default : (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }

        public override string ToString() => _entries.Count == 0 ? ""
            : "?" + string.Join("&", _entries.Select(e => Uri.EscapeDataString(e.Key) + "=" + Uri.EscapeDataString(e.Value?.ToString() ?? "")));

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Prism.Services.Dialogs
{
    public enum ButtonResult { None = 0, OK = 1, Cancel = 2 }

    public interface IDialogParameters
    {
        void Add(string key, object value);
        T GetValue<T>(string key);
    }

    public class DialogParameters : ParametersBase, IDialogParameters { }

    public interface IDialogResult
    {
        ButtonResult Result { get; }
        IDialogParameters Parameters { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult() { }
        public DialogResult(ButtonResult result) { Result = result; }
        public DialogResult(ButtonResult result, IDialogParameters parameters) { Result = result; Parameters = parameters; }

        public ButtonResult Result { get; }
        public IDialogParameters Parameters { get; } = new DialogParameters();
    }

    /// <summary>The view model of a dialog view: it gets the parameters, may veto closing and asks to close.</summary>
    public interface IDialogAware
    {
        string Title { get; }
        bool CanCloseDialog();
        void OnDialogClosed();
        void OnDialogOpened(IDialogParameters parameters);
        event Action<IDialogResult> RequestClose;
    }

    public interface IDialogService
    {
        void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback);
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }

    /// <summary>
    /// Opens a window around the view registered with RegisterDialog under the name. Its view model
    /// (IDialogAware) gets OnDialogOpened first; RequestClose closes the window unless CanCloseDialog
    /// says no; on close it gets OnDialogClosed and the callback gets the result (None when the
    /// window was closed without one).
    /// </summary>
    public class DialogService : IDialogService
    {
        readonly IContainerExtension _container;

        public DialogService(IContainerExtension container) { _container = container; }

        public void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback) => Open(name, parameters, callback, false);
        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback) => Open(name, parameters, callback, true);

        void Open(string name, IDialogParameters parameters, Action<IDialogResult> callback, bool modal)
        {
            var view = _container.IsRegistered(typeof(object), name) ? (FrameworkElement)_container.Resolve(typeof(object), name)
                : throw new InvalidOperationException("No dialog is registered as " + name + ".");
            ViewModelLocator.AutoWire(view);
            var aware = view.DataContext as IDialogAware
                ?? throw new InvalidOperationException("The view model of dialog " + name + " must implement IDialogAware.");
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            var window = new Window
            {
                Content = view, DataContext = aware, Owner = owner, SizeToContent = SizeToContent.WidthAndHeight, ShowInTaskbar = false,
                WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
            };
            window.SetBinding(Window.TitleProperty, new Binding(nameof(IDialogAware.Title)));
            IDialogResult result = null;
            Action<IDialogResult> requestClose = r => { result = r; window.Close(); };
            aware.RequestClose += requestClose;
            window.Closing += (s, e) => { if (e.Cancel = !aware.CanCloseDialog()) result = null; };
            window.Closed += (s, e) =>
            {
                aware.RequestClose -= requestClose;
                aware.OnDialogClosed();
                window.Content = null;
                callback?.Invoke(result ?? new DialogResult());
            };
            aware.OnDialogOpened(parameters ?? new DialogParameters());
            if (modal) window.ShowDialog(); else window.Show();
        }
    }
}

namespace Prism.Interactivity.InteractionRequest
{
    public interface INotification
    {
        string Title { get; set; }
        object Content { get; set; }
    }

    public class Notification : INotification
    {
        public string Title { get; set; }
        public object Content { get; set; }
    }

    public interface IConfirmation : INotification
    {
        bool Confirmed { get; set; }
    }

    public class Confirmation : Notification, IConfirmation
    {
        public bool Confirmed { get; set; }
    }

    /// <summary>A view model shown by an interaction: it gets the notification and calls FinishInteraction when done.</summary>
    public interface IInteractionRequestAware
    {
        INotification Notification { get; set; }
        Action FinishInteraction { get; set; }
    }

    public class InteractionRequestedEventArgs : EventArgs
    {
        public InteractionRequestedEventArgs(INotification context, Action callback) { Context = context; Callback = callback; }
        public INotification Context { get; }
        public Action Callback { get; }
    }

    /// <summary>A view model's request that its view interact with the user; the view handles Raised and calls the callback when done.</summary>
    public class InteractionRequest<T> where T : INotification
    {
        public event EventHandler<InteractionRequestedEventArgs> Raised;

        public void Raise(T context, Action<T> callback)
            => Raised?.Invoke(this, new InteractionRequestedEventArgs(context, () => callback?.Invoke(context)));
    }
}

namespace Prism.Interactivity
{
    /// <summary>Base of behaviours that run a command (with its parameter) when something happens on an element.</summary>
    public class CommandBehaviorBase<T> where T : UIElement
    {
        public CommandBehaviorBase(T targetObject) { TargetObject = targetObject; }

        protected T TargetObject { get; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }

        protected virtual void ExecuteCommand(object parameter)
        {
            if (Command != null && Command.CanExecute(parameter)) Command.Execute(parameter);
        }
    }
}
