/*
 * Pairs a value of type T with a display name, with both stored through the inherited SetProperty.
 * ToString returns the name, while Equals and GetHashCode look only at the value, so two items
 * with different names but equal values compare equal.
 */
using System;

namespace VallaNo.Data {
    public class NamedValue<T> : Bindable {
        #region Private Members
        string _Name;
        T _Value;
        #endregion Private Members

        #region Constructors
        public NamedValue() : this(default(T), string.Empty) { }

        /// <summary>
        /// The name is built with string.Format(format, args), so placeholders in the format need
        /// matching args. The default constructor passes an empty format, which gives an empty
        /// name.
        /// </summary>
        public NamedValue(T value, string format, params object[] args) {
            this.Value = value;
            this.Name = string.Format(format, args);
        }
        #endregion Constructors

        #region Public Properties
        public T Value {
            get { return _Value; }
            // OnValueChanged is handed to SetProperty alongside the field. It is empty here, so
            // subclasses can override it to react to new values.
            set { this.SetProperty(ref this._Value, value, OnValueChanged, "Value"); }
        }

        public string Name {
            get { return this._Name; }
            set { this.SetProperty(ref this._Name, value); }
        }
        #endregion Public Properties

        #region Event Members
        protected virtual void OnValueChanged() {

        }
        #endregion Event Members

        #region Overrides
        public override bool Equals(object obj) {
            if (obj is NamedValue<T>) {
                var target = (NamedValue<T>)obj;
                // When the other value is null, the result is true if this value is also null;
                // otherwise this value's own Equals decides whether it equals null.
                if (target.Value == null) {
                    if (this.Value == null)
                        return true;

                    return this.Value.Equals(null);
                }

                // Only Value takes part in equality; Name is ignored.
                return target.Value.Equals(this.Value);
            }

            return base.Equals(obj);
        }

        public override int GetHashCode() {
            // Depends only on Value so that it agrees with Equals; a null value hashes to 0.
            return this.Value == null ? 0 : this.Value.GetHashCode();
        }

        public override string ToString() {
            return this.Name;
        }
        #endregion Overrides
    }
}
