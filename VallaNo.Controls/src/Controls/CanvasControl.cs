/*
 * Extends Canvas with static helpers that register dependency properties on a caller-named owner
 * type. The two-argument overload sends every change through one static callback to the instance's
 * virtual OnDependencyPropertyChanged, which subclasses override.
 */
using System.Windows;

namespace VallaNo.Windows.Controls
{
  /// <summary>
  /// Defines a canvas control with helpers for registering dependency properties.
  /// </summary>
  public class CanvasControl : System.Windows.Controls.Canvas
  {
    #region Initialization

    /// <summary>
    /// Instance constructor.
    /// </summary>
    public CanvasControl()
      : base()
    {

    }

    #endregion // Initialization

    #region Methods

    /// <summary>
    /// OwnerType is passed explicitly so derived canvases can register properties under their own
    /// type.
    /// </summary>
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
      // Changes on objects that are not CanvasControl instances are ignored.
      if (obj is CanvasControl)
      {
        ((CanvasControl)obj).OnDependencyPropertyChanged(e);
      }
    }

    /// <summary>
    /// Override to react to changes; the base does nothing.
    /// </summary>
    protected virtual void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      // Default implementation does nothing
    }


    #endregion // Methods
  }
}
