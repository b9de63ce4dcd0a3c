using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VallaNo.Windows.Data;
using VallaNo.Windows.Text;

namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// VallaNo TextBox implementation that 
    /// inherits from the native TextBox control.
    /// </summary>
    public class TextBox : System.Windows.Controls.TextBox
    {
        #region Public Fields

        /// <summary>
        /// Dependency property that holds the current 
        /// TextInput mode used by this text box.
        /// </summary>
        public static readonly DependencyProperty TextInputModeProperty = 
            RegisterProperty<TextModes, TextBox>(
                "TextMode", TextModes.None);

        /// <summary>
        /// Dependency property that holds whether or not
        /// this text box allows negative numbers.
        /// </summary>
        public static readonly DependencyProperty AllowNegativeNumbersProperty =
            RegisterProperty<bool, TextBox>(
                "AllowNegativeNumbers", false);


        /// <summary>
        /// Dependency property that holds whether or not
        /// this text box automatically selects all its
        /// content upon gaining focus or entering.
        /// </summary>
        public static readonly DependencyProperty AutoSelectProperty =
            RegisterProperty<bool, TextBox>(
                "AutoSelect", true);

        /// <summary>
        /// Dependency property that holds the default
        /// text of this text box.
        /// </summary>
        public static readonly DependencyProperty DefaultTextProperty =
            RegisterProperty<string, TextBox>(
                "DefaultText", string.Empty);


        /// <summary>
        /// Dependency property that holds the object
        /// that allows binding to this instance generically.
        /// </summary>
        public static readonly DependencyProperty PropertyBindingProperty =
            RegisterProperty<IPropertyBinding, TextBox>(
                "PropertyBinding", null);


        /// <summary>
        /// Dependency property that holds the ICommand 
        /// that should be called when the Return key is 
        /// pressed while this text box is focused.
        /// </summary>
        public static readonly DependencyProperty EnterCommandProperty =
            RegisterProperty<ICommand, TextBox>(
                "EnterCommand", null);


        /// <summary>
        /// Dependency property that holds the ICommand 
        /// that should be called when the Escape key is 
        /// pressed while this text box is focused.
        /// </summary>
        public static readonly DependencyProperty EscapeCommandProperty =
            RegisterProperty<ICommand, TextBox>(
                "EscapeCommand", null);

        #endregion

        #region Construction

        /// <summary>
        /// Creates a new instance of our custom text box.
        /// </summary>
        public TextBox() 
        {
            // The handler is attached once per instance. The base handler does nothing, so only
            // subclasses that override OnDataContextChanged react to a data context change.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);
        }

        /// <summary>
        /// Raised when the data context is changed.
        /// </summary>
        protected virtual void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region Protected Functions

        /// <summary>
        /// Gets a child template instance as the specefied type, 
        /// name and otherwise required.
        /// </summary>
        public T GetTemplateChild<T>(string name, bool required)
            where T : DependencyObject 
        {
            // When required is false, a missing element and an element of the wrong type both come
            // back as null. The caller cannot tell the two cases apart.
            T child = null;

            // Grab the child out of the generic framework element.
            DependencyObject element = base.GetTemplateChild(name);

            if (required == true) 
            {
                // When required is true, every failure throws a FrameworkException naming the
                // element and this control's type, so a null result is never returned.
                if (element == null) {
                    throw new FrameworkException(FrameworkResources.ERROR_TEMPLATE_ELEMENT_NOT_FOUND_FMT, name, this.GetType().Name);
                }

                child = element as T;
                if (child == null) {
                    throw new FrameworkException(FrameworkResources.ERROR_TEMPLATE_ELEMENT_NOT_OF_TYPE_FMT, name, this.GetType().Name, typeof(T).Name);
                }
            } 
            else 
            {
                // Otherwise, just cast.
                child = element as T;
            }

            return child;
        }
            
        /// <summary>
        /// Gets a template child with supressed exception reporting in the case of error.
        /// </summary>
        public bool TryGetTemplateChild<T>(string name, ref T instance) where T : DependencyObject
        {
            // Any exception from the required lookup is swallowed and reported as false. In that
            // case instance is not assigned and keeps whatever value the caller passed in.
            bool isSuccessful = false;
            try 
            {
                instance = GetTemplateChild<T>(name, true);
                isSuccessful = instance != null;
            }
                
            catch (Exception) { }

            return isSuccessful;
        }

        /// <summary>
        /// Registers a dependency property with the specified change callback
        /// </summary>
        protected static DependencyProperty RegisterProperty<T, OwnerType>(string name, T defaultValue, PropertyChangedCallback changeHandler) 
        {
            // The default value must match T, or registration fails. Registering the same name
            // twice for one owner type also throws.
            return DependencyProperty.Register(name, typeof(T), typeof(OwnerType), new PropertyMetadata(defaultValue, changeHandler));
        }

        /// <summary>
        /// Registers a dependency property with the default change callback.
        /// </summary>
        protected static DependencyProperty RegisterProperty<T, OwnerType>(string name, T defaultValue) 
        {
            // Every property registered through this overload sends its changes through the single
            // static callback below. That lets subclasses react by overriding
            // OnDependencyPropertyChanged.
            return RegisterProperty<T, OwnerType>(name, defaultValue, 
                new PropertyChangedCallback(OnHandleDependencyPropertyChanged));
        }

        /// <summary>
        /// Called when a dependency property is changed.
        /// </summary>
        private static void OnHandleDependencyPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared by subclasses, so it checks the instance type
            // before dispatching. Objects that are not this TextBox type are ignored.
            if (obj is TextBox) 
            {
                (obj as TextBox).OnDependencyPropertyChanged(e);
            }
        }

        /// <summary>
        /// Called when a dependency property is changed.
        /// </summary>
        protected virtual void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only the text mode triggers built-in behaviour here. Other properties are left for
            // overrides to handle.
            if (e.Property == TextInputModeProperty)
            {
                OnTextInputModeChanged((TextModes)e.OldValue, (TextModes)e.NewValue);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets whether or not this control
        /// should automatically select all it's text 
        /// upon entering focus.
        /// </summary>
        public bool AutoSelect 
        {
            get { return (bool)GetValue(AutoSelectProperty); }
            set { SetValue(AutoSelectProperty, value); }
        }


        /// <summary>
        /// Gets or sets whether or not this control
        /// allows negative numbers.
        /// </summary>
        public bool AllowNegativeNumbers
        {
            get { return (bool)GetValue(AllowNegativeNumbersProperty); }
            set { SetValue(AllowNegativeNumbersProperty, value); }
        }
            
        /// <summary>
        /// Gets or sets the current text mode
        /// of this control.
        /// </summary>
        public TextModes TextMode
        {
            get { return (TextModes)GetValue(TextInputModeProperty); }
            set { SetValue(TextInputModeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the object that allows binding
        /// to this instance generically.
        /// </summary>
        public IPropertyBinding PropertyBinding 
        {
            get { return (IPropertyBinding)GetValue(PropertyBindingProperty); }
            set { SetValue(PropertyBindingProperty, value); }
        }

        /// <summary>
        /// Gets or sets the default text of this control
        /// </summary>
        public string DefaultText 
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set { SetValue(DefaultTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the enter command that will get fired when
        /// the user presses the return key while this control is focused.
        /// </summary>
        public ICommand EnterCommand 
        {
            get { return (ICommand)GetValue(EnterCommandProperty); }
            set { SetValue(EnterCommandProperty, value); }
        }
            
        /// <summary>
        /// Gets or sets the escape command that will get fired when
        /// the user presses the escape key while this control is focused.
        /// </summary>
        public ICommand EscapeCommand 
        {
            get { return (ICommand)GetValue(EscapeCommandProperty); }
            set { SetValue(EscapeCommandProperty, value); }
        }
        #endregion

        #region Protected Functions

        /// <summary>
        /// Called when the text input mode has been changed.
        /// </summary>
        protected virtual void OnTextInputModeChanged(TextModes oldMode, TextModes newMode)
        {
            // By the time this runs, TextMode already holds newMode. The whole existing text is
            // re-filtered under it, and the result replaces Text, which raises OnTextChanged
            // again.
            Text = TextAdapter.FilterText(TextMode, Text, AllowNegativeNumbers);
        }


        /// <summary>
        /// Called before Text is input by the user.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            // Marking the event handled discards the typed characters. Each composition chunk is
            // checked on its own, not the resulting full text. The lost-focus filter later
            // reapplies the mode to the whole text.
            e.Handled = !IsValidText(e.Text);
        }

        /// <summary>
        /// Returns whether or not the current text mode of this
        /// control allows the given input.
        /// </summary>
        protected virtual bool IsValidText(string text)
        {
            return TextAdapter.IsValidText(TextMode, text, AllowNegativeNumbers);
        }

        /// <summary>
        /// Called when the text has been changed.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {   
            base.OnTextChanged(e);
            // The old value is always passed as an empty string, not the previous text. The
            // binding is only notified when one is set.
            PropertyBinding?.OnPropertyBindingChanged(this, "Text", string.Empty, Text);
        }


        /// <summary>
        /// Called upon gaining focus.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            // SelectAll runs on every focus gain while AutoSelect is on, including focus gained by
            // tabbing in.
            if (AutoSelect == true)
            {
                this.SelectAll();
            }
        }

        /// <summary>
        /// Called upon losing focus.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);

            // Whatever text arrived by other routes is normalised here, once focus leaves.
            // Assigning Text raises OnTextChanged and notifies the property binding.
            Text = TextAdapter.FilterText(TextMode, Text, AllowNegativeNumbers);
        }

        /// <summary>
        /// Called when a mouse button has been pressed.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Only a left button press is considered, and only while AutoSelect is on. Text the
            // user has already edited is left unselected, so clicking places the caret.
            if (e.ButtonState == MouseButtonState.Pressed && 
                e.ChangedButton == MouseButton.Left && AutoSelect == true)
            {
                // If this text box contains its default text, and was clicked on, we want
                // to select its text, as though the user explicitly wants to change it.
                if (Text == DefaultText)
                {
                    this.SelectAll();
                }
            }
        }

        /// <summary>
        /// Helper method that switches the visual state of this
        /// control from the template to whatever is specified by parameter.
        /// </summary>
        protected void GoToState(bool useTransitions, string stateName)
        {
            // The state name must exist in the control template. The argument order differs from
            // VisualStateManager.GoToState, which takes the state name before useTransitions.
            VisualStateManager.GoToState(this, stateName, useTransitions);
        }        

        /// <summary>
        /// Called when the Return (Enter) or Escape keys are used.
        /// This will fire the associated ICommands if necessary.
        /// Inheriting classes can override to add additional logic
        /// without breaking the command behavior.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // The key is only marked handled when a command is assigned. Without a command, Return
            // and Escape keep routing to parent elements. CanExecute is not consulted before
            // Execute, and the current text is passed as the parameter.
            if (e.Key == Key.Return && EnterCommand != null)
            {
                e.Handled = true;
                EnterCommand.Execute(Text);
            }
            else if (e.Key == Key.Escape && EscapeCommand != null)
            {
                e.Handled = true;
                EscapeCommand.Execute(Text);
            }
        }
        #endregion
    }
}
