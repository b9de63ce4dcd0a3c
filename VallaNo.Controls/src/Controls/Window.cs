/*
 * Implements a borderless, transparent WPF window that draws its own chrome from template parts
 * found in OnApplyTemplate. Title bar buttons, commands and double-clicks on the frame change
 * WindowState. OnStateChanged then swaps the margin, the corner radius and which of the maximize
 * and restore buttons is visible. Edge resizing in the Normal state is handled by a SizingFrame
 * fed from the mouse overrides. A native message hook adjusts the maximized size and position per
 * monitor. Property change notifications are raised on the dispatcher thread, and security and
 * broadcast registrations follow the Loaded and Unloaded events.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

using VallaNo.ComponentModel;
using VallaNo.Windows.Input;
using VallaNo.Reflection;
using VallaNo.Windows.Security;
using VallaNo.Win32;

namespace VallaNo.Windows.Controls
{
    public class Window :
        System.Windows.Window,
        IDisposable,
        System.ComponentModel.INotifyPropertyChanged,
        IObjectReceiver
    {
        /// <summary>
        /// Created on first access by the matching command properties, which then return the same
        /// instance.
        /// </summary>
        private DelegateCommand _CloseCommand;
        private DelegateCommand _MaxRestoreCommand;
        private DelegateCommand _MinimizeCommand;

        /// <summary>
        /// Template parts. Each one stays null when the template lacks it, so every use is
        /// null-checked.
        /// </summary>
        private Button _MinButton;
        private Button _RestoreButton;
        private Button _MaxButton;
        private Button _CloseButton;
        private Border _WindowBorder;
        private FrameworkElement _Frame;
        private FrameworkElement _GadgetContainer;

        /// <summary>
        /// Decides resize hit zones and the cursor, and performs the resize while the left button
        /// is held. It is only fed in the Normal state.
        /// </summary>
        private SizingFrame sizingFrame;
        /// <summary>
        /// Time of the previous frame press, used to detect a double-click.
        /// </summary>
        private DateTime? lastMouseDown;
        /// <summary>
        /// Frame press position while maximized. OnFrameMouseDown sets it and OnFrameMouseMove
        /// consumes or clears it.
        /// </summary>
        private Point? maximizedPressPoint;

        private TextBlock _FrameTitle;

        /// <summary>
        /// Copied into CornerRadius whenever the window leaves the Maximized state. CornerRadius
        /// itself is forced to 0 while maximized.
        /// </summary>
        public static readonly DependencyProperty NormalCornerRadiusProperty = RegisterProperty<CornerRadius, Window>("NormalCornerRadius", new CornerRadius(0D));
        public static readonly DependencyProperty CornerRadiusProperty = RegisterProperty<CornerRadius, Window>("CornerRadius", new CornerRadius(0D));
        public static readonly DependencyProperty FrameContentProperty = RegisterProperty<object, Window>("FrameContent", null);
        public static readonly DependencyProperty GadgetVisibilityProperty = RegisterProperty<Visibility, Window>("GadgetVisibilityProperty", Visibility.Visible);
        public static readonly DependencyProperty CanMinimizeProperty = RegisterProperty<bool, Window>("CanMinimize", true);

        protected CornerRadius cornerRadius;

        /// <summary>
        /// AllowsTransparency must go with WindowStyle.None, and both have to be set before the
        /// window is shown, so they are set here. The sizing frame gets a 24-unit band on each
        /// edge.
        /// </summary>
        public Window()
        {
            DefaultStyleKey = typeof(Window);
            AllowsTransparency = true;
            WindowStyle = WindowStyle.None;
            SourceInitialized += new EventHandler(OnSourceInitialized);
            Loaded += OnWindowLoaded;
            Unloaded += OnWindowUnloaded;
            sizingFrame = new SizingFrame(this, new Thickness(24));
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Uses the same margins as OnStateChanged: 16 in the Normal state and 0 otherwise.
            Margin = new Thickness(WindowState == WindowState.Normal ? 16.0D : 0D);
            OnLoaded();
        }


        private void OnWindowUnloaded(object sender, RoutedEventArgs e)
        {
            OnUnloaded();
        }

        protected virtual void OnLoaded()
        {
            // Subscribed on load and removed again in OnUnloaded, so handlers do not pile up
            // across load and unload cycles.
            SecurityManager.Default.AuthenticationChanged += OnAuthenticationChanged;
        }

        protected virtual void OnUnloaded()
        {
            BroadcastService.RemoveReceiver(this);
            SecurityManager.Default.AuthenticationChanged -= OnAuthenticationChanged;
        }

        /// <summary>
        /// With required set to true, a missing part or a part of the wrong type throws
        /// FrameworkException. With it set to false, both cases simply return null.
        /// </summary>
        public T GetTemplateChild<T>(string name, bool required) where T : DependencyObject
        {
            T templateChild = default(T);
            DependencyObject node = base.GetTemplateChild(name);
            if (required)
            {
                if (node == null)
                    throw new FrameworkException(FrameworkResources.ERROR_TEMPLATE_ELEMENT_NOT_FOUND_FMT,
                        new object[2]
                    {
            name,
            this.GetType().Name
                    });
                templateChild = node as T;
                if (templateChild == null)
                    throw new FrameworkException(FrameworkResources.ERROR_TEMPLATE_ELEMENT_NOT_OF_TYPE_FMT,
                        new object[3]
                    {
            name,
            this.GetType().Name,
            typeof (T).Name
                    });
            }
            else
                templateChild = node as T;
            return templateChild;
        }

        /// <summary>
        /// Any exception is swallowed and false is returned. When the lookup throws, instance keeps
        /// whatever value it had on entry.
        /// </summary>
        public bool TryGetTemplateChild<T>(string name, ref T instance) where T : DependencyObject
        {
            bool success = false;
            try
            {
                instance = this.GetTemplateChild<T>(name, true);
                success = instance != null;
            }
            catch (Exception)
            {
            }
            return success;
        }

        protected static DependencyProperty RegisterProperty<T, OwnerType>(
            string name,
            T defaultValue,
            PropertyChangedCallback changeHandler)
        {
            return DependencyProperty.Register(name, typeof(T), typeof(OwnerType), new PropertyMetadata(defaultValue, changeHandler));
        }

        /// <summary>
        /// Properties registered through this overload send their changes to
        /// OnHandleDependencyPropertyChanged.
        /// </summary>
        protected static DependencyProperty RegisterProperty<T, OwnerType>(string name, T defaultValue)
        {
            return RegisterProperty<T, OwnerType>(name, defaultValue, OnHandleDependencyPropertyChanged);
        }

        /// <summary>
        /// Sends GadgetVisibility and Title changes to their own hooks and every other change to
        /// OnDependencyPropertyChanged. Objects that are not a Window are ignored.
        /// </summary>
        private static void OnHandleDependencyPropertyChanged(
            DependencyObject obj,
            DependencyPropertyChangedEventArgs e)
        {
            if (obj is Window)
            {
                Window window = (Window)obj;
                if (e.Property == GadgetVisibilityProperty)
                {
                    window.OnGadgetVisibilityChanged((Visibility)e.OldValue, (Visibility)e.NewValue);
                    return;
                }
                if (e.Property == TitleProperty)
                {
                    window.OnTitleChanged((string)e.OldValue, (string)e.NewValue);
                    return;
                }
                window.OnDependencyPropertyChanged(e);
            }
        }

        protected virtual void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Does nothing until the template supplies FrameTitle, which is why OnApplyTemplate
        /// replays the current title. A null title is shown as an empty string.
        /// </summary>
        protected virtual void OnTitleChanged(string oldValue, string newValue)
        {
            if (_FrameTitle == null)
                return;
            _FrameTitle.Text = string.IsNullOrEmpty(newValue) ? string.Empty : newValue;
        }

        protected virtual void OnAuthenticationChanged(object sender, SessionEventArgs e)
        {
        }

        public bool IsAuthenticated => SecurityManager.Default.IsAuthenticated;

        /// <summary>
        /// The HWND only exists from SourceInitialized onwards, so the message hook cannot be added
        /// earlier, for example in the constructor.
        /// </summary>
        private void OnSourceInitialized(object sender, EventArgs e)
        {
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WindowProc);
        }

        public CornerRadius NormalCornerRadius
        {
            get
            {
                return (CornerRadius)GetValue(NormalCornerRadiusProperty);
            }

            set
            {
                SetValue(NormalCornerRadiusProperty, value);
            }
        }

        public CornerRadius CornerRadius
        {
            get
            {
                return (CornerRadius)GetValue(CornerRadiusProperty);
            }

            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }

        public object FrameContent
        {
            get
            {
                return GetValue(FrameContentProperty);
            }

            set
            {
                SetValue(FrameContentProperty, value);
            }
        }

        public Visibility GadgetVisibility
        {
            get
            {
                return (Visibility)GetValue(GadgetVisibilityProperty);
            }

            set
            {
                SetValue(GadgetVisibilityProperty, value);
            }
        }

        public bool CanMinimize
        {
            get
            {
                return (bool)GetValue(CanMinimizeProperty);
            }

            set
            {
                SetValue(CanMinimizeProperty, value);
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                var closeCommand = _CloseCommand;
                if (closeCommand == null)
                {
                    closeCommand = new DelegateCommand(OnExecuteClose);
                    _CloseCommand = closeCommand;
                }
                return closeCommand;
            }
        }

        public ICommand MaxRestoreCommand
        {
            get
            {
                var maxRestoreCommand = _MaxRestoreCommand;
                if (maxRestoreCommand == null)
                {
                    maxRestoreCommand = new DelegateCommand(OnExecuteMaxRestore);
                    _MaxRestoreCommand = maxRestoreCommand;
                }
                return maxRestoreCommand;
            }
        }

        public ICommand MinimizeCommand
        {
            get
            {
                var minimizeCommand = _MinimizeCommand;
                if (minimizeCommand == null)
                {
                    minimizeCommand = new DelegateCommand(OnExecuteMinimize);
                    _MinimizeCommand = minimizeCommand;
                }
                return minimizeCommand;
            }
        }

        /// <summary>
        /// Every part is optional. Property changes made before the template was applied found null
        /// fields, so the calls at the end push the current title, state, resize mode and gadget
        /// visibility onto the new parts.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _GadgetContainer = GetTemplateChild("GadgetContainer") as FrameworkElement;
            _FrameTitle = GetTemplateChild("FrameTitle") as TextBlock;
            _WindowBorder = GetTemplateChild("WindowFrame") as Border;
            _Frame = GetTemplateChild("Frame") as FrameworkElement;
            if (_Frame != null)
            {
                _Frame.MouseLeftButtonDown += OnFrameMouseDown;
                _Frame.MouseMove += OnFrameMouseMove;
            }

            _MinButton = GetTemplateChild("MinButton") as Button;
            if (_MinButton != null)
            {
                ToolTipService.SetToolTip(_MinButton, FrameworkResources.Minimize);
                _MinButton.Click += OnMinimize;
            }

            _RestoreButton = GetTemplateChild("RestoreButton") as Button;
            if (_RestoreButton != null)
            {
                ToolTipService.SetToolTip(_RestoreButton, FrameworkResources.Restore);
                _RestoreButton.Click += OnRestore;
            }

            _MaxButton = GetTemplateChild("MaxButton") as Button;
            if (_MaxButton != null)
            {
                ToolTipService.SetToolTip(_MaxButton, FrameworkResources.Maximize);
                _MaxButton.Click += OnMaximize;
            }

            _CloseButton = GetTemplateChild("CloseButton") as Button;
            if (_CloseButton != null)
            {
                ToolTipService.SetToolTip(_CloseButton, FrameworkResources.Close);
                _CloseButton.Click += OnClose;
            }

            if (WindowState == WindowState.Maximized)
                CornerRadius = new CornerRadius(0D);

            OnTitleChanged(Title, Title);
            SyncMaxRestoreButtons();
            OnResizeModeChanged();
            OnGadgetVisibilityChanged(GadgetVisibility, GadgetVisibility);
        }

        /// <summary>
        /// When the template has no gadget container, only the close button follows
        /// GadgetVisibility.
        /// </summary>
        protected virtual void OnGadgetVisibilityChanged(Visibility oldValue, Visibility newValue)
        {
            if (_GadgetContainer != null)
                _GadgetContainer.Visibility = newValue;
            else if (_CloseButton != null)
                _CloseButton.Visibility = newValue;
        }

        /// <summary>
        /// The minimize button follows CanMinimize. Maximize and restore are hidden under NoResize,
        /// and SyncMaxRestoreButtons then decides which of the two to show.
        /// </summary>
        protected virtual void OnResizeModeChanged()
        {
            if (_MinButton != null)
                _MinButton.Visibility = ControlUtility.BoolToVisibility(CanMinimize);

            if (_RestoreButton != null)
                _RestoreButton.Visibility = ResizeMode != ResizeMode.NoResize ? Visibility.Visible : Visibility.Collapsed;

            _MaxButton = GetTemplateChild("MaxButton") as Button;
            if (_MaxButton != null)
                _MaxButton.Visibility = ResizeMode != ResizeMode.NoResize ? Visibility.Visible : Visibility.Collapsed;

            SyncMaxRestoreButtons();
        }

        /// <summary>
        /// The steps run in a set order. Presses are ignored while a resize is in progress. For
        /// resizable windows, a press within 0.25 seconds of the previous one toggles maximize: for
        /// example, presses 0.2 seconds apart flip the state and stop there. Presses in the top
        /// sizing band fall through to the resize logic. A maximized window only records the point.
        /// Otherwise the window is dragged.
        /// </summary>
        private void OnFrameMouseDown(object sender, MouseButtonEventArgs e)
        {

            if (this.sizingFrame.IsTracking)
                return;

            if (this.ResizeMode == ResizeMode.CanResize || this.ResizeMode == ResizeMode.CanResizeWithGrip)
            {
                DateTime now = DateTime.Now;
                bool isDoubleClick = this.lastMouseDown.HasValue && now - this.lastMouseDown.Value <= TimeSpan.FromSeconds(0.25);
                this.lastMouseDown = new DateTime?(DateTime.Now);
                if (isDoubleClick)
                {
                    this.WindowState = this.WindowState != WindowState.Maximized ? WindowState.Maximized : WindowState.Normal;
                    return;
                }
            }
            Point position = e.GetPosition(this);
            if (position.Y <= this.sizingFrame.Margin.Top)
                return;
            if (this.WindowState == WindowState.Maximized)
            {
                // A maximized window is only restored once the pointer actually drags; see
                // OnFrameMouseMove.
                this.maximizedPressPoint = position;
                return;
            }
            this.DragMove();
        }

        /// <summary>
        /// A recorded press is dropped once the button is released or the window is no longer
        /// maximized. Movement below the system drag thresholds on both axes is ignored, so a
        /// simple click does not restore the window.
        /// </summary>
        private void OnFrameMouseMove(object sender, MouseEventArgs e)
        {
            if (!this.maximizedPressPoint.HasValue)
                return;
            Point start = this.maximizedPressPoint.Value;
            if (e.LeftButton != MouseButtonState.Pressed || this.WindowState != WindowState.Maximized)
            {
                this.maximizedPressPoint = null;
                return;
            }
            Point position = e.GetPosition(this);
            if (Math.Abs(position.X - start.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(position.Y - start.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            this.maximizedPressPoint = null;
            // Dragging a maximized window restores it to its previous size and places it so the
            // pointer keeps the same relative spot across the frame.
            Point screen = this.PointToScreen(position);
            // PointToScreen returns device pixels, while Left and Top are in device-independent
            // units. The point is converted through TransformFromDevice when a presentation source
            // exists.
            PresentationSource source = PresentationSource.FromVisual(this);
            if (source != null && source.CompositionTarget != null)
                screen = source.CompositionTarget.TransformFromDevice.Transform(screen);
            // Example: pointer at X 960 in a 1920-wide maximized window gives a ratio of 0.5. With
            // a restore width of 800, Left becomes screen X minus 400, so the pointer stays
            // mid-frame. An empty RestoreBounds yields width 0, which puts the left edge at the
            // pointer.
            double ratio = this.ActualWidth > 0 ? position.X / this.ActualWidth : 0.5;
            double restoreWidth = this.RestoreBounds.IsEmpty ? 0D : this.RestoreBounds.Width;
            this.WindowState = WindowState.Normal;
            this.Left = screen.X - restoreWidth * ratio;
            this.Top = screen.Y - position.Y;
            // DragMove throws unless the left button is down, and the check above ensures that it
            // is.
            this.DragMove();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnExecuteClose(object context)
        {
            Close();
        }

        /// <summary>
        /// After each state change, the margin is 16 and the radius is NormalCornerRadius, except
        /// in the Maximized state, where both are 0.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            SyncMaxRestoreButtons();
            base.OnStateChanged(e);

            if (WindowState != WindowState.Maximized)
            {
                Margin = new Thickness(16.0);
                CornerRadius = NormalCornerRadius;
                
            }
            else
            {
                Margin = new Thickness(0.0);
                CornerRadius = new CornerRadius(0.0);
            }
        }

        /// <summary>
        /// For resizable windows exactly one of maximize and restore is visible, chosen by the
        /// current state. Under NoResize both are hidden.
        /// </summary>
        private void SyncMaxRestoreButtons()
        {
            if (this.ResizeMode != ResizeMode.NoResize)
            {
                if (_MaxButton != null)
                    _MaxButton.Visibility = this.WindowState == WindowState.Maximized ? Visibility.Collapsed : Visibility.Visible;
                if (_RestoreButton != null)
                {
                    this._RestoreButton.Visibility = this.WindowState != WindowState.Maximized ? Visibility.Collapsed : Visibility.Visible;
                }
            }
            else
            {
                if (_RestoreButton != null)
                    _RestoreButton.Visibility = Visibility.Collapsed;
                if (_MaxButton != null)
                    _MaxButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The margin is also set here directly, before OnStateChanged applies it.
        /// </summary>
        private void OnExecuteMaxRestore(object context)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
                Margin = new Thickness(16.0);
            }
            else
            {
                WindowState = WindowState.Maximized;
                Margin = new Thickness(0.0);
            }
        }

        private void OnRestore(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Normal;
            Margin = new Thickness(16.0);
        }

        private void OnMaximize(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Maximized;
            Margin = new Thickness(0.0);
        }

        private void OnMinimize(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void OnExecuteMinimize(object context)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Only message 36 is handled, and it is marked handled. The return value is always zero.
        /// </summary>
        private static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == 36)
            {
                WmGetMinMaxInfo(hwnd, lParam);
                handled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Adjusts the maximized position and size from the work area of the monitor nearest the
        /// window. Example: a work area from 0,0 to 1920,1040 on a monitor starting at 0,0 gives a
        /// position of -4,-4 and a size of 1924 by 1044. When no monitor is found, the structure is
        /// written back unchanged.
        /// </summary>
        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            MINMAXINFO structure = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
            int defaultToNearest = 2;
            IntPtr monitorContainingWindow = WindowsApi.MonitorFromWindow(hwnd, defaultToNearest);
            if (monitorContainingWindow != IntPtr.Zero)
            {
                MONITORINFO lpmi = new MONITORINFO();
                WindowsApi.GetMonitorInfo(monitorContainingWindow, lpmi);
                RECT rcWork = lpmi.rcWork;
                RECT rcMonitor = lpmi.rcMonitor;
                structure.ptMaxPosition.x = Math.Abs(rcWork.left - rcMonitor.left) - 4;
                structure.ptMaxPosition.y = Math.Abs(rcWork.top - rcMonitor.top) - 4;
                structure.ptMaxSize.x = Math.Abs(rcWork.right - rcWork.left) + 4;
                structure.ptMaxSize.y = Math.Abs(rcWork.bottom - rcWork.top) + 4;
            }
            Marshal.StructureToPtr(structure, lParam, true);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // The exact Dialog type is excluded, but subclasses of Dialog still get the sizing
            // behaviour.
            if (this.WindowState != WindowState.Normal || this.GetType() == typeof(Dialog))
                return;
            // While a resize is tracked, moves resize the window. Otherwise they only update the
            // cursor for the hit zone under the pointer.
            if (this.sizingFrame.IsTracking && (this.ResizeMode == ResizeMode.CanResizeWithGrip || this.ResizeMode == ResizeMode.CanResize))
                this.sizingFrame.TrackDrag(e);
            else
                this.Cursor = this.sizingFrame.GetCursor(new Size(this.ActualWidth, this.ActualHeight), e.GetPosition(this));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (this.WindowState != WindowState.Normal || this.GetType() == typeof(Dialog) || this.ResizeMode != ResizeMode.CanResizeWithGrip && this.ResizeMode != ResizeMode.CanResize)
                return;
            SizingFlags sizingFlags = this.sizingFrame.GetSizingFlags(new Size(this.ActualWidth, this.ActualHeight), e.GetPosition(this));
            if (sizingFlags == SizingFlags.None)
                return;
            // Capturing the mouse keeps move and up events coming while the pointer leaves the
            // window during a resize.
            this.CaptureMouse();
            this.sizingFrame.BeginTracking(sizingFlags, e);
        }

        /// <summary>
        /// Ends only a resize that was started in OnMouseLeftButtonDown, and releases the capture
        /// taken there.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!this.sizingFrame.IsTracking)
                return;
            this.ReleaseMouseCapture();
            this.sizingFrame.EndTracking(e);
        }

        /// <summary>
        /// Only leaves the BroadcastService. The security subscription is removed separately in
        /// OnUnloaded.
        /// </summary>
        public virtual void Dispose()
        {
            BroadcastService.RemoveReceiver(this);
        }

        public virtual void OnObjectReceived(string context, object data)
        {
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True when called off the window's dispatcher thread.
        /// </summary>
        protected bool RequiresInvoke
        {
            get
            {
                return this.Dispatcher.Thread.ManagedThreadId != System.Threading.Thread.CurrentThread.ManagedThreadId;
            }
        }

        private delegate void PropertyChangedDelegate(string propertyName);

        /// <summary>
        /// Calls from other threads are queued with BeginInvoke and return before handlers run. On
        /// the UI thread the event is raised directly, if anyone subscribes.
        /// </summary>
        protected virtual void RaisePropertyChanged(string name)
        {
            if (this.RequiresInvoke)
            {
                this.Dispatcher.BeginInvoke(new PropertyChangedDelegate(this.RaisePropertyChanged), new object[]
                {
          name
                });
            }
            else
            {
                if (this.PropertyChanged == null)
                    return;
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// A null array throws, with the parameter reported as propertyNames. Each name is raised
        /// in array order.
        /// </summary>
        protected void RaisePropertyChanged(params string[] names)
        {
            if (names == null)
                throw new ArgumentNullException("propertyNames");
            foreach (string name in names)
                this.RaisePropertyChanged(name);
        }

        /// <summary>
        /// The property name is taken from an expression such as () =&gt; Title, so the name string
        /// is not written by hand.
        /// </summary>
        protected void RaisePropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> property)
        {
            this.RaisePropertyChanged(ReflectionUtility.ExtractPropertyName<T>(property));
        }
    }
}
