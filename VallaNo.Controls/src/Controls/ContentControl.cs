/*
 * Content control that can show string content in upper or lower case and restore the original
 * text. Each content change may record the content in initialContent and then reapplies the
 * current casing. Reapplying the casing can set Content again and re-enter OnContentChanged; the
 * second pass finds the text already cased and stops. TextCasing changes reach OnTextCasingChanged
 * through the shared property callback. Non-string content is never re-cased.
 */
using System;
using System.Windows;

namespace VallaNo.Windows.Controls
{
  public class ContentControl : System.Windows.Controls.ContentControl
  {
    public static readonly DependencyProperty TextCasingProperty = RegisterProperty<TextCasing, ContentControl>("TextCasing", default(TextCasing));

    /// <summary>
    /// Holds the first content assigned after the control had none, or the latest content assigned
    /// under Normal casing. Normal casing restores this value.
    /// </summary>
    private object initialContent;

    public ContentControl()
    {
      // Routes DataContext changes to a virtual hook that does nothing here; subclasses override
      // it.
      DataContextChanged += OnDataContextChanged;
    }

    protected virtual void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      
    }

    public TextCasing TextCasing
    {
      get { return (TextCasing)GetValue(TextCasingProperty); }
      set { SetValue(TextCasingProperty, value); }
    }

    /// <summary>
    /// When required, a missing element or one of the wrong type throws FrameworkException; with
    /// the default false, both cases return null.
    /// </summary>
    public T GetTemplateChild<T>(string name, bool required = false) where T : DependencyObject
    {
      T instance = null;
      var element = GetTemplateChild(name);

      if (required)
      {
        if (element == null)
        {
          throw new FrameworkException(FrameworkResources.ERROR_TEMPLATE_ELEMENT_NOT_FOUND_FMT, name, GetType().Name);
        }

        instance = element as T;
        if (instance == null)
        {
          throw new FrameworkException(FrameworkResources.ERROR_TEMPLATE_ELEMENT_NOT_OF_TYPE_FMT, name, GetType().Name, typeof(T).Name);
        }
      }
      else
      {
        instance = element as T;
      }

      return instance;
    }

    /// <summary>
    /// Returns false instead of throwing; on failure instance is left as the caller passed it.
    /// </summary>
    public bool TryGetTemplateChild<T>(string name, ref T instance) where T : DependencyObject
    {
      bool success = false;

      try
      {
        instance = GetTemplateChild<T>(name, true);
        success = instance != null;
      }
      catch (Exception) { }

      return success;
    }

    protected static DependencyProperty RegisterProperty<T, OwnerType>(string name, T defaultValue, PropertyChangedCallback changeHandler)
    {
      return DependencyProperty.Register(name, typeof(T), typeof(OwnerType), new PropertyMetadata(defaultValue, changeHandler));
    }

    protected static DependencyProperty RegisterProperty<T, OwnerType>(string name, T defaultValue = default)
    {
      return RegisterProperty<T, OwnerType>(name, defaultValue, OnHandleDependencyPropertyChanged);
    }

    private static void OnHandleDependencyPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      if (obj is ContentControl)
      {
        ((ContentControl)obj).OnDependencyPropertyChanged(e);
      }
    }

    protected virtual void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      if (e.Property == TextCasingProperty)
      {
        OnTextCasingChanged((TextCasing)e.OldValue, (TextCasing)e.NewValue);
      }
    }

    /// <summary>
    /// Uses transitions by default.
    /// </summary>
    protected void GoToState(string stateName)
    {
      GoToState(true, stateName);
    }

    protected void GoToState(bool useTransitions, string stateName)
    {
      VisualStateManager.GoToState(this, stateName, useTransitions);
    }

    protected override void OnContentChanged(object oldContent, object newContent)
    {
      base.OnContentChanged(oldContent, newContent);

      if (oldContent == null || oldContent == DependencyProperty.UnsetValue || TextCasing == TextCasing.Normal)
      {
        // The first assignment and any assignment under Normal casing are recorded. Other
        // changes, including those caused by re-casing, leave it alone.
        initialContent = newContent;
      }

      // Example: under Upper casing, assigning "Hello" records it and sets Content to "HELLO".
      // That re-entry records nothing, since the old content is not null and the casing is not
      // Normal, and its own casing pass finds "HELLO" already upper case.
      OnTextCasingChanged(TextCasing, TextCasing);
    }

    /// <summary>
    /// Only string content is touched; if initialContent is null, Normal casing keeps the current
    /// text.
    /// </summary>
    protected virtual void OnTextCasingChanged(TextCasing oldValue, TextCasing newValue)
    {
      if(Content == null)
      {
        return;
      }

      if(Content is string)
      {
        switch(newValue)
        {
          case TextCasing.Normal:
            if(initialContent != null)
            {
              // Restores the recorded content, not the latest text, so content changes made under
              // Upper or Lower casing are lost on a switch to Normal.
              Content = initialContent;
            }
            break;
          case TextCasing.Upper:
            if(Content != null && Content is string && !string.IsNullOrEmpty((string)Content))
            {
              // Skips the assignment when the text is already upper case, so the re-entrant pass
              // ends without setting Content.
              if(Content != null && Content.ToString() != ((string)Content).ToUpper())
              {
                Content = ((string)Content).ToUpper();
              }
            }
            break;
          case TextCasing.Lower:
            if(Content != null && Content is string && !string.IsNullOrEmpty((string)Content))
            {
              if(Content != null && Content.ToString() != ((string)Content).ToLower())
              {
                Content = ((string)Content).ToLower();
              }
            }
            break;
        }
      }
    }
  }
}
