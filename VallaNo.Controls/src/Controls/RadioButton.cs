using System.Windows;
using System.Windows.Controls.Primitives;
using System;

namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// Radio button that plays the click sound after the normal click handling has run. It also
    /// provides the template-part and dependency-property helpers used by the controls in this
    /// library.
    /// </summary>
    public class RadioButton : System.Windows.Controls.RadioButton
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadioButton"/> class.
        /// </summary>
        public RadioButton()
        {
            this.DefaultStyleKey = typeof(RadioButton);
        }

        /// <summary>
        /// When implemented in a derived class, is invoked when
        /// the <see cref="E:System.Windows.Controls.Primitives.ButtonBase.Click"/> event occurs.
        /// </summary>
        protected override void OnClick()
        {                    
            base.OnClick();

            VallaNo.Windows.Media.SoundManager.PlaySound(VallaNo.Windows.Media.SoundIdentifiers.Click);
        }

        /// <summary>
        /// Gets the template child.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The name.</param>
        /// <param name="required">if set to <c>true</c> [required].</param>
        /// <returns>T.</returns>
        public T GetTemplateChild<T>(String name, Boolean required) where T : DependencyObject
        {
            T instance = null;
            // When required is false, a part that is missing or of the wrong type yields null
            // rather than an exception.
            var element = base.GetTemplateChild(name);

            if (required)
            {
                if (element == null)
                    throw new FrameworkException(FrameworkResources.ERROR_TEMPLATE_ELEMENT_NOT_FOUND_FMT, name, this.GetType().Name);

                instance = element as T;

                if (instance == null)
                    throw new FrameworkException(FrameworkResources.ERROR_TEMPLATE_ELEMENT_NOT_OF_TYPE_FMT, name, this.GetType().Name, typeof(T).Name);
            }
            else
            {
                instance = element as T;
            }

            return instance;
        }

        /// <summary>
        /// Attemps to get the template child
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The name.</param>
        /// <param name="instance">The instance.</param>
        /// <returns><c>true</c> if the child was found, <c>false</c> otherwise.</returns>
        public bool TryGetTemplateChild<T>(String name, ref T instance) where T : DependencyObject
        {
            var retVal = false;

            // A failed lookup is reported as false. When an exception occurs, instance keeps
            // whatever value it had before the call.
            try
            {
                instance = this.GetTemplateChild<T>(name, true);
                retVal = instance != null;
            }
            catch (Exception)
            {
            }

            return retVal;
        }

        /// <summary>
        /// Registers the property.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="OwnerType">The type of the owner type.</typeparam>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="changeHandler">The change handler.</param>
        /// <returns>DependencyProperty.</returns>
        protected static DependencyProperty RegisterProperty<T, OwnerType>(String name, T defaultValue, PropertyChangedCallback changeHandler)
        {
            return DependencyProperty.Register(name, typeof(T), typeof(OwnerType), new PropertyMetadata(defaultValue, changeHandler));
        }


        /// <summary>
        /// Registers the property.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="OwnerType">The type of the owner type.</typeparam>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>DependencyProperty.</returns>
        protected static DependencyProperty RegisterProperty<T, OwnerType>(String name, T defaultValue)
        {
            // Use a generic dependency property change handler
            return RegisterProperty<T, OwnerType>(name, defaultValue, new PropertyChangedCallback(OnHandleDependencyPropertyChanged));
        }

        /// <summary>
        /// Handles the dependency property changed callback.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnHandleDependencyPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Only RadioButton instances are forwarded. The callback ignores changes on any other
            // owner type.
            if (obj is RadioButton)
            {
                ((RadioButton)obj).OnDependencyPropertyChanged(e);
            }
        }

        /// <summary>
        /// Handles when a Dependency Property has been changed
        /// </summary>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        protected virtual void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // IsChecked is registered by the base class without this callback, so this branch only
            // runs if something else calls OnDependencyPropertyChanged for that property.
            if (e.Property == RadioButton.IsCheckedProperty)
            {
                this.OnIsCheckedChanged((bool?)e.OldValue, (bool?)e.NewValue);
            }
        }

        /// <summary>
        /// Called when [checked state changed].
        /// </summary>
        /// <param name="oldState">The old state.</param>
        /// <param name="newState">The new state.</param>
        protected virtual void OnIsCheckedChanged(bool? oldState, bool? newState)
        {
        }
    }
}
