/*
 * Provides a content panel that takes part in modal presentation: it registers with ModalService
 * while it is loaded and removes itself when unloaded. Activate stores the caller's context and
 * sets IsActive, and the IsActive change handler switches the visual state and turns hit testing
 * on or off. While the panel is inactive it is not hit-testable, so it does not take mouse input
 * from the elements beneath it.
 */
using System.Windows;
using System.Windows.Controls;

namespace VallaNo.Windows.Controls
{
    public class ModalPanel : ContentControl, IModalPresenter
    {
        public ModalPanel()
        {
            this.DefaultStyleKey = typeof(ModalPanel);
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
            // The panel starts inactive, so hit testing is off at first and OnIsActiveChanged
            // turns it back on only when IsActive becomes true.
            this.IsHitTestVisible = false;
        }

        /// <summary>
        /// Registration is tied to Loaded and Unloaded, so ModalService only knows about panels
        /// that are currently in a loaded tree.
        /// </summary>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            ModalService.Register(this);
        }

        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ModalService.Deregister(this);
        }

        public static readonly DependencyProperty IsActiveProperty = RegisterProperty<bool, ModalPanel>(nameof(IsActive), false);
        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public static readonly DependencyProperty ContextProperty = RegisterProperty<string, ModalPanel>(nameof(Context), string.Empty);
        public string Context
        {
            get { return (string)GetValue(ContextProperty); }
            set { SetValue(ContextProperty, value); }
        }

        /// <summary>
        /// This class never assigns ModalResult or ContextName. They are plain storage for callers.
        /// </summary>
        public IModalResult ModalResult { get; set; }

        public string ContextName { get; set; }

        public object ModalContext { get; set; }

        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);

            if (e.Property == IsActiveProperty)
            {
                OnIsActiveChanged((bool)e.OldValue, (bool)e.NewValue);
                return;
            }

            if (e.Property == ContextProperty)
            {
                OnContextChanged((string)e.OldValue, (string)e.NewValue);
                return;
            }

        }

        /// <summary>
        /// The visual state and hit testing are driven by the same flag, so the panel blocks input
        /// exactly while it is shown as Active.
        /// </summary>
        protected virtual void OnIsActiveChanged(bool oldValue, bool newValue)
        {
            GoToState(true, newValue ? "Active" : "Inactive");
            this.IsHitTestVisible = newValue;
        }

        protected virtual void OnContextChanged(string oldValue, string newValue)
        {

        }

        /// <summary>
        /// Setting IsActive goes through the property-change handler before OnActivated runs, so
        /// the hook sees the panel already in its Active state, with ModalContext already set.
        /// </summary>
        public void Activate(object context)
        {
            ModalContext = context;
            IsActive = true;
            OnActivated(context);
        }

        /// <summary>
        /// The completed flag is not used here. ModalContext keeps the last context after the panel
        /// is deactivated.
        /// </summary>
        public void Deactivate(bool completed)
        {
            IsActive = false;
        }

        protected virtual void OnActivated(object context)
        {

        }
    }

}
