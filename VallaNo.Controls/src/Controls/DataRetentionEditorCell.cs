/*
 * A clickable grid cell that keeps a checked flag and a retention event type, colours its checked
 * background by that type and writes both into its DataRetentionDay. Changes to IsChecked or Value
 * go through OnDependencyPropertyChanged to handlers that recolour, call ApplyChanges and notify
 * ParentEditor. Mouse release or Space runs ToggleState, which picks the next type from the
 * editor's scheme model and the Ctrl key. InternalSetState assigns both properties while
 * lockUpdates is raised, so ApplyChanges skips its notification for that call.
 */
using VallaNo.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static VallaNo.Windows.Controls.Control;

namespace VallaNo.Windows.Controls
{
  public class DataRetentionEditorCell : Control
  {
    public static readonly DependencyProperty CheckedBackgroundProperty = RegisterProperty<Brush, DataRetentionEditorCell>(nameof(CheckedBackground), new SolidColorBrush(Colors.DodgerBlue));
    /// <summary>
    /// Raised only inside InternalSetState; while true, ApplyChanges does not call
    /// ParentEditor.OnCellStateChanged.
    /// </summary>
    private bool lockUpdates;
    public DataRetentionEditorCell()
    {
      //  we need a special style for this
      DefaultStyleKey = typeof(DataRetentionEditorCell);
    }
    /// <summary>
    /// Null when the cell stands alone; then clicks and Space do nothing, and colours come from
    /// DataRetentionPalette.
    /// </summary>
    internal DataRetentionSchemeEditor ParentEditor { get; set; }
    internal int CellRow { get; set; }

    public Brush CheckedBackground
    {
      get => (Brush)GetValue(CheckedBackgroundProperty);
      set => SetValue(CheckedBackgroundProperty, value);
    }

    /// <summary>
    /// Only the IsChecked and Value changes are routed to handlers; Mode and Day changes trigger
    /// nothing here.
    /// </summary>
    public static readonly DependencyProperty IsCheckedProperty = RegisterProperty<bool, DataRetentionEditorCell>(nameof(IsChecked), false);
    public bool IsChecked
    {
      get => (bool)GetValue(IsCheckedProperty);
      set => SetValue(IsCheckedProperty, value);
    }

    public static readonly DependencyProperty ValueProperty = RegisterProperty<DataRetentionEventTypes, DataRetentionEditorCell>(nameof(Value), DataRetentionEventTypes.None);
    public DataRetentionEventTypes Value
    {
      get => (DataRetentionEventTypes)GetValue(ValueProperty);
      set => SetValue(ValueProperty, value);
    }


    public static readonly DependencyProperty ModeProperty = RegisterProperty<DataRetentionCellModes, DataRetentionEditorCell>(nameof(Mode), DataRetentionCellModes.Daily);
    public DataRetentionCellModes Mode
    {
      get => (DataRetentionCellModes)GetValue(ModeProperty);
      set => SetValue(ModeProperty, value);
    }

    public static readonly DependencyProperty DayProperty = RegisterProperty<DataRetentionDay, DataRetentionEditorCell>(nameof(Day), null);
    public DataRetentionDay Day
    {
      get => (DataRetentionDay)GetValue(DayProperty);
      set => SetValue(DayProperty, value);
    }

    protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnDependencyPropertyChanged(e);
      if (e.Property == IsCheckedProperty)
      {
        OnIsCheckedChanged((bool)e.OldValue, (bool)e.NewValue);
      }
      else if (e.Property == ValueProperty)
      {
        OnValueChanged((DataRetentionEventTypes)e.OldValue, (DataRetentionEventTypes)e.NewValue);
      }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      // Re-runs the checked handler with the current value so a freshly applied template gets the
      // matching visual state and colour.
      OnIsCheckedChanged(IsChecked, IsChecked);
    }

    protected virtual void OnIsCheckedChanged(bool oldValue, bool newValue)
    {
      UpdateCheckBackground(Value);
      ApplyChanges();
      GoToState(true, newValue ? "Checked" : "Unchecked");
      if (ParentEditor != null)
      {
        ParentEditor.OnCellStateChanged(this);
      }
    }

    protected virtual void OnValueChanged(DataRetentionEventTypes oldValue, DataRetentionEventTypes newValue)
    {
      UpdateCheckBackground(newValue);
      ApplyChanges();
    }

    internal void ForceUpdate()
    {
      UpdateCheckBackground(Value);
    }

    internal void InternalSetState(bool isChecked, DataRetentionEventTypes value)
    {
      try
      {
        lockUpdates = true;
        IsChecked = isChecked;
        Value = value;
      }
      catch { }
      finally
      {
        lockUpdates = false;
      }
    }

    /// <summary>
    /// None falls through every case, so an unchecked cell keeps whatever brush it last had.
    /// </summary>
    protected virtual void UpdateCheckBackground(DataRetentionEventTypes value)
    {
      switch (value)
      {
        case DataRetentionEventTypes.Incremental:
          CheckedBackground = ParentEditor != null ? ParentEditor.IncrementalBrush : new SolidColorBrush(DataRetentionPalette.IncrementalColor);
          break;
        case DataRetentionEventTypes.Full:
          CheckedBackground = ParentEditor != null ? ParentEditor.FullBrush : new SolidColorBrush(DataRetentionPalette.FullColor);
          break;
        case DataRetentionEventTypes.Differential:
          CheckedBackground = ParentEditor != null ? ParentEditor.DifferentialBrush : new SolidColorBrush(DataRetentionPalette.DifferentialColor);
          break;
        case DataRetentionEventTypes.Synthetic:
          CheckedBackground = ParentEditor != null ? ParentEditor.SyntheticBrush : new SolidColorBrush(DataRetentionPalette.SyntheticColor);
          break;
      }
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
      base.OnMouseLeftButtonUp(e);
      if (ParentEditor == null)
      {
        return;
      }

      if (IsEnabled && ControlUtility.IsWithinBounds(this, e))
      {
        // Clicks are ignored while the editor is tracking, so only a plain click, not a drag,
        // toggles the cell.
        if (ParentEditor.IsTracking == false)
        {
          ToggleState();
          ParentEditor.ClearSelection(this);
        }
      }
    }

    /// <summary>
    /// Example in Incremental model: unchecked, no Ctrl gives Incremental; with Ctrl gives Full;
    /// checked Incremental with Ctrl becomes Full and stays checked; checked Full without Ctrl in
    /// Daily mode reverts to Incremental; any other checked case clears to None.
    /// </summary>
    private void ToggleState()
    {
      DataRetentionEventTypes eventType = DataRetentionEventTypes.None;
      // Default outcome is the inverse of the current check; the checked branch below may override
      // it.
      bool isSet = IsChecked == false;
      bool useFunctionKey = (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));

      if (IsChecked == false)
      {
        // Ctrl forcing Full is ignored in the LongTerm model, which always gets Synthetic.
        if (ParentEditor.Scheme.Model != DataRetentionSchemeModels.LongTerm && useFunctionKey == true)
        {
          eventType = DataRetentionEventTypes.Full;
        }
        else
        {
          switch (ParentEditor.Scheme.Model)
          {
            case DataRetentionSchemeModels.Incremental:
              eventType = DataRetentionEventTypes.Incremental;
              break;
            case DataRetentionSchemeModels.Differential:
              eventType = DataRetentionEventTypes.Differential;
              break;
            case DataRetentionSchemeModels.LongTerm:
              eventType = DataRetentionEventTypes.Synthetic;
              break;
          }
        }

      }
      else
      {
        // Stays checked only when switching between Full and the model's own type; Weekly, Monthly
        // and Yearly cells never take the Full-to-model path, so a plain click unchecks them.
        if ((useFunctionKey == true && Value != DataRetentionEventTypes.Full) || (useFunctionKey == false && Value == DataRetentionEventTypes.Full && Mode == DataRetentionCellModes.Daily))
        {
          isSet = true;
          if (Value == DataRetentionEventTypes.Full && useFunctionKey == false)
          {
            switch (ParentEditor.Scheme.Model)
            {
              case DataRetentionSchemeModels.Incremental:
                eventType = DataRetentionEventTypes.Incremental;
                break;
              case DataRetentionSchemeModels.Differential:
                eventType = DataRetentionEventTypes.Differential;
                break;
              case DataRetentionSchemeModels.LongTerm:
                eventType = DataRetentionEventTypes.Synthetic;
                break;
            }
          }
          else if (Value != DataRetentionEventTypes.Full && useFunctionKey == true)
          {
            eventType = DataRetentionEventTypes.Full;
          }
        }
        else
        {
          eventType = DataRetentionEventTypes.None;
          isSet = false;
        }
      }

      // Non-daily cells hold only a flag, so any checked state there is shown as Full.
      if (Mode != DataRetentionCellModes.Daily && isSet == true)
      {
        eventType = DataRetentionEventTypes.Full;
      }
      // Value is set before IsChecked so the checked handler recolours and writes Day using the
      // new type.
      Value = eventType;
      IsChecked = isSet;
      // Recolours even when neither property changed, since unchanged dependency properties raise
      // no change callback.
      UpdateCheckBackground(eventType);
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
      base.OnMouseEnter(e);
      GoToState(true, "MouseOver");
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);
      GoToState(true, "Normal");
    }

    protected override void OnGotFocus(RoutedEventArgs e)
    {
      base.OnGotFocus(e);
      GoToState(true, "Focused");
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
      base.OnLostFocus(e);
      GoToState(true, "Unfocused");
    }

    /// <summary>
    /// Daily cells store the event type on the day; other modes only set or clear the matching day
    /// flag from IsChecked, leaving the event type untouched.
    /// </summary>
    protected virtual void ApplyChanges()
    {
      if (Day != null)
      {
        if (Mode == DataRetentionCellModes.Daily)
        {
          Day.EventType = Value;
        }
        else
        {
          switch (Mode)
          {
            case DataRetentionCellModes.Weekly:
              Day.SetFlag(DataRetentionDayFlags.Weekly, IsChecked);
              break;
            case DataRetentionCellModes.Monthly:
              Day.SetFlag(DataRetentionDayFlags.Monthly, IsChecked);
              break;
            case DataRetentionCellModes.Yearly:
              Day.SetFlag(DataRetentionDayFlags.Yearly, IsChecked);
              break;
          }
        }
      }
      if (ParentEditor != null && lockUpdates == false)
      {
        ParentEditor.OnCellStateChanged(this);
      }
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
      base.OnKeyUp(e);
      // Space toggles without the bounds, enabled and tracking checks that a mouse click must
      // pass, and does not clear the editor's selection.
      if (e.Key == Key.Space && ParentEditor != null)
      {
        ToggleState();
      }
    }
  }
}
