/*
 * Hosts a modal panel whose submit, cancel and close buttons run commands, or fall back to
 * ModalService. Commands come from the same three-step search that Dialog uses: the context as an
 * IItemViewModel, the Content element's view model, or properties marked with
 * ModalContextCommandAttribute whose ContextName matches. The search reruns when the data context
 * changes, the template is applied, the panel loads or is activated, and when OnContextChanged
 * fires. Whichever run comes last decides the commands. The buttons pass ModalContext to the
 * commands rather than a DialogEventArgs.
 */
using System.Windows;
using System.Windows.Input;
using VallaNo.Reflection;
using VallaNo.Configuration;
using System.Windows.Media;
using VallaNo.Windows.Data;
using VallaNo.Windows.Input;
using System.Reflection;

namespace VallaNo.Windows.Controls
{
   public class DialogPanel : ModalPanel
   {
      /// <summary>
      /// Registered through the ContentControl helper with typed defaults. Only CommandVisibility
      /// gets extra handling, in OnDependencyPropertyChanged.
      /// </summary>
      public static readonly DependencyProperty IconProperty = ContentControl.RegisterProperty<ImageSource, DialogPanel>(nameof(Icon), null);
      public static readonly DependencyProperty TitleProperty = ContentControl.RegisterProperty<string, DialogPanel>(nameof(Title), string.Empty);
      public static readonly DependencyProperty ErrorTextProperty = ContentControl.RegisterProperty<string, DialogPanel>(nameof(ErrorText), string.Empty);
      public static readonly DependencyProperty SubmitContentProperty = ContentControl.RegisterProperty<object, DialogPanel>(nameof(SubmitContent), FrameworkResources.OK);
      public static readonly DependencyProperty CancelContentProperty = ContentControl.RegisterProperty<object, DialogPanel>(nameof(CancelContent), FrameworkResources.Cancel);
      public static readonly DependencyProperty SubmitCommandProperty = ContentControl.RegisterProperty<ICommand, DialogPanel>(nameof(SubmitCommand), null);
      public static readonly DependencyProperty CancelCommandProperty = ContentControl.RegisterProperty<ICommand, DialogPanel>(nameof(CancelCommand), null);
      public static readonly DependencyProperty CommandVisibilityProperty = ContentControl.RegisterProperty<Visibility, DialogPanel>(nameof(CommandVisibility), Visibility.Visible);

      /// <summary>
      /// Template parts. Each may be absent, in which case its click handler or visibility update
      /// is skipped.
      /// </summary>
      private FrameworkElement ButtonContainer;
      private Button SubmitButton;
      private Button CancelButton;
      private Button CloseButton;

      public DialogPanel()
      {
         DefaultStyleKey = typeof(DialogPanel);
      }

      /// <summary>
      /// Rewires as soon as the DataContext changes, searching the new value.
      /// </summary>
      protected override void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         base.OnDataContextChanged(sender, e);

         WireupCommands(e.NewValue);
      }

      public ImageSource Icon
      {
         get { return (ImageSource)GetValue(IconProperty); }
         set { SetValue(IconProperty, value); }
      }

      public string Title
      {
         get { return (string)GetValue(TitleProperty); }
         set { SetValue(TitleProperty, value); }
      }

      public string ErrorText
      {
         get { return (string)GetValue(ErrorTextProperty); }
         set { SetValue(ErrorTextProperty, value); }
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

      public ICommand SubmitCommand
      {
         get { return (ICommand)GetValue(SubmitCommandProperty); }
         set { SetValue(SubmitCommandProperty, value); }
      }

      public ICommand CancelCommand
      {
         get { return (ICommand)GetValue(CancelCommandProperty); }
         set { SetValue(CancelCommandProperty, value); }
      }

      public Visibility CommandVisibility
      {
         get { return (Visibility)GetValue(CommandVisibilityProperty); }
         set { SetValue(CommandVisibilityProperty, value); }
      }

      /// <summary>
      /// CommandVisibility changes reach ButtonContainer here. Other properties only go through the
      /// base handler.
      /// </summary>
      protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
      {
         base.OnDependencyPropertyChanged(e);

         if (e.Property == CommandVisibilityProperty)
         {
            OnCommandVisibilityChanged((Visibility)e.OldValue, (Visibility)e.NewValue);
         }
      }

      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();

         ButtonContainer = this.GetTemplateChild<FrameworkElement>("ButtonContainer", false);

         SubmitButton = this.GetTemplateChild<Button>("SubmitButton", false);

         if (SubmitButton != null)
         {
            SubmitButton.Click += OnSubmit;
         }

         CancelButton = this.GetTemplateChild<Button>("CancelButton", false);

         if (CancelButton != null)
         {
            CancelButton.Click += OnCancel;
         }

         // The close button shares OnCancel, so it runs CancelCommand or cancels through
         // ModalService exactly as the cancel button does.
         CloseButton = this.GetTemplateChild<Button>("CloseButton", false);

         if (CloseButton != null)
         {
            CloseButton.Click += OnCancel;
         }

         // The template may arrive after DataContext was set, so commands are wired again and the
         // current CommandVisibility is applied to the new container.
         WireupCommands(DataContext);

         OnCommandVisibilityChanged(CommandVisibility, CommandVisibility);
      }

      /// <summary>
      /// Falls back to ModalService.Cancel both when there is no CancelCommand and when
      /// CanExecute(ModalContext) is false, so a disabled command does not stop the cancel call.
      /// </summary>
      private void OnCancel(object sender, RoutedEventArgs e)
      {
         if (CancelCommand != null && CancelCommand.CanExecute(ModalContext))
         {
            CancelCommand.Execute(ModalContext);
         }
         else
         {
            ModalService.Cancel(this);
         }
      }

      /// <summary>
      /// Unlike cancel, a SubmitCommand whose CanExecute is false makes the click do nothing. With
      /// no SubmitCommand at all, the panel submits through ModalService only when
      /// FrameworkSettings.Current.AutoSubmitModals is true; otherwise the click is ignored.
      /// </summary>
      private void OnSubmit(object sender, RoutedEventArgs e)
      {
         if (SubmitCommand != null)
         {
            if (SubmitCommand.CanExecute(ModalContext))
            {
               SubmitCommand.Execute(ModalContext);
            }
         }
         else if (FrameworkSettings.Current.AutoSubmitModals)
         {
            ModalService.Submit(this);
         }
      }

      protected virtual void OnCommandVisibilityChanged(Visibility oldValue, Visibility newValue)
      {
         if (ButtonContainer != null)
         {
            ButtonContainer.Visibility = newValue;
         }
      }

      /// <summary>
      /// Searches the activation context rather than DataContext, so a context that carries marked
      /// commands can supply them even when DataContext does not.
      /// </summary>
      protected override void OnActivated(object context)
      {
         base.OnActivated(context);

         WireupCommands(context);
      }

      protected override void OnLoaded(object sender, RoutedEventArgs e)
      {
         base.OnLoaded(sender, e);

         WireupCommands(DataContext);
      }

      /// <summary>
      /// Rewires against DataContext, not the activation context, so commands found in OnActivated
      /// can be replaced here.
      /// </summary>
      protected override void OnContextChanged(string oldValue, string newValue)
      {
         base.OnContextChanged(oldValue, newValue);

         WireupCommands(DataContext);
      }

      /// <summary>
      /// Same search as Dialog, and the first branch that applies wins. The IItemViewModel branches
      /// always overwrite both commands and call SetItem with ModalContext. The reflection branch
      /// sets only the commands whose attribute matches ContextName. A null context, or one with no
      /// matching properties, leaves the previous commands in place.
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

                     // The comparison is case sensitive, and two null names count as equal.
                     if (modalCommandAttribute != null &&
                        string.Compare(modalCommandAttribute.ContextName, ContextName, false) == 0)
                     {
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
   }
}
