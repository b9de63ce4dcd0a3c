/*
 * Base templated control offering typed template-part lookup, visual state helpers, and a
 * registration helper whose properties report changes through the virtual
 * OnDependencyPropertyChanged. DataContext changes likewise reach an overridable hook. Both hooks
 * are empty here, so only subclass overrides give them behavior.
 */
using System;
using System.Windows;

namespace VallaNo.Windows.Controls
{
  public class Control : System.Windows.Controls.Control
  {
    public Control()
    {
      DataContextChanged += OnDataContextChanged;
    }

    protected virtual void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {

    }
    
    /// <summary>
    /// With required set, absence or a type mismatch throws FrameworkException; by default both
    /// give null.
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
    /// Any exception from the lookup becomes a false result, leaving instance unchanged.
    /// </summary>
    public bool TryGetTemplateChild<T>(string name, ref T instance) where T : DependencyObject
    {
      bool success = false;

      try
      {
        instance = GetTemplateChild<T>(name, true);
        success = instance != null;
      }
      catch(Exception) { }

      return success;
    }

    protected static DependencyProperty RegisterProperty<T, OwnerType>(string name, T defaultValue, PropertyChangedCallback changeHandler)
    {
      return DependencyProperty.Register(name, typeof(T), typeof(OwnerType), new PropertyMetadata(defaultValue, changeHandler));
    }

    protected static DependencyProperty RegisterProperty<T, OwnerType>(string name, T defaultValue)
    {
      return RegisterProperty<T, OwnerType>(name, defaultValue, OnHandleDependencyPropertyChanged);
    }

    private static void OnHandleDependencyPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      // Only instances of this Control class or its subclasses are forwarded; the callback ignores
      // other owners.
      if (obj is Control)
      {
        ((Control)obj).OnDependencyPropertyChanged(e);
      }
    }

    protected virtual void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      
    }

    /// <summary>
    /// Same as the overload below with useTransitions set to true.
    /// </summary>
    protected void GoToState(string stateName)
    {
      VisualStateManager.GoToState(this, stateName, true);
    }

    protected void GoToState(bool useTransitions, string stateName)
    {
      VisualStateManager.GoToState(this, stateName, useTransitions);
    }
  }
}
