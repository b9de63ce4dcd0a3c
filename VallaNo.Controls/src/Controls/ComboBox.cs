/*
 * Combo box that can select its first item automatically and run a command on each selection
 * change. AutoSelect is checked whenever items change or the property is turned on. When nothing
 * is selected outside design mode, it sets SelectedIndex to 0; that selection then flows through
 * OnSelectionChanged, so Command runs for it too. Properties registered through RegisterProperty
 * route their change callbacks to the virtual OnDependencyPropertyChanged.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VallaNo.Windows.Controls
{
  public class ComboBox : System.Windows.Controls.ComboBox
  {
    public static readonly DependencyProperty AutoSelectProperty = RegisterProperty<bool, ComboBox>("AutoSelect", true);
    public static readonly DependencyProperty CommandProperty = RegisterProperty<ICommand, ComboBox>("Command", null);
    
    public ComboBox()
    {
      DefaultStyleKey = typeof(ComboBox);
    }

    /// <summary>
    /// When required, a missing element or one of the wrong type throws FrameworkException;
    /// otherwise both cases return null.
    /// </summary>
    public T GetTemplateChild<T>(string name, bool required) where T : DependencyObject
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
    /// Swallows the exception from the required lookup and returns false; on failure instance keeps
    /// its previous value because the assignment never happens.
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

    protected static DependencyProperty RegisterProperty<T, OwnerType>(string name, T defaultValue)
    {
      // Supplies the shared callback, so subclass properties reach OnDependencyPropertyChanged
      // without a handler of their own.
      return RegisterProperty<T, OwnerType>(name, defaultValue, OnHandleDependencyPropertyChanged);
    }
    
    private static void OnHandleDependencyPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      if (obj is ComboBox)
      {
        ((ComboBox)obj).OnDependencyPropertyChanged(e);
      }
    }

    protected virtual void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      if(e.Property == AutoSelectProperty)
      {
        OnAutoSelectChanged((bool)e.OldValue, (bool)e.NewValue);
      }
    }

    public bool AutoSelect
    {
      get { return (bool)GetValue(AutoSelectProperty); }
      set { SetValue(AutoSelectProperty, value); }
    }

    public ICommand Command
    {
      get { return (ICommand)GetValue(CommandProperty); }
      set { SetValue(CommandProperty, value); }
    }

    protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
    {
      base.OnItemsChanged(e);
      OnAutoSelect();
    }

    

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
      base.OnSelectionChanged(e);

      if(Command != null)
      {
        // When the selection clears, SelectedItem is null and the command gets SelectedValue
        // instead.
        var arg = SelectedItem != null ? SelectedItem : SelectedValue;
        if(Command.CanExecute(arg))
        {
          Command.Execute(arg);
        }
      }
    }

    protected virtual void OnAutoSelectChanged(bool oldValue, bool newValue)
    {
      if(newValue)
      {
        OnAutoSelect();
      }
    }

    private void OnAutoSelect()
    {
      // Example: items added to an empty box with nothing selected select index 0; later additions
      // leave the selection alone because SelectedItem is no longer null.
      if(AutoSelect && SelectedItem == null && Items.Count > 0 && !ControlUtility.IsInDesignMode)
      {
        SelectedIndex = 0;
      }
    }
    
    protected override bool IsItemItsOwnContainerOverride(object item)
    {
      // ComboBoxItem resolves to this library's class, so only those items serve as their own
      // containers; every other item gets a new container from the override below.
      return item is ComboBoxItem;
    }

    protected override DependencyObject GetContainerForItemOverride()
    {
      return new ComboBoxItem();
    }
  }
}
