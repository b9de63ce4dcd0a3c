/*
 * Shows content in its Content part and switches to the InError visual state when the string form
 * of that content is not empty.
 */
using System.Windows;
using System.Windows.Controls;

namespace VallaNo.Windows.Controls
{
   public class ErrorLabel : Control
   {
      public static readonly DependencyProperty ContentProperty = RegisterProperty<object, ErrorLabel>("Content", null);
      public static readonly DependencyProperty ContentTemplateProperty = RegisterProperty<DataTemplate, ErrorLabel>("ContentTemplate", null);

      private System.Windows.Controls.ContentControl contentControl;

      public ErrorLabel()
      {
         DefaultStyleKey = typeof(ErrorLabel);
      }

      public object Content
      {
         get { return GetValue(ContentProperty); }
         set { SetValue(ContentProperty, value); }
      }

      public DataTemplate ContentTemplate
      {
         get { return (DataTemplate)GetValue(ContentTemplateProperty); }
         set { SetValue(ContentTemplateProperty, value); }
      }

      protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
      {
         base.OnDependencyPropertyChanged(e);

         if (e.Property == ContentProperty)
         {
            OnContentChanged(e.OldValue, e.NewValue);
         }
      }

      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();

         contentControl = this.GetTemplateChild<System.Windows.Controls.ContentControl>("Content", true);

         // Replays the current Content once the template part exists, since earlier changes found
         // no part to fill.
         OnContentChanged(Content, Content);
      }

      protected virtual void OnContentChanged(object oldContent, object newContent)
      {
         // Each change first resets to Normal and hides the part. Null content leaves the previous
         // content in the presenter, still hidden.
         GoToState(true, "Normal");

         if (contentControl != null)
         {
            contentControl.Opacity = 0;
         }

         if (newContent != null)
         {
            if (contentControl != null)
            {
               contentControl.Content = newContent;
            }

            // Example: an empty string stays in Normal, while "Required" moves to InError.
            // ToString decides, so a non-string object with a non-empty string form also counts as
            // an error.
            if (newContent.ToString() != string.Empty)
            {
               GoToState(true, "InError");
            }
         }
      }
   }
}
