/*
 * Base for models that raise INotifyPropertyChanged. Derived setters call SetProperty, which
 * compares old and new values with the default equality comparer. Only when they differ does it
 * store the value and raise PropertyChanged, with CallerMemberName supplying the calling
 * property's name.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.ComponentModel;

namespace VallaNo.StoreServ.Model
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Returning false lets callers skip follow-up work, and no event is raised for an
            // equal value.
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            // The callback runs after the new value is stored but before PropertyChanged fires, so
            // listeners see any state it updates.
            onChanged?.Invoke();
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Virtual so subclasses can intercept every notification; a null name is passed to
        /// listeners unchanged.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            this.PropertyChanged?.Invoke(this, args);
        }
        #endregion
    }
}
