using System;
using System.Collections.ObjectModel;

namespace VallaNo.Windows.Data
{
    /// <summary>
    /// A view model over a list of items with one selected item.
    /// </summary>
    [Serializable]
    public class ItemsViewModel<T> : VolatileViewModel
    {
        private readonly ObservableCollection<T> _Items = new ObservableCollection<T>();
        private T _SelectedItem;

        public ObservableCollection<T> Items { get { return _Items; } }

        public virtual T SelectedItem
        {
            get { return _SelectedItem; }
            set
            {
                if (!Equals(_SelectedItem, value))
                {
                    T oldItem = _SelectedItem;
                    _SelectedItem = value;
                    OnItemSelected(oldItem, value);
                    RaisePropertyChanged(nameof(SelectedItem));
                }
            }
        }

        protected virtual void OnItemSelected(T oldItem, T newItem) { }
    }

    /// <summary>
    /// Keeps a view model busy while it lives: Create raises the busy count, Dispose lowers it.
    /// </summary>
    public sealed class ModelActivity : IDisposable
    {
        private IViewModel _Model;

        private ModelActivity(IViewModel model)
        {
            _Model = model;
            _Model.IsBusy = true;
        }

        public static ModelActivity Create(IViewModel model) { return new ModelActivity(model); }

        public void Dispose()
        {
            if (_Model != null) { _Model.IsBusy = false; _Model = null; }
        }
    }

    /// <summary>
    /// A value of a <see cref="RangeModel{T}"/> with its label.
    /// </summary>
    public class RangeItem<T> : VallaNo.Data.NamedValue<T>
    {
        public RangeItem(T value, string label) : base(value, "{0}", label) { }
    }
}
