/*
 * Button that colors its template's Border according to a Disposition value. OnApplyTemplate looks
 * up the border optionally. Disposition changes made before a template exists are stored, but are
 * only painted once OnApplyTemplate replays the current value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VallaNo.Windows.Controls
{  
  public class CommandButton : Button
  {
    /// <summary>
    /// These static brushes are shared by every instance rather than created per button.
    /// </summary>
    private static SolidColorBrush NORMAL_BRUSH = new SolidColorBrush(Colors.DodgerBlue);
    private static SolidColorBrush HAZARD_BRUSH = new SolidColorBrush(Colors.Maroon);
    private static SolidColorBrush POSITIVE_BRUSH = new SolidColorBrush(Colors.SeaGreen);
    private static SolidColorBrush WARNING_BRUSH = new SolidColorBrush(Colors.Goldenrod);

    public static readonly DependencyProperty DispositionProperty = RegisterProperty<ButtonDispositions>("Disposition", default(ButtonDispositions));
    
    /// <summary>
    /// Null until the template is applied, and also when the template has no element named Border.
    /// </summary>
    private Border Border;

    public CommandButton()
    {
      DefaultStyleKey = typeof(CommandButton);
    }

    protected static DependencyProperty RegisterProperty<T>(string name, T defaultValue, PropertyChangedCallback changeHandler)
    {
      return DependencyProperty.Register(name, typeof(T), typeof(CommandButton), new PropertyMetadata(defaultValue, changeHandler));
    }

    protected static DependencyProperty RegisterProperty<T>(string name, T defaultValue)
    {
      return RegisterProperty<T>(name, defaultValue, OnHandleDependencyPropertyChanged);
    }

    private static void OnHandleDependencyPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      if (obj is CommandButton)
      {
        ((CommandButton)obj).OnDependencyPropertyChanged(e);
      }
    }

    /// <summary>
    /// Calls the base first so its own property handling still runs.
    /// </summary>
    protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnDependencyPropertyChanged(e);

      if (e.Property == DispositionProperty)
      {
        OnDispositionChanged((ButtonDispositions)e.OldValue, (ButtonDispositions)e.NewValue);
      }
    }
    
    public ButtonDispositions Disposition
    {
      get { return (ButtonDispositions)GetValue(DispositionProperty); }
      set { SetValue(DispositionProperty, value); }
    }

    protected virtual void OnDispositionChanged(ButtonDispositions oldValue, ButtonDispositions newValue)
    {
      if(Border != null)
      {
        // Values outside these four cases leave the current background in place.
        switch(newValue)
        {
          case ButtonDispositions.Normal:
            Border.Background = NORMAL_BRUSH;
            break;
          case ButtonDispositions.Hazard:
            Border.Background = HAZARD_BRUSH;
            break;
          case ButtonDispositions.Positive:
            Border.Background = POSITIVE_BRUSH;
            break;
          case ButtonDispositions.Warning:
            Border.Background = WARNING_BRUSH;
            break;
        }
      }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      Border = GetTemplateChild<Border>("Border", false);

      // Passing the same value twice forces the brush to be applied, since the change callback
      // never fires for a value that was never changed, such as the default.
      OnDispositionChanged(Disposition, Disposition);
    }
  }
}
