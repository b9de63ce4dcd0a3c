/*
 * Shows text that turns into an editable text box on click, click-and-hold or double-click,
 * depending on ActivationMethod. Activation takes a snapshot of the text and focuses the Editor
 * box. Return commits, while Escape or losing focus cancels. A commit with a RenameCommand builds
 * an EditableLabelEventArgs, lets the command accept or change the new text, then runs
 * CompleteCommand. Without a RenameCommand, the box text is taken as it is. Click-and-hold uses a
 * thread-pool timer that polls the time since mouse-down and marshals activation back to the
 * dispatcher.
 */
using System.Windows;
using System.Windows.Controls;
using VallaNo.Windows.Input;
using System;
using System.Windows.Input;
using System.Threading;

namespace VallaNo.Windows.Controls
{
   public class EditableLabel : Control
   {
      private TextBox textBox;
      /// <summary>
      /// Text at the moment of activation, passed to RenameCommand as CurrentText.
      /// </summary>
      private string previousText = string.Empty;
      /// <summary>
      /// Written on mouse-down on the UI thread and read by OnLingerTick on a timer thread.
      /// </summary>
      private DateTime mouseDownTime;
      private Timer lingerTimer;

      public static readonly DependencyProperty TextProperty = RegisterProperty<string, EditableLabel>(nameof(Text), string.Empty);
      public static readonly DependencyProperty RenameCommandProperty = RegisterProperty<ICommand, EditableLabel>(nameof(RenameCommand), null);
      public static readonly DependencyProperty CompleteCommandProperty = RegisterProperty<ICommand, EditableLabel>(nameof(CompleteCommand), null);
      public static readonly DependencyProperty IsActiveProperty = RegisterProperty<bool, EditableLabel>(nameof(IsActive), false);
      public static readonly DependencyProperty ActivationMethodProperty = RegisterProperty<EditActivationMethods, EditableLabel>(nameof(ActivationMethod), EditActivationMethods.ClickAndLinger);

      public EditableLabel()
      {
         DefaultStyleKey = typeof(EditableLabel);
      }

      public string Text
      {
         get { return (string)GetValue(TextProperty); }
         // Null becomes empty only through this setter; bindings and direct SetValue calls store
         // the value as given.
         set { SetValue(TextProperty, (string.IsNullOrEmpty(value)) ? string.Empty : value); }
      }

      public ICommand RenameCommand
      {
         get { return (ICommand)GetValue(RenameCommandProperty); }
         set { SetValue(RenameCommandProperty, value); }
      }

      public ICommand CompleteCommand
      {
         get { return (ICommand)GetValue(CompleteCommandProperty); }
         set { SetValue(CompleteCommandProperty, value); }
      }

      public bool IsActive
      {
         get { return (bool)GetValue(IsActiveProperty); }
         set
         {
            SetValue(IsActiveProperty, value);

            // Deactivating through this setter also drops keyboard focus from whichever element
            // holds it.
            if (!value)
            {
               Keyboard.ClearFocus();
            }
         }
      }

      public EditActivationMethods ActivationMethod
      {
         get { return (EditActivationMethods)GetValue(ActivationMethodProperty); }
         set { SetValue(ActivationMethodProperty, value); }
      }

      protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
      {
         base.OnDependencyPropertyChanged(e);

         if (e.Property == IsActiveProperty)
         {
            OnIsActiveChanged((bool)e.OldValue, (bool)e.NewValue);
         }
      }

      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();

         textBox = this.GetTemplateChild<TextBox>("Editor", true);
         textBox.LostFocus += OnTextLostFocus;
         textBox.GotFocus += OnTextGotFocus;
         textBox.KeyDown += OnTextKeyDown;
      }

      private void OnTextGotFocus(object sender, RoutedEventArgs e)
      {
         if (textBox != null)
         {
            textBox.SelectAll();
         }
      }

      private void OnTextKeyDown(object sender, KeyEventArgs e)
      {
         if (e.Key == Key.Return)
         {
            CommitEdit();
         }
         else if (e.Key == Key.Escape)
         {
            CancelEdit();
         }
      }

      private void OnTextLostFocus(object sender, RoutedEventArgs e)
      {
         CancelEdit();
      }

      protected virtual void OnIsActiveChanged(bool oldValue, bool newValue)
      {
         // The visual state follows IsActive in both directions, but only the change to true
         // starts an edit. Activate sets IsActive to true again, which no longer changes the
         // value.
         GoToState(true, newValue ? "Active" : "Inactive");

         if (newValue)
         {
            Activate();
         }
      }

      public void Activate()
      {
         // The snapshot is taken before the flag flips, so CurrentText reflects the text shown
         // when editing began.
         previousText = Text;

         IsActive = true;

         if (textBox != null)
         {
            textBox.Visibility = ControlUtility.BoolToVisibility(IsActive);

            textBox.Focus();
            textBox.SelectAll();
         }
      }

      public void CancelEdit()
      {
         if (textBox != null)
         {
            textBox.Visibility = Visibility.Collapsed;
         }

         IsActive = false;
      }

      public void CommitEdit()
      {
         if (textBox == null)
         {
            CancelEdit();
            return;
         }

         // An empty editor is treated as a cancel before any command runs.
         if (string.IsNullOrEmpty(textBox.Text))
         {
            CancelEdit();
            return;
         }

         if (RenameCommand != null)
         {
            EditableLabelEventArgs args = new EditableLabelEventArgs
            {
               CurrentText = previousText,
               NewText = textBox.Text,
               Source = this
            };

            // If CanExecute is false or the command sets AcceptEdit to false, nothing changes: the
            // editor stays visible and active, and the user can keep typing. Example: a handler
            // that rejects a duplicate name leaves the box open.
            if (RenameCommand.CanExecute(args))
            {
               RenameCommand.Execute(args);

               if (args.AcceptEdit)
               {
                  // The handler may rewrite NewText; a null or empty result becomes an empty Text.
                  Text = (string.IsNullOrEmpty(args.NewText)) ? string.Empty : args.NewText;

                  IsActive = false;

                  textBox.Visibility = Visibility.Collapsed;

                  // CompleteCommand sees the same args after Text has been updated.
                  if (CompleteCommand != null && CompleteCommand.CanExecute(args) == true)
                  {
                     CompleteCommand.Execute(args);
                  }
               }
            }
         }
         else
         {
            textBox.Visibility = Visibility.Collapsed;
            Text = textBox.Text;
            IsActive = false;
         }
      }

      private void EnableTimer(bool enable = true)
      {
         if (lingerTimer == null)
         {
            lingerTimer = new Timer(OnLingerTick);
         }

         if (enable)
         {
            // Polls every 0.1 s after an initial 0.1 s delay. Activation therefore lands on the
            // first tick after the hold exceeds ClickAndLingerTime, up to about 0.1 s late.
            lingerTimer.Change(TimeSpan.FromSeconds(0.1), TimeSpan.FromSeconds(0.1));
         }
         else
         {
            // -1 is Timeout.Infinite for both the due time and the period, which stops the
            // callbacks.
            lingerTimer.Change(-1, -1);
         }
      }

      protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
      {
         base.OnMouseLeftButtonDown(e);

         if (!IsActive)
         {
            if (ActivationMethod == EditActivationMethods.Click)
            {
               Activate();
            }
            else if (ActivationMethod == EditActivationMethods.ClickAndLinger)
            {
               mouseDownTime = DateTime.UtcNow;

               // With capture, the matching button-up that stops the timer arrives here even if
               // the pointer has left the control. The timer starts only when capture succeeds.
               if (CaptureMouse())
               {
                  EnableTimer(true);
               }
            }
         }
      }

      /// <summary>
      /// Runs on a thread-pool thread, so only the time check happens here. Touching the control
      /// needs Dispatcher.Invoke, which blocks this thread until activation finishes.
      /// </summary>
      private void OnLingerTick(object context)
      {
         TimeSpan ts = DateTime.UtcNow - mouseDownTime;

         if (ts > ControlBehaviorals.ClickAndLingerTime)
         {
            Dispatcher.Invoke(new Action(() =>
               {
                  EnableTimer(false);

                  lingerTimer.Change(-1, -1);

                  Activate();
               }));
         }
      }

      protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
      {
         base.OnMouseLeftButtonUp(e);

         // Releasing before the threshold stops the timer, so no activation follows a short click.
         // This also runs while the label is already active.
         if (ActivationMethod == EditActivationMethods.ClickAndLinger)
         {
            EnableTimer(false);

            ReleaseMouseCapture();
         }
      }

      protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
      {
         base.OnMouseDoubleClick(e);

         if (ActivationMethod == EditActivationMethods.DoubleClick)
         {
            Activate();
         }
      }
   }
}
