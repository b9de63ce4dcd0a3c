/*
 * Shows a modal window whose template buttons run commands and report the result through
 * ModalService. Activate stores the context and looks for submit and cancel commands in three
 * places: on the context itself, on its content's view model, or on properties marked with
 * ModalContextCommandAttribute. It then blocks in ShowDialog. A submit click runs ValidateCommand
 * and then SubmitCommand, each with a fresh DialogEventArgs, and the dialog closes only if neither
 * sets Cancel. A cancel click runs CancelCommand and closes the dialog. The click handlers and
 * Activate share the completionReported flag, which tells the window-closed path whether a click
 * has already reported.
 */
using System.Windows;
using System.Windows.Input;
using VallaNo.Windows.Data;
using System.Reflection;
using VallaNo.Reflection;
using VallaNo.Windows.Input;

namespace VallaNo.Windows.Controls
{
   /// <summary>
   /// Modal window whose OK/Cancel buttons run view-model commands. A dialog opened through
   /// Activate reports its outcome to ModalService once.
   /// </summary>
   public class Dialog : Window, IModalPresenter
   {
      /// <summary>
      /// Every property below shares OnDependencyPropertyChanged, but it forwards changes only for
      /// SubmitContent, CancelContent, ButtonVisibility and CanCancel. The command and DataItem
      /// values are read only when a button is clicked.
      /// </summary>
      public static readonly DependencyProperty SubmitCommandProperty = DependencyProperty.Register("SubmitCommand",
         typeof(ICommand), typeof(Dialog), new PropertyMetadata(null, OnDependencyPropertyChanged));
      public static readonly DependencyProperty ValidateCommandProperty = DependencyProperty.Register("ValidateCommand",
         typeof(ICommand), typeof(Dialog), new PropertyMetadata(null, OnDependencyPropertyChanged));
      public static readonly DependencyProperty SubmitContentProperty = DependencyProperty.Register("SubmitContent",
         typeof(object), typeof(Dialog), new PropertyMetadata(FrameworkResources.OK, OnDependencyPropertyChanged));
      public static readonly DependencyProperty CancelContentProperty = DependencyProperty.Register("CancelContent",
         typeof(object), typeof(Dialog), new PropertyMetadata(FrameworkResources.Cancel, OnDependencyPropertyChanged));
      public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register("CancelCommand",
         typeof(ICommand), typeof(Dialog), new PropertyMetadata(null, OnDependencyPropertyChanged));
      public static readonly DependencyProperty CanCancelProperty = DependencyProperty.Register("CanCancel",
         typeof(bool), typeof(Dialog), new PropertyMetadata(true, OnDependencyPropertyChanged));
      public static readonly DependencyProperty ButtonVisibilityProperty = DependencyProperty.Register("ButtonVisibility",
         typeof(Visibility), typeof(Dialog), new PropertyMetadata(Visibility.Visible, OnDependencyPropertyChanged));
      public static readonly DependencyProperty DataItemProperty = DependencyProperty.Register("DataItem",
         typeof(object), typeof(Dialog), new PropertyMetadata(null, OnDependencyPropertyChanged));
      public static readonly DependencyProperty ErrorTextProperty = DependencyProperty.Register("ErrorText",
         typeof(string), typeof(Dialog), new PropertyMetadata(string.Empty, OnDependencyPropertyChanged));

      /// <summary>
      /// Template parts found in OnApplyTemplate. Each stays null when the template has no part of
      /// that name, and every use checks for null.
      /// </summary>
      private Button SubmitButton;
      private Button CancelButton;
      private FrameworkElement ButtonContainer;
      /// <summary>
      /// A click handler sets this just before it reports to ModalService, and Activate resets it
      /// before ShowDialog. Activate reports the closing result itself only while this is false.
      /// </summary>
      private bool completionReported;

      public Dialog()
      {
         DefaultStyleKey = typeof(Dialog);
         ResizeMode = ResizeMode.NoResize;
         WindowStartupLocation = WindowStartupLocation.CenterScreen;
         SubmitContent = FrameworkResources.OK;
         CancelContent = FrameworkResources.Cancel;
      }

      /// <summary>
      /// The pattern match yields the Dialog. The changed property is then compared against the
      /// four properties that have per-change handlers, and any other property falls through with
      /// no effect.
      /// </summary>
      private static void OnDependencyPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
      {
         if (obj is Dialog dialog)
         {
            if (dialog != null)
            {
               if (e.Property == Dialog.SubmitContentProperty)
               {
                  dialog.OnSubmitContentChanged(e.OldValue, e.NewValue);
               }
               else if (e.Property == Dialog.CancelContentProperty)
               {
                  dialog.OnCancelContentChanged(e.OldValue, e.NewValue);
               }
               else if (e.Property == Dialog.ButtonVisibilityProperty)
               {
                  dialog.OnButtonVisibilityChanged((Visibility)e.OldValue, (Visibility)e.NewValue);
               }
               else if (e.Property == Dialog.CanCancelProperty)
               {
                  dialog.OnCanCancelChanged((bool)e.OldValue, (bool)e.NewValue);
               }
            }
         }
      }

      public ICommand SubmitCommand
      {
         get { return (ICommand)GetValue(SubmitCommandProperty); }
         set { SetValue(SubmitCommandProperty, value); }
      }

      public ICommand ValidateCommand
      {
         get { return (ICommand)GetValue(ValidateCommandProperty); }
         set { SetValue(ValidateCommandProperty, value); }
      }

      public ICommand CancelCommand
      {
         get { return (ICommand)GetValue(CancelCommandProperty); }
         set { SetValue(CancelCommandProperty, value); }
      }

      public object SubmitContent
      {
         get { return GetValue(SubmitContentProperty); }
         set { SetValue(SubmitContentProperty, value); }
      }

      public object CancelContent
      {
         get { return GetValue(CancelContentProperty); }
         set { SetValue(CancelContentProperty, value); }
      }

      public Visibility ButtonVisibility
      {
         get { return (Visibility)GetValue(ButtonVisibilityProperty); }
         set { SetValue(ButtonVisibilityProperty, value); }
      }

      public bool CanCancel
      {
         get { return (bool)GetValue(CanCancelProperty); }
         set { SetValue(CanCancelProperty, value); }
      }

      public object DataItem
      {
         get { return GetValue(DataItemProperty); }
         set { SetValue(DataItemProperty, value); }
      }

      public string ErrorText
      {
         get { return (string)GetValue(ErrorTextProperty); }
         set { SetValue(ErrorTextProperty, value); }
      }

      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();

         SubmitButton = GetTemplateChild("SubmitButton") as Button;
         if (SubmitButton != null)
         {
            SubmitButton.Click += OnSubmitDialog;
         }

         CancelButton = GetTemplateChild("CancelButton") as Button;
         if (CancelButton != null)
         {
            CancelButton.Click += OnCancelDialog;
         }

         ButtonContainer = GetTemplateChild("ButtonContainer") as FrameworkElement;

         // The template parts did not exist when the properties were last set, so their current
         // values are pushed onto the new parts here.
         OnButtonVisibilityChanged(ButtonVisibility, ButtonVisibility);

         // OnCanCancelChanged reads only the new value, so the negated old value just fills the
         // parameter.
         OnCanCancelChanged(!CanCancel, CanCancel);
      }

      protected virtual void OnSubmitContentChanged(object oldValue, object newValue)
      {
      }

      protected virtual void OnCancelContentChanged(object oldValue, object newValue)
      {
      }

      protected void OnButtonVisibilityChanged(Visibility oldValue, Visibility newValue)
      {
         if (ButtonContainer != null)
         {
            ButtonContainer.Visibility = newValue;
         }
      }

      protected void OnCanCancelChanged(bool oldValue, bool newValue)
      {
         if (CancelButton != null)
         {
            CancelButton.Visibility = ControlUtility.BoolToVisibility(newValue);
         }

         // GadgetVisibility is set from the same conversion, so it follows CanCancel even before a
         // template exists.
         GadgetVisibility = ControlUtility.BoolToVisibility(newValue);
      }

      protected void OnSubmitDialog(object sender, RoutedEventArgs e)
      {
         // The && stops at the first failure. SubmitCommand never runs when ValidateCommand sets
         // Cancel, and nothing closes or reports when either command sets it.
         if (ValidateState() && OnSubmit())
         {
            // Setting DialogResult closes a window opened with ShowDialog. Activate then skips
            // its own call to ModalService.Complete.
            completionReported = true;
            DialogResult = true;
            ModalService.Complete(this, true);
         }
      }

      /// <summary>
      /// Returns true when there is no SubmitCommand. Otherwise the command gets a DialogEventArgs
      /// holding DataItem with Cancel starting false. Setting Cancel to true in Execute keeps the
      /// dialog open.
      /// </summary>
      protected virtual bool OnSubmit()
      {
         if (SubmitCommand != null)
         {
            DialogEventArgs args = new DialogEventArgs(DataItem);

            SubmitCommand.Execute(args);

            return (!args.Cancel);
         }

         return true;
      }

      protected void OnCancelDialog(object sender, RoutedEventArgs e)
      {
         if (CancelCommand != null)
         {
            DialogEventArgs args = new DialogEventArgs(DataItem);

            // The args' Cancel flag is never read here, so the dialog closes with a false result
            // whatever CancelCommand does.
            CancelCommand.Execute(args);
         }

         // Unlike submit, the result is reported before DialogResult is set, so ModalService sees
         // false while the window is still open.
         completionReported = true;
         ModalService.Complete(this, false);

         DialogResult = false;
      }

      /// <summary>
      /// Same contract as OnSubmit: no ValidateCommand means the state is valid, and a command
      /// vetoes by setting Cancel on its DialogEventArgs.
      /// </summary>
      protected virtual bool ValidateState()
      {
         if (ValidateCommand != null)
         {
            DialogEventArgs args = new DialogEventArgs(DataItem);

            ValidateCommand.Execute(args);

            return (!args.Cancel);
         }

         return true;
      }

      #region Modal Presenter

      public IModalResult ModalResult { get; set; }

      public object ModalContext { get; set; }

      public string ContextName { get; set; }

      /// <summary>
      /// Blocks until the window closes. Example: closing through the title bar leaves
      /// completionReported false and ShowDialog returns false, so Complete(this, false) is
      /// reported here. A submit click has already set the flag, so this method then reports
      /// nothing more.
      /// </summary>
      public void Activate(object context)
      {
         ModalContext = context;

         completionReported = false;

         // Commands must be wired before ShowDialog, because ShowDialog does not return until the
         // window closes.
         WireupCommands(context);

         if (ShowDialog() == true)
         {
            if (!completionReported)
            {
               ModalService.Complete(this, true);
            }
         }
         else if (!completionReported)
         {
            ModalService.Complete(this, false);
         }
      }

      public void Deactivate(bool completed)
      {
      }

      /// <summary>
      /// Takes the first source that applies and ignores the rest. The order is: the context as an
      /// IItemViewModel, then an IItemViewModel in the DataContext of the Content element, then
      /// reflection over the context's marked properties. The first two branches overwrite both
      /// commands, possibly with null, and hand ModalContext to SetItem. In the second branch,
      /// ModalContext is the context, not the view model whose commands are taken. A null context
      /// wires nothing and leaves any earlier commands in place.
      /// </summary>
      private void WireupCommands(object context)
      {
         if (context != null)
         {
            if (context is IItemViewModel)
            {
               IItemViewModel viewModel = (IItemViewModel)context;

               SubmitCommand = viewModel.CompleteCommand;
               CancelCommand = viewModel.CancelCommand;

               viewModel.SetItem(ModalContext);
            }
            else if (Content != null &&
                     Content is FrameworkElement &&
                     ((FrameworkElement)Content).DataContext != null &&
                     ((FrameworkElement)Content).DataContext is IItemViewModel)
            {
               IItemViewModel viewModel = (IItemViewModel)((FrameworkElement)Content).DataContext;

               SubmitCommand = viewModel.CompleteCommand;
               CancelCommand = viewModel.CancelCommand;

               viewModel.SetItem(ModalContext);
            }
            else
            {
               foreach (PropertyInfo property in context.GetType().GetPropertiesWithAttribute<ModalContextCommandAttribute>())
               {
                  if (typeof(ICommand).IsAssignableFrom(property.PropertyType))
                  {
                     ModalContextCommandAttribute modalCommandAttribute = property.GetAttribute<ModalContextCommandAttribute>(false);

                     // The comparison is culture-aware and case sensitive, and string.Compare
                     // treats two nulls as equal. So an attribute without a ContextName matches a
                     // dialog whose ContextName is unset. Example: ContextName "Rename" ignores an
                     // attribute naming "rename".
                     if (modalCommandAttribute != null &&
                        string.Compare(modalCommandAttribute.ContextName, ContextName, false) == 0)
                     {
                        // Properties tagged with other ModalCommands values are ignored. A
                        // property holding null, or a non-command value, sets the command to null.
                        if (modalCommandAttribute.Command == ModalCommands.Cancel)
                        {
                           CancelCommand = property.GetValue(context) as ICommand;
                        }
                        else if (modalCommandAttribute.Command == ModalCommands.Complete)
                        {
                           SubmitCommand = property.GetValue(context) as ICommand;
                        }
                     }
                  }
               }
            }
         }
      }
      #endregion
   }
}
