using System;
using System.Windows;

namespace VallaNo.Windows.Controls
{
  /// <summary>
  /// Defines a standard button Control for use throughout the application.
  /// </summary>
  public class Button : System.Windows.Controls.Button
  {
    #region Data Members

    /// <summary>
    /// Identifies the CornerRadius dependency property.
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty = RegisterProperty<CornerRadius>("CornerRadius", new CornerRadius(0.0));

    #endregion // Data Members

    #region Initialization

    /// <summary>
    /// Static constructor.
    /// </summary>
    static Button()
    {
      // Makes WPF look up a default style keyed by this type rather than the base button's, so the
      // theme must supply one for this type.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(Button), new FrameworkPropertyMetadata(typeof(Button)));
    }

    /// <summary>
    /// Instance constructor.
    /// </summary>
    public Button()
      : base()
    {
      // Lets subclasses react to data context changes by overriding the virtual handler instead of
      // subscribing themselves.
      DataContextChanged += OnDataContextChanged;
    }

    #endregion // Initialization

    #region Event Handlers

    protected virtual void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Default implementation does nothing
    }

    #endregion // Event Handlers

    #region Methods

    /// <summary>
    /// When required, a part that is missing or of another type throws. Otherwise both cases return
    /// null. Before a template is applied, no part is found.
    /// </summary>
    public T GetTemplateChild<T>(string name, bool required)
        where T : System.Windows.DependencyObject
    {
      T instance = default(T);
      DependencyObject child = GetTemplateChild(name);

      if (required)
      {
        if (null == child)
        {
          throw new FrameworkException(FrameworkResources.ERROR_TEMPLATE_ELEMENT_NOT_FOUND_FMT, name, GetType().Name);
        }

        instance = child as T;
        if (null == instance)
        {
          throw new FrameworkException(FrameworkResources.ERROR_TEMPLATE_ELEMENT_NOT_OF_TYPE_FMT, name, GetType().Name, typeof(T).Name);
        }
      }
      else
      {
        instance = child as T;
      }

      return instance;
    }

    /// <summary>
    /// Returns false instead of throwing. If the lookup throws, instance keeps the value it held on
    /// entry.
    /// </summary>
    public bool TryGetTemplateChild<T>(string name, ref T instance)
        where T : System.Windows.DependencyObject
    {
      bool success = false;

      try
      {
        instance = GetTemplateChild<T>(name, true);
        success = (null != instance);
      }
      catch (Exception)
      {
        // swallow -- no gaurantee of what exception type(s) GetTemplateChild<T> will throw or when
      }

      return success;
    }

    /// <summary>
    /// Button is always the owner, so a name can be registered only once across all subclasses. A
    /// repeat throws.
    /// </summary>
    protected static DependencyProperty RegisterProperty<T>(string name, T defaultValue, PropertyChangedCallback changeHandler)
    {
      return DependencyProperty.Register(name, typeof(T), typeof(Button), new PropertyMetadata(defaultValue, changeHandler));
    }

    protected static DependencyProperty RegisterProperty<T>(string name, T defaultValue)
    {
      // Routes changes to the virtual OnDependencyPropertyChanged, so subclasses override one
      // method instead of passing callbacks.
      return RegisterProperty<T>(name, defaultValue, OnHandleDependencyPropertyChanged);
    }

    private static void OnHandleDependencyPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      if (obj is Button)
      {
        ((Button)obj).OnDependencyPropertyChanged(e);
      }
    }

    protected virtual void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      // Default implementation does nothing
    }


    #endregion // Methods

    #region Properties

    public CornerRadius CornerRadius
    {
      get { return (CornerRadius)GetValue(CornerRadiusProperty); }
      set { SetValue(CornerRadiusProperty, value); }
    }

    #endregion // Properties

    #region Visual States

    /// <summary>
    /// Transition to the indicated visual state.
    /// </summary>
    /// <param name="useTransitions">Flag indicating whether or not we want
    /// to use transitions for this state change/</param>
    /// <param name="stateName">Name of the state to go to.</param>
    protected void GoToState(bool useTransitions, string stateName)
    {
      VisualStateManager.GoToState(this, stateName, useTransitions);
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
    }
    #endregion // Visual States
  }
}
