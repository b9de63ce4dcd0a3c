using System.Windows;
using System.Windows.Data;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;

namespace VallaNo.Modules.StoreOnce.Views
{
    /// <summary>
    /// Shows the view registered (as a dialog) under the name in a modal window for an interaction
    /// request: its view model gets the notification, closes the window when it finishes, and the
    /// request's callback runs once the window has closed.
    /// </summary>
    public static class InteractionWindow
    {
        public static void Show(IContainerProvider container, string viewName, InteractionRequestedEventArgs e)
        {
            var view = (FrameworkElement)container.Resolve(typeof(object), viewName);
            var window = new Window
            {
                Content = view,
                DataContext = view.DataContext,
                Owner = Application.Current?.MainWindow,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            window.SetBinding(Window.TitleProperty, new Binding("Title"));
            if (view.DataContext is IInteractionRequestAware aware)
            {
                aware.FinishInteraction = window.Close;
                aware.Notification = e.Context;
            }
            window.Closed += (s, a) => e.Callback?.Invoke();
            window.ShowDialog();
        }
    }
}
