namespace VallaNo.Infrastructure
{
    using System.Windows;
    using System.Windows.Input;
    using Prism.Interactivity;
    using Telerik.Windows.Controls;

    /// <summary>
    /// Behavior provides
    /// 
    /// Command to issue when the 
    /// Konami Code has been entered
    /// 
    /// The Konami Code for secret
    /// functionality:
    /// 
    /// UUDDLRLRBA 
    /// </summary>
    public class KonamiCommandBehavior : CommandBehaviorBase<RadRibbonWindow>
    {
        /// <summary>
        /// Keys expected in order. Comparison is against KeyUp, so each key counts when it is
        /// released.
        /// </summary>
        readonly Key[] _konamiCode = new Key[]
        { 
            Key.Up, Key.Up, Key.Down, Key.Down, Key.Left, Key.Right, Key.Left, Key.Right, Key.B, Key.A
        };

        /// <summary>
        /// Index of the next expected key. Between key events it always stays from 0 to Length - 1.
        /// </summary>
        private int _match = 0;

        /// <summary>
        /// Secret Konami Code constructor
        /// </summary>
        /// <param name="ribbonWindow">a RadRibbonWindow</param>
        public KonamiCommandBehavior(RadRibbonWindow ribbonWindow)
            : base(ribbonWindow)
        {
            // The handler is never detached, so the behaviour keeps listening as long as the
            // window exists.
            ribbonWindow.KeyUp += OnKeyUp;
        }

        /// <summary>
        /// Action performed on the OnKeyUp 
        /// event of the base RibbonWindow
        /// </summary>
        /// <param name="sender">the object calling this function</param>
        /// <param name="e">event args object</param>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // A matching key advances the index. After the last key, the index resets before the
            // command runs, so the sequence can be entered again.
            if (e.Key == _konamiCode[_match])
            {
                if (++_match >= _konamiCode.Length)
                {
                    _match = 0;
                    // Runs the Command with the parameter last pushed in through the
                    // CommandParameter attached property.
                    ExecuteCommand(base.CommandParameter);
                }
            }
            else if (_match > 0 && e.Key != _konamiCode[_match])
            {
                // The mismatching key is not re-tested as a new start. After Up, Up, Up the index
                // is zero, so two more Ups are needed before Down.
                _match = 0;
            }
        }
    }

    /// <summary>
    /// Static class that
    /// exposes Attached
    /// Dependency Properties for the
    /// RibbonWindow
    /// <item>Command</item>
    /// <item>CommandParameter</item>
    /// </summary>
    public class KonamiCode
    {
        /// <summary>
        /// This property is attached to the RadRibbonWindow
        /// that will execute the Konami Code command
        /// Dependency Property
        /// </summary>
        private static readonly DependencyProperty SelectedCommandBehaviorProperty =
        DependencyProperty.RegisterAttached("SelectedCommandBehavior", typeof(KonamiCommandBehavior), typeof(KonamiCode), null);


        /// <summary>
        /// This attachable Dependency Property
        /// is used to execute a command when the 
        /// Konami Code has been entered.
        /// Usage:
        /// <Telerik:RadRibbonWindow
        ///    Title="Konami Code" 
        ///    WindowStartupLocation="CenterScreen"
        ///    ResizeMode="CanResize"
        ///     Height="400" 
        ///     Width="700"
        ///     ... other Window stuffs ...
        ///     Infrastructure:KonamiCode.Command="{Binding KonamiCodeEnteredCommand}">
        /// </Telerik:RadRibbonWindow>
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(KonamiCode), 
                                                new PropertyMetadata(OnSetCommandCallback));

        /// <summary>
        /// Command Call-back for us when we execute
        /// </summary>
        /// <param name="dependencyObject">the object calling this function</param>
        /// <param name="e">event args object</param>
        private static void OnSetCommandCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Only a RadRibbonWindow gets a behaviour. On any other element the value is stored
            // but has no effect.
            RadRibbonWindow window = dependencyObject as RadRibbonWindow;

            if (window != null)
            {
                // Reuses the behaviour already stored on the window. Whichever of Command and
                // CommandParameter is set first, both then share one instance and one KeyUp
                // handler.
                KonamiCommandBehavior behavior = GetOrCreateBehavior(window);
                behavior.Command = e.NewValue as ICommand;
            }
        }

        /// <summary>
        /// Helper method to get the 
        /// attached Command as an ICommand
        /// </summary>
        /// <param name="window">the calling window</param>
        /// <returns>The ICommand command attached to
        /// the window for command execution</returns>
        public static ICommand GetCommand(RadRibbonWindow window)
        {
            return window.GetValue(CommandProperty) as ICommand;
        }

        /// <summary>
        /// Helper method for setting the 
        /// attached Command (ICommand) 
        /// </summary>
        /// <param name="window">the calling window</param>
        /// <param name="command">the Command (ICommand) to attach for execution</param>
        public static void SetCommand(RadRibbonWindow window, ICommand command)
        {
            window.SetValue(CommandProperty, command);
        }

        /// <summary>
        /// Attachable Dependency Property
        /// to hold the parameter for the
        /// executing Command
        /// Usage xml:
        /// <Telerik:RadRibbonWindow
        ///     Title="Konami Code" 
        ///     WindowStartupLocation="CenterScreen"
        ///     ResizeMode="CanResize"
        ///     Height="400" 
        ///     Width="700"
        ///    Infrastructure:KonamiCode.CommandParameter="{Binding SelectedItem, Mode=OneWay, RelativeSource={RelativeSource FindAncestor, AncestorType={x:Type Telerik:RadRibbonWindow}}}"
        /// </Telerik:RadRibbonWindow>
        /// each time the SelectedItem changes, then
        /// the new value will be pushed from our window 
        /// into this Dependency Property, which will then
        /// call ExecuteCommand() of the CommandBehaviorBase
        /// which automagically gets the new value attached
        /// to this property (SelectedItem) here and passes 
        /// it as the args object to the Command associated
        /// the view model attached to the Behavior
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(KonamiCode),
                                                new PropertyMetadata(OnSetCommandParameterCallback));

        /// <summary>
        /// Call back for the CommandParameter
        /// </summary>
        /// <param name="dependencyObject"></param>
        /// <param name="e"></param>
        private static void OnSetCommandParameterCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            RadRibbonWindow window = dependencyObject as RadRibbonWindow;
            if (window != null)
            {
                KonamiCommandBehavior behavior = GetOrCreateBehavior(window);
                // Stored on the behaviour and used only when the sequence completes, not when the
                // value changes.
                behavior.CommandParameter = e.NewValue;
            }
        }

        /// <summary>
        /// Helper method to get the 
        /// CommandParameter attached
        /// </summary>
        /// <param name="menuItem"></param>
        /// <returns>The CommandParameter</returns>
        public static object GetCommandParameter(RadRibbonWindow menuItem)
        {
            return menuItem.GetValue(CommandParameterProperty);
        }

        /// <summary>
        /// Static Helper method to set the 
        /// CommandParameter for the command
        /// </summary>
        /// <param name="menuItem">the calling element</param>
        /// <param name="parameter">the parameter to attach</param>
        public static void SetCommandParameter(RadRibbonWindow menuItem, object parameter)
        {
            menuItem.SetValue(CommandParameterProperty, parameter);
        }

        /// <summary>
        /// GetOrCreateBehavior: gets the
        /// SelectedCommandBehavior or creates
        /// a new one
        /// </summary>
        /// <param name="window">the RadRibbonWindow</param>
        /// <returns></returns>
        private static KonamiCommandBehavior GetOrCreateBehavior(RadRibbonWindow window)
        {
            // The behaviour lives in a private attached property, so at most one is created per
            // window. It is stored at once, so a later callback finds it instead of adding a
            // second handler.
            KonamiCommandBehavior behavior =
                window.GetValue(SelectedCommandBehaviorProperty) as KonamiCommandBehavior;
            if (behavior == null)
            {
                behavior = new KonamiCommandBehavior(window);
                window.SetValue(SelectedCommandBehaviorProperty, behavior);
            }

            return behavior;
        }
    }
}
