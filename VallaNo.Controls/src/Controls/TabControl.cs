using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Resources;

namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// A TabControl
    /// </summary>
    public class TabControl : System.Windows.Controls.TabControl
    {
        /// <summary>
        /// WizardHeaderStyle property
        /// </summary>
        public static readonly DependencyProperty WizardHeaderStyleProperty;

        /// <summary>
        /// ButtonStyle property
        /// </summary>
        public static readonly DependencyProperty ButtonStyleProperty;

        /// <summary>
        /// ButtonBarStyle property
        /// </summary>
        public static readonly DependencyProperty ButtonBarStyleProperty;

        /// <summary>
        /// Mode property
        /// </summary>
        public static readonly DependencyProperty ModeProperty;

        /// <summary>
        /// Buttons property
        /// </summary>
        public static readonly DependencyProperty ButtonsProperty;

        /// <summary>
        /// CancelCommand property
        /// </summary>
        public static readonly DependencyProperty CancelCommandProperty;

        /// <summary>
        /// BackCommand property
        /// </summary>
        public static readonly DependencyProperty BackCommandProperty;

        /// <summary>
        /// NextCommand property
        /// </summary>
        public static readonly DependencyProperty NextCommandProperty;

        /// <summary>
        /// FinishCommand property
        /// </summary>
        public static readonly DependencyProperty FinishCommandProperty;

        /// <summary>
        /// ErrorContent property
        /// </summary>
        public static readonly DependencyProperty ErrorContentProperty;

        /// <summary>
        /// Header property
        /// </summary>
        public static readonly DependencyProperty HeaderProperty;

        /// <summary>
        /// HeaderTemplate property
        /// </summary>
        public static readonly DependencyProperty HeaderTemplateProperty;

        /// <summary>
        /// ShowHeader property
        /// </summary>
        public static readonly DependencyProperty ShowHeaderProperty;

        /// <summary>
        /// ShowSteps property
        /// </summary>
        public static readonly DependencyProperty ShowStepsProperty;

        /// <summary>
        /// ShowCancel property
        /// </summary>
        public static readonly DependencyProperty ShowCancelProperty;

        /// <summary>
        /// The wizard header element
        /// </summary>
        private FrameworkElement wizardHeader;

        /// <summary>
        /// The wizard frame element
        /// </summary>
        private FrameworkElement wizardFrame;

        /// <summary>
        /// The tab header panel
        /// </summary>
        private TabPanel headerPanel;

        /// <summary>
        /// The cancel button
        /// </summary>
        private Button cancelButton;

        /// <summary>
        /// The back button
        /// </summary>
        private Button backButton;

        /// <summary>
        /// The next button
        /// </summary>
        private Button nextButton;

        /// <summary>
        /// The finish button
        /// </summary>
        private Button finishButton;

        /// <summary>
        /// The error content presenter
        /// </summary>
        private ContentPresenter errorContent;

        /// <summary>
        /// The step title text
        /// </summary>
        private TextBlock stepOfTitle;

        /// <summary>
        /// Initializes the <see cref="TabControl" /> class.
        /// </summary>
        static TabControl()
        {
            // All properties are registered through the same shared callback, which routes each
            // change to OnDependencyPropertyChanged.
            WizardHeaderStyleProperty = RegisterProperty<Style>("WizardHeaderStyle", null);
            ButtonStyleProperty = RegisterProperty<Style>("ButtonStyle", null);
            ButtonBarStyleProperty = RegisterProperty<Style>("ButtonBarStyle", null);
            ModeProperty = RegisterProperty<TabControlModes>("Mode", TabControlModes.Normal);
            ButtonsProperty = RegisterProperty<TabWizardButtons>("Buttons", TabWizardButtons.All);
            CancelCommandProperty = RegisterProperty<ICommand>("CancelCommand", null);
            BackCommandProperty = RegisterProperty<ICommand>("BackCommand", null);
            NextCommandProperty = RegisterProperty<ICommand>("NextCommand", null);
            FinishCommandProperty = RegisterProperty<ICommand>("FinishCommand", null);
            ErrorContentProperty = RegisterProperty<object>("ErrorContent", null);

            HeaderProperty = RegisterProperty<object>("Header", null);
            HeaderTemplateProperty = RegisterProperty<DataTemplate>("HeaderTemplate", null);
            ShowHeaderProperty = RegisterProperty<bool>("ShowHeader", true);
            ShowStepsProperty = RegisterProperty<bool>("ShowSteps", true);
            ShowCancelProperty = RegisterProperty<bool>("ShowCancel", true);

            // Overriding the style key metadata is needed so this subclass looks up its own
            // implicit style and not the standard TabControl one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TabControl), new FrameworkPropertyMetadata(typeof(TabControl)));
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show steps].
        /// </summary>
        /// <value><c>true</c> if [show steps]; otherwise, <c>false</c>.</value>
        public bool ShowSteps
        {
            get { return (bool)GetValue(ShowStepsProperty); }
            set { SetValue(ShowStepsProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show cancel].
        /// </summary>
        /// <value><c>true</c> if [show cancel]; otherwise, <c>false</c>.</value>
        public bool ShowCancel
        {
            get { return (bool)GetValue(ShowCancelProperty); }
            set { SetValue(ShowCancelProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show header].
        /// </summary>
        /// <value><c>true</c> if [show header]; otherwise, <c>false</c>.</value>
        public bool ShowHeader
        {
            get { return (bool)GetValue(ShowHeaderProperty); }
            set { SetValue(ShowHeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Header content for this instance
        /// </summary>
        /// <value>The Header.</value>
        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Header data template resource for displaying the Header content for this instance
        /// </summary>
        /// <value>The Header data template.</value>
        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style used for wizard header content
        /// </summary>
        /// <value>The header style.</value>
        public Style WizardHeaderStyle
        {
            get { return (Style)GetValue(WizardHeaderStyleProperty); }
            set { SetValue(WizardHeaderStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style used for buttons.
        /// </summary>
        /// <value>The button style.</value>
        public Style ButtonStyle
        {
            get { return (Style)GetValue(ButtonStyleProperty); }
            set { SetValue(ButtonStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style used for the button bar.
        /// </summary>
        /// <value>The button bar style.</value>
        public Style ButtonBarStyle
        {
            get { return (Style)GetValue(ButtonBarStyleProperty); }
            set { SetValue(ButtonBarStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the wizard mode.
        /// </summary>
        /// <value>The wizard mode.</value>
        public TabControlModes Mode
        {
            get { return (TabControlModes)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        /// <summary>
        /// Gets or sets which wizard buttons to display.
        /// </summary>
        /// <value>The buttons.</value>
        public TabWizardButtons Buttons
        {
            get { return (TabWizardButtons)GetValue(ButtonsProperty); }
            set { SetValue(ButtonsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>
        public ICommand CancelCommand
        {
            get { return (ICommand)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the back command.
        /// </summary>
        /// <value>The back command.</value>
        public ICommand BackCommand
        {
            get { return (ICommand)GetValue(BackCommandProperty); }
            set { SetValue(BackCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the next command.
        /// </summary>
        /// <value>The next command.</value>
        public ICommand NextCommand
        {
            get { return (ICommand)GetValue(NextCommandProperty); }
            set { SetValue(NextCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the finish command.
        /// </summary>
        /// <value>The finish command.</value>
        public ICommand FinishCommand
        {
            get { return (ICommand)GetValue(FinishCommandProperty); }
            set { SetValue(FinishCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Error content displayed for this instance
        /// </summary>
        /// <value>The Error.</value>
        public object ErrorContent
        {
            get { return GetValue(ErrorContentProperty); }
            set { SetValue(ErrorContentProperty, value); }
        }

        /// <summary>
        /// Find the first Template Part inside the template.
        /// </summary>
        /// <exception cref="FrameworkException"/>
        /// <param name="name">The name of the Template property.</param>
        /// <param name="required">true if this template part is required, otherwise false.</param>
        /// <returns>
        /// The Template Part element or null if none was found.
        /// </returns>
        public T GetTemplateChild<T>(string name, bool required) where T : DependencyObject
        {
            T element = null;

            // The base lookup searches by name only and returns null both when the part is missing
            // and before a template exists.
            DependencyObject instance = base.GetTemplateChild(name);

            // if required
            if (required)
            {
                // if instance is null and required
                if (instance == null)
                    throw new FrameworkException(FrameworkResources.ERROR_TEMPLATE_ELEMENT_NOT_FOUND_FMT, name, this.GetType().Name);

                // try to cast the instance
                element = instance as T;

                // if we failed ... throw an exception
                if (element == null)
                    throw new FrameworkException(FrameworkResources.ERROR_TEMPLATE_ELEMENT_NOT_OF_TYPE_FMT, name, this.GetType().Name, typeof(T).Name);
            }
            else
            {
                // try to cast the instance
                element = instance as T;
            }

            return element;
        }

        /// <summary>
        /// Try Get a Template Child
        /// </summary>
        public bool TryGetTemplateChild<T>(string name, ref T instance) where T : DependencyObject
        {
            // Any exception from a required lookup, missing part or wrong type, becomes a false
            // result.
            bool success = false;

            try
            {
                // The ref argument is only written when the lookup succeeds, so on failure it
                // keeps the value the caller passed in.
                instance = GetTemplateChild<T>(name, true);

                success = instance != null;
            }
            catch (Exception)
            {
            }

            return success;
        }

        /// <summary>
        /// Registers a dependency property.
        /// </summary>
        /// <typeparam name="T">Property type.</typeparam>
        /// <param name="name">Name of the property.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="changeHandler">The change handler.</param>
        /// <returns></returns>
        protected static DependencyProperty RegisterProperty<T>(string name, T defaultValue, PropertyChangedCallback changeHandler)
        {
            // Properties are owned by this TabControl type, so a subclass reuses them and does not
            // register new ones.
            return DependencyProperty.Register(name, typeof(T), typeof(TabControl), new PropertyMetadata(defaultValue, changeHandler));
        }

        /// <summary>
        ///  Registers a dependency property
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        protected static DependencyProperty RegisterProperty<T>(string name, T defaultValue)
        {
            // Every property registered through this overload gets the shared callback, so every
            // change is dispatched.
            return RegisterProperty<T>(name, defaultValue, new PropertyChangedCallback(OnHandleDependencyPropertyChanged));
        }

        /// <summary>
        /// Called when dependency property values change.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="e">The event agrs.</param>
        private static void OnHandleDependencyPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Only instances of this TabControl receive the change; other owners are ignored.
            if (obj is TabControl)
            {
                ((TabControl)obj).OnDependencyPropertyChanged(e);
            }
        }

        /// <summary>
        /// Called when dependency property values change.
        /// </summary>
        /// <param name="e">The event agrs.</param>
        protected virtual void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Command changes are forwarded only when the button already exists. Otherwise
            // OnApplyTemplate copies the command across.
            if (e.Property == ButtonsProperty)
            {
                OnButtonsChanged((TabWizardButtons)e.OldValue, (TabWizardButtons)e.NewValue);
            }
            else if (e.Property == ModeProperty)
            {
                OnModeChanged((TabControlModes)e.OldValue, (TabControlModes)e.NewValue);
            }
            else if (e.Property == ErrorContentProperty)
            {
                OnErrorContentChanged(e.OldValue, e.NewValue);
            }
            else if (e.Property == ShowStepsProperty)
            {
                OnShowStepsChanged((bool)e.OldValue, (bool)e.NewValue);
            }
            else if (e.Property == ShowCancelProperty)
            {
                OnShowCancelChanged((bool)e.OldValue, (bool)e.NewValue);
            }
            else if (e.Property == ShowHeaderProperty)
            {
                OnShowHeaderChanged((bool)e.OldValue, (bool)e.NewValue);
            }
            else if (e.Property == NextCommandProperty)
            {
                if (nextButton != null)
                    nextButton.Command = (ICommand)e.NewValue;
            }
            else if (e.Property == CancelCommandProperty)
            {
                if (cancelButton != null)
                    cancelButton.Command = (ICommand)e.NewValue;
            }
            else if (e.Property == BackCommandProperty)
            {
                if (backButton != null)
                    backButton.Command = (ICommand)e.NewValue;
            }
            else if (e.Property == FinishCommandProperty)
            {
                if (finishButton != null)
                    finishButton.Command = (ICommand)e.NewValue;
            }
        }

        /// <summary>
        /// Gets the button visibility based off what the currently set visible buttons are
        /// and a which button required flag.
        /// </summary>
        /// <param name="current">Current becomes</param>
        /// <param name="which">The which.</param>
        /// <returns></returns>
        protected Visibility GetButtonVisibility(TabWizardButtons current, TabWizardButtons which)
        {
            // A button shows only when all bits of which are set in current. For example, current
            // Back|Next with which Next gives Visible.
            return ControlUtility.BoolToVisibility((current & which) == which);
        }

        /// <summary>
        /// Called when buttons changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnButtonsChanged(TabWizardButtons oldValue, TabWizardButtons newValue)
        {
            // Each button's visibility comes from the Buttons flags alone. Later selection or item
            // changes overwrite back, next and finish from the step position.
            if (backButton != null)
            {
                backButton.Visibility = GetButtonVisibility(newValue, TabWizardButtons.Back);
            }

            if (nextButton != null)
            {
                nextButton.Visibility = GetButtonVisibility(newValue, TabWizardButtons.Next);
            }

            if (finishButton != null)
            {
                finishButton.Visibility = GetButtonVisibility(newValue, TabWizardButtons.Finish);
            }

            if (cancelButton != null)
            {
                // Cancel must be allowed by the flags and by ShowCancel. If the flags exclude it,
                // ShowCancel cannot bring it back.
                cancelButton.Visibility = (GetButtonVisibility(newValue, TabWizardButtons.Cancel) == Visibility.Visible) ? ControlUtility.BoolToVisibility(ShowCancel) : GetButtonVisibility(newValue, TabWizardButtons.Cancel);
            }
        }

        /// <summary>
        /// Called when mode changed.
        /// </summary>
        /// <param name="oldMode">The old mode.</param>
        /// <param name="newMode">The new mode.</param>
        protected virtual void OnModeChanged(TabControlModes oldMode, TabControlModes newMode)
        {
            // The two wizard modes set the same visibilities here. They differ only in
            // OnShowHeaderChanged, which shows the header in Wizard mode alone.
            if(newMode == TabControlModes.Wizard)
            {
                if (wizardHeader != null)
                {
                    wizardHeader.Visibility = ControlUtility.BoolToVisibility(ShowHeader);
                }

                if (wizardFrame != null)
                {
                    wizardFrame.Visibility = Visibility.Visible;
                }

                if (headerPanel != null)
                {
                    // In the wizard modes the ordinary tab strip is hidden, so moving between
                    // steps relies on the wizard buttons.
                    headerPanel.Visibility = Visibility.Collapsed;
                }
            }
            else if(newMode == TabControlModes.WizardNoHeader)
            {
                if (wizardHeader != null)
                {
                    wizardHeader.Visibility = ControlUtility.BoolToVisibility(ShowHeader);
                }

                if (wizardFrame != null)
                {
                    wizardFrame.Visibility = Visibility.Visible;
                }

                if (headerPanel != null)
                {
                    headerPanel.Visibility = Visibility.Collapsed;
                }
            }
            else 
            {
                if (wizardHeader != null)
                {
                    wizardHeader.Visibility = Visibility.Collapsed;
                }

                if (wizardFrame != null)
                {
                    wizardFrame.Visibility = Visibility.Collapsed;
                }

                if (headerPanel != null)
                {
                    headerPanel.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Called when show header changed.
        /// </summary>
        /// <param name="oldMode">The old mode.</param>
        /// <param name="newMode">The new mode.</param>
        protected virtual void OnShowHeaderChanged(bool oldMode, bool newMode)
        {
            if (wizardHeader != null)
            {
                // The header shows only in Wizard mode, so WizardNoHeader hides it once ShowHeader
                // changes or the template is applied.
                wizardHeader.Visibility = ControlUtility.BoolToVisibility(newMode && Mode == TabControlModes.Wizard);
            }
        }

        /// <summary>
        /// Called when show steps changed.
        /// </summary>
        /// <param name="oldMode">The old mode.</param>
        /// <param name="newMode">The new mode.</param>
        protected virtual void OnShowStepsChanged(bool oldMode, bool newMode)
        {
        }

        /// <summary>
        /// Called when show cancel changed.
        /// </summary>
        /// <param name="oldValue">if set to <c>true</c> [old value].</param>
        /// <param name="newValue">if set to <c>true</c> [new value].</param>
        protected virtual void OnShowCancelChanged(bool oldValue, bool newValue)
        {
            if (cancelButton != null)
            {
                // Uses the current Buttons flags, so cancel is visible only when the flags include
                // Cancel and the new ShowCancel is true.
                cancelButton.Visibility = (GetButtonVisibility(Buttons, TabWizardButtons.Cancel) == Visibility.Visible) ? ControlUtility.BoolToVisibility(newValue) : GetButtonVisibility(Buttons, TabWizardButtons.Cancel);
            }
        }

        /// <summary>
        /// Called when Error content changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnErrorContentChanged(object oldValue, object newValue)
        {
            if (errorContent != null)
            {
                // Reads the property and not newValue; both hold the same value once the change
                // has been applied.
                errorContent.Content = ErrorContent;
            }
        }

        /// <summary>
        /// Applies the template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Get template children
            wizardHeader = GetTemplateChild<FrameworkElement>("wizardHeader", false);
            // Every part is optional; a template that leaves one out just loses that feature, with
            // no exception.
            wizardFrame = GetTemplateChild<FrameworkElement>("wizardFrame", false);
            headerPanel = GetTemplateChild<TabPanel>("headerPanel", false);
            stepOfTitle = GetTemplateChild<TextBlock>("stepOfTitle", false);
            errorContent = GetTemplateChild<ContentPresenter>("ErrorContent", false);

            cancelButton = GetTemplateChild<Button>("CancelButton", false);

            if (cancelButton != null)
            {
                // Button captions always come from the resources, overwriting any content the
                // template set.
                cancelButton.Content =  FrameworkResources.Cancel;

                // With no ButtonStyle set, the template's own button style is left in place.
                if (ButtonStyle != null)
                {
                    cancelButton.Style = ButtonStyle;
                }

                cancelButton.Command = CancelCommand;
            }

            backButton = GetTemplateChild<Button>("BackButton", false);

            if (backButton != null)
            {
                backButton.Content = FrameworkResources.Back;

                if (ButtonStyle != null)
                {
                    backButton.Style = ButtonStyle;
                }

                backButton.Command = BackCommand;
            }

            nextButton = GetTemplateChild<Button>("NextButton", false);

            if (nextButton != null)
            {
                nextButton.Content = FrameworkResources.Next;

                if (ButtonStyle != null)
                {
                    nextButton.Style = ButtonStyle;
                }

                nextButton.Command = NextCommand;
            }

            finishButton = GetTemplateChild<Button>("FinishButton", false);

            if (finishButton != null)
            {
                finishButton.Content = FrameworkResources.Finish;

                if (ButtonStyle != null)
                {
                    finishButton.Style = ButtonStyle;
                }

                finishButton.Command = FinishCommand;
            }

            // These replays run in order once all parts are found. Calling the ShowCancel and
            // ShowHeader handlers after OnModeChanged lets them narrow cancel and header
            // visibility last.
            OnButtonsChanged(Buttons, Buttons);
            OnModeChanged(Mode, Mode);        
            UpdateStepTitles();
            OnShowCancelChanged(ShowCancel, ShowCancel);
            OnShowHeaderChanged(ShowHeader, ShowHeader);
        }

        /// <summary>
        /// Called when selection changed
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // The step title is refreshed before the buttons so the header text matches the new
            // tab.
            UpdateStepTitles();
       
            int selected = SelectedIndex;

            if (backButton != null)
            {
                // Back shows on any tab after the first, even if the Buttons flags exclude Back.
                backButton.Visibility = ControlUtility.BoolToVisibility((selected > 0));
            }

            if (nextButton != null)
            {
                // Next shows before the last tab and finish only on the last; with no selection,
                // index -1, both stay hidden.
                nextButton.Visibility = ControlUtility.BoolToVisibility((selected >= 0 && selected < Items.Count - 1));
            }

            if (finishButton != null)
            {
                finishButton.Visibility = ControlUtility.BoolToVisibility((selected >= 0 && selected == Items.Count - 1));
            }
        }

        /// <summary>
        /// Called when items changed
        /// </summary>
        /// <param name="e"></param>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            // Adding or removing tabs can move the last step, so the buttons are worked out again,
            // the same way as on a selection change.
            UpdateStepTitles();
            int selected = SelectedIndex;

            if (backButton != null)
            {
                backButton.Visibility = ControlUtility.BoolToVisibility((selected > 0));
            }

            if (nextButton != null)
            {
                nextButton.Visibility = ControlUtility.BoolToVisibility((selected >= 0 && selected < Items.Count - 1));
            }

            if (finishButton != null)
            {
                finishButton.Visibility = ControlUtility.BoolToVisibility((selected >= 0 && selected == Items.Count - 1));
            }
        }

        /// <summary>
        /// Updates the step titles.
        /// </summary>
        protected virtual void UpdateStepTitles()
        {
            TabItem item = SelectedItem as TabItem;

            if (item != null)
            {
                // The header takes the tab header's text; a null header becomes an empty string.
                // With no selected tab the previous Header is kept.
                Header = (item.Header != null) ? item.Header.ToString() : String.Empty;
            }

            // When ShowSteps is false, the step text is left as it was and not cleared.
            if (stepOfTitle != null && ShowSteps)
            {
                if (item != null && Items.Count > 0)
                {
                    // The index is zero-based, so the second of five tabs reads "Step 2 of 5".
                    String stepText = String.Format("Step {0} of {1}", SelectedIndex + 1, Items.Count);
                    stepOfTitle.Text = stepText;
                }
                else
                {
                    stepOfTitle.Text = String.Empty;
                }
            }
        }

        /// <summary>
        /// Goes to state.
        /// </summary>
        /// <param name="stateName">Name of the state.</param>
        /// <param name="useTransitions">if set to <c>true</c> [use transitions].</param>
        protected void GoToState(bool useTransitions, string stateName)
        {
            // Goes to the named state on this control; if the template has no such state the call
            // makes no change.
            VisualStateManager.GoToState(this, stateName, useTransitions);
        }
    }
}
