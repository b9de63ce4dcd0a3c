/*
 * Provides a toggleable day cell for ReplicationScheduleEditor. A left mouse release or a Space
 * key-up flips IsChecked. Each IsChecked change moves the cell to the Checked or Unchecked visual
 * state and notifies ParentEditor, which then pastes every cell into its schedule. Mouse and focus
 * events switch among the MouseOver, Normal, Focused and Unfocused states.
 */
#region

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using VallaNo.Windows;
using VallaNo.Windows.Controls;
using Control = VallaNo.Windows.Controls.Control;

#endregion

namespace VallaNo.StoreOnce.Controls
{
  public class ReplicationScheduleEditorCell : Control
  {
    public static readonly DependencyProperty CheckedBackgroundProperty = RegisterProperty<Brush, ReplicationScheduleEditorCell>("CheckedBackground", new SolidColorBrush(Colors.DodgerBlue));

    public static readonly DependencyProperty IsCheckedProperty = RegisterProperty<bool, ReplicationScheduleEditorCell>("IsChecked", false);

    public ReplicationScheduleEditorCell()
    {
      this.DefaultStyleKey = typeof(ReplicationScheduleEditorCell);
    }

    internal ReplicationScheduleEditor ParentEditor { get; set; }

    internal int CellRow { get; set; }

    public Brush CheckedBackground
    {
      get { return (Brush)GetValue(CheckedBackgroundProperty); }
      set { SetValue(CheckedBackgroundProperty, value); }
    }

    public bool IsChecked
    {
      get { return (bool)GetValue(IsCheckedProperty); }
      set { SetValue(IsCheckedProperty, value); }
    }

    protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnDependencyPropertyChanged(e);

      if (e.Property == IsCheckedProperty)
      {
        this.OnIsCheckedChanged((bool)e.OldValue, (bool)e.NewValue);
      }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      // Passing the current value as both old and new re-applies the Checked or Unchecked state to
      // the fresh template, and it also notifies ParentEditor when one is set.
      this.OnIsCheckedChanged(this.IsChecked, this.IsChecked);
    }

    protected virtual void OnIsCheckedChanged(bool oldValue, bool newValue)
    {
      this.GoToState(true, newValue ? "Checked" : "Unchecked");

      if (this.ParentEditor != null)
      {
        this.ParentEditor.OnCellChecked(this);
      }
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
      base.OnMouseLeftButtonUp(e);

      // Clicks are ignored on a cell not yet wired to an editor.
      if (this.ParentEditor == null) { return; }

      // The click toggles only when the cell is enabled and the IsWithinBounds test on the release
      // event passes.
      if (IsEnabled && this.IsWithinBounds(e))
      {
        this.ToggleState();
      }
    }

    private void ToggleState()
    {
      this.IsChecked = !this.IsChecked;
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
      this.GoToState(true, "Focused");
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
      base.OnLostFocus(e);
      this.GoToState(true, "Unfocused");
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
      base.OnKeyUp(e);

      // Unlike the mouse path, Space toggles without checking IsEnabled or ParentEditor.
      if (e.Key == Key.Space)
      {
        this.ToggleState();
      }
    }
  }
}
