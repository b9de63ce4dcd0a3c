namespace VallaNo.Data
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;
    using VallaNo.Reflection;

    /// <summary>
    /// A standard implementation of the <see cref="INotifyPropertyChanged"/>
    /// interface that is used to expose objects and relationships to
    /// the binding layer of the UI.
    /// </summary>
    [Serializable]
    public class Bindable : INotifyPropertyChanged
    {
        /// <summary>
        /// Primary event that's fired when a property value changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="name">Name of the property.</param>
        protected virtual void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(name)); }
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="names">Names of the properties.</param>
        protected void RaisePropertyChanged(params string[] names)
        {
            // A null array throws. A null entry inside the array is passed on as a null property
            // name.
            if (names == null) { throw new ArgumentNullException("propertyNames"); } 

            // Each name goes through the virtual single-name overload, so an override sees every
            // name.
            foreach (string name in names) { RaisePropertyChanged(name); } 
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="property">Property expression.</param>        
        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(ReflectionUtility.ExtractPropertyName(property));
        }

        protected bool SetProperty<T>(ref T member, T value, [CallerMemberName] String propertyName = null)
        {
            // The cast picks the Action<T> overload, because a bare null would be ambiguous
            // between Action<T> and Action.
            return SetProperty(ref member, value, (Action<T>)null, propertyName);
        }

        /// <summary>
        /// The compiler fills propertyName with the calling member. Call this from the property
        /// setter, or pass the name explicitly.
        /// </summary>
        protected bool SetProperty<T>(ref T member, T value, Action<T> onChanged, [CallerMemberName] String propertyName = null)
        {
            // An equal value changes nothing, runs no callback and raises no event. The return
            // value tells whether a change happened.
            if(EqualityComparer<T>.Default.Equals(member, value))
                return false;

            member = value;

            // The field is already updated here, so the callback and the event handlers read the
            // new value.
            if (onChanged != null) 
                onChanged(value);

            RaisePropertyChanged(propertyName);

            return true;
        }

        protected bool SetProperty<T>(ref T member, T value, Action onChanged, [CallerMemberName] String propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(member, value))
                return false;

            member = value;

            if (onChanged != null) 
                onChanged();

            RaisePropertyChanged(propertyName);

            return true;
        }

        /// <summary>
        /// Publishes an exception quietly.
        /// </summary>
        /// <param name="ex">Exception</param>
        protected virtual void OnException(Exception ex)
        {
            Error.PublishQuietly(ex);
        }
    }
}
