/*
 * Two content controls switch their template's visual states according to whether they have data.
 * DataContextPanel watches Item and moves between "ActiveContext" and "NoContext", giving hit
 * testing to either its content presenter or its DefaultPresenter. DataPanel watches ItemsSource,
 * subscribes to the collection's change notifications, and picks "DataPresent" or "NoData"
 * according to whether the source yields at least one item. Both reapply their state in
 * OnApplyTemplate, once the template parts exist.
 */
namespace VallaNo.Windows.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public class DataContextPanel
               : ContentControl
    {
        /// <summary>
        /// Pointing DefaultStyleKey at this type makes WPF look up the theme style for
        /// DataContextPanel instead of the inherited ContentControl one.
        /// </summary>
        public DataContextPanel() : base() { DefaultStyleKey = typeof(DataContextPanel); }

        public object DefaultContent
        {
            get { return GetValue(DefaultContentProperty); }
            set { SetValue(DefaultContentProperty, value); }
        }
        public object Item
        {
            get { return GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }
        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);
            // Only Item drives the state; changes to DefaultContent or Content leave it alone.
            if (e.Property == ItemProperty)
                UpdateStateFromContext(e.NewValue);
        }

        // Get a reference to embedded template parts
        ContentPresenter presenter;
        ContentPresenter defaultPresenter;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            presenter = GetTemplateChild<ContentPresenter>("ContentPresenter", true);
            defaultPresenter = GetTemplateChild<ContentPresenter>("DefaultPresenter", true);
            // Item may have been set before the template existed, when both presenter fields were
            // still null, so the state is applied again here.
            UpdateStateFromContext(Item);
        }
        /// <summary>
        /// Any non-null value, even zero or an empty collection, counts as an active context, and
        /// only null selects NoContext. Exactly one presenter is hit-testable at a time, and a
        /// missing part is skipped. In the designer the content side is always active, without
        /// transitions.
        /// </summary>
        private void UpdateStateFromContext(object dataContext)
        {
            if (ControlUtility.IsInDesignMode)
            {
                VisualStateManager.GoToState(this, "ActiveContext", false);
                if (presenter != null) presenter.IsHitTestVisible = true;
                if (defaultPresenter != null) defaultPresenter.IsHitTestVisible = false;
            }
            else
            {
                VisualStateManager.GoToState(this, dataContext == null ? "NoContext" : "ActiveContext", true);
                if (presenter != null) presenter.IsHitTestVisible = dataContext != null;
                if (defaultPresenter != null) defaultPresenter.IsHitTestVisible = dataContext == null;
            }
        }

        public static readonly DependencyProperty DefaultContentProperty = RegisterProperty<object, DataContextPanel>(nameof(DefaultContent));
        public static readonly DependencyProperty ItemProperty = RegisterProperty<object, DataContextPanel>(nameof(Item));
    }
    public class DataPanel
               : ContentControl
    {
        public DataPanel() : base() { DefaultStyleKey = typeof(DataPanel); }

        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);
            if (e.Property == ItemsSourceProperty)
                OnItemsSourceChanged((System.Collections.IEnumerable)e.OldValue, (System.Collections.IEnumerable)e.NewValue);
        }
        public object NoDataContent
        {
            get { return GetValue(NoDataContentProperty); }
            set { SetValue(NoDataContentProperty, value); }
        }
        public DataTemplate NoDataContentTemplate
        {
            get { return (DataTemplate)GetValue(NoDataContentTemplateProperty); }
            set { SetValue(NoDataContentTemplateProperty, value); }
        }
        public System.Collections.IEnumerable ItemsSource
        {
            get { return (System.Collections.IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        /// <summary>
        /// The old collection is unhooked first so that a source no longer shown cannot change the
        /// state, then the state is read, and only then is the new collection hooked. A source
        /// without INotifyCollectionChanged is checked only here and when the template is applied.
        /// </summary>
        protected virtual void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            var oldCollection = oldValue as System.Collections.Specialized.INotifyCollectionChanged;
            if (oldCollection != null)
                oldCollection.CollectionChanged -= OnSourceCollectionChanged;
            SyncVisualState();
            var newCollection = newValue as System.Collections.Specialized.INotifyCollectionChanged;
            if (newCollection != null)
                newCollection.CollectionChanged += OnSourceCollectionChanged;
        }
        /// <summary>
        /// The event arguments are ignored; any add, remove, move or reset re-evaluates emptiness
        /// from scratch.
        /// </summary>
        private void OnSourceCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            SyncVisualState();
        }
        /// <summary>
        /// The result is DataPresent only for a non-null source whose enumerator is non-null and
        /// yields a first item. A null source gives NoData.
        /// </summary>
        private void SyncVisualState()
        {
            VallaNo.Windows.Threading.UIDispatcher.Invoke(() =>
            {
                var state = false;
                var source = ItemsSource;
                if (source != null)
                {
                    var iter = source.GetEnumerator();
                    if (iter != null)
                    {
                        // A fresh enumerator needs no Reset; one MoveNext is enough to tell empty
                        // from non-empty without walking the whole source.
                        if (iter.MoveNext())
                            state = true;
                    }
                }
                GoToState(true, state ? "DataPresent" : "NoData");
            });

        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            SyncVisualState();
        }

        /// <summary>
        /// Nothing in this class reads NoDataContent or NoDataContentTemplate; they only hold
        /// values.
        /// </summary>
        public static readonly DependencyProperty NoDataContentProperty = RegisterProperty<object, DataPanel>(nameof(NoDataContent));
        public static readonly DependencyProperty NoDataContentTemplateProperty = RegisterProperty<DataTemplate, DataPanel>(nameof(NoDataContentTemplate));
        public static readonly DependencyProperty ItemsSourceProperty = RegisterProperty<System.Collections.IEnumerable, DataPanel>(nameof(ItemsSource));
    }
}
