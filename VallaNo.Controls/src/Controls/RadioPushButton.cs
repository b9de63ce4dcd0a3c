namespace VallaNo.Windows.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;

    //
    // Summary:
    //     Defines a special type of Button that represents a state as being checked like
    //     a RadioButton.
    public class RadioPushButton : RadioButton {
        //
        // Summary:
        //     Identifies the CornerRadius dependency property.
        public static readonly DependencyProperty CornerRadiusProperty = RegisterProperty("CornerRadius", new CornerRadius(8.0));

        //
        // Summary:
        //     Initializes a new instance of the RadioPushButton class.
        public RadioPushButton() {
            base.DefaultStyleKey = typeof(RadioPushButton);
        }

        /// <summary>
        /// Looks up a named part of the applied template. When required, a missing part or a part
        /// of another type throws a FrameworkException naming the part and this control's type;
        /// otherwise a missing or mismatched part yields null.
        /// </summary>
        public T GetTemplateChild<T>(string name, bool required) where T : DependencyObject {
            T child;
            child = null;

            DependencyObject element = GetTemplateChild(name);

            if (required) {
                if (element == null) {
                    throw new FrameworkException(FrameworkResources.ERROR_TEMPLATE_ELEMENT_NOT_FOUND_FMT, name, GetType().Name);
                }

                child = (element as T);

                if (child == null) {
                    throw new FrameworkException(FrameworkResources.ERROR_TEMPLATE_ELEMENT_NOT_OF_TYPE_FMT, name, GetType().Name, typeof(T).Name);
                }
            } else {
                child = (element as T);
            }

            return child;
        }

        /// <summary>
        /// Returns false instead of throwing when the part is absent or of the wrong type; instance
        /// is left unchanged in that case.
        /// </summary>
        public bool TryGetTemplateChild<T>(string name, ref T instance) where T : DependencyObject {
            bool found = false;

            try {
                instance = GetTemplateChild<T>(name, true);
                found = instance != null;
            } catch (Exception) {
                // nothing, intentionally only test for validity.
            }

            return found;
        }

        /// <summary>
        /// Registers the property with this class as owner, so it can only be used by subclasses of
        /// RadioPushButton.
        /// </summary>
        protected static DependencyProperty RegisterProperty<T>(string name, T defaultValue, PropertyChangedCallback changeHandler) {
            return DependencyProperty.Register(name, typeof(T), typeof(RadioPushButton), new PropertyMetadata(defaultValue, changeHandler));
        }

        /// <summary>
        /// Routes every change through OnDependencyPropertyChanged so subclasses can react by
        /// overriding one method instead of writing a callback per property.
        /// </summary>
        protected static DependencyProperty RegisterProperty<T>(string name, T defaultValue) {
            return RegisterProperty<T>(name, defaultValue, OnHandleDependencyPropertyChanged);
        }

        private static void OnHandleDependencyPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            if (obj is RadioPushButton) {
                (obj as RadioPushButton).OnDependencyPropertyChanged(e);
            }
        }

        protected virtual void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e) {

        }

        //
        // Summary:
        //     Gets or sets the radius for the corners of the border.
        //
        // Returns:
        //     A System.Windows.CornerRadius value that represents the radius for
        //     the corners of the control's border.
        public CornerRadius CornerRadius {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Argument order differs from VisualStateManager.GoToState: the transition flag comes
        /// first here.
        /// </summary>
        protected void GoToState(bool useTransitions, string stateName) {
            VisualStateManager.GoToState(this, stateName, useTransitions);
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
        }
    }
}
