/*
 * Edits a number in a text box with up and down repeat buttons and with the arrow and page keys,
 * keeping it rounded and within Minimum and Maximum. Buttons, keys and typed text all end in
 * FormatValue, which rounds to DecimalDigits and then clamps. Setting Value re-enters
 * OnValueChanged. If the value is not yet formatted, that handler sets it again; otherwise it
 * writes the value to the text box and raises ValueChanged. Holding a spin button grows the step
 * by a factor that resets when the button loses mouse capture. Typed text is read back only when
 * the box loses focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace VallaNo.Windows.Controls
{
  [TemplatePart(Name = "TextBox", Type = typeof(TextBox))]
  [TemplatePart(Name = "UpButton", Type = typeof(RepeatButton))]
  [TemplatePart(Name = "DownButton", Type = typeof(RepeatButton))]
  public class NumericUpDown : Control
  {
    public static readonly DependencyProperty DecimalDigitsProperty;
    public static readonly DependencyProperty ValueProperty;
    public static readonly DependencyProperty MinimumProperty;
    public static readonly DependencyProperty MaximumProperty;
    public static readonly DependencyProperty SmallChangeProperty;
    public static readonly DependencyProperty LargeChangeProperty;
    private RepeatButton UpButton;
    private RepeatButton DownButton;
    private TextBox TextBox;
    /// <summary>
    /// While true, a focus loss on the text box does not reparse its text. Spin clicks set it, and
    /// OnEndScrolling clears it.
    /// </summary>
    private bool lockUpdates;
    /// <summary>
    /// 当数值发生变化的时候
    /// </summary>
    public event EventHandler<EventArgs<double>> ValueChanged;
    static NumericUpDown()
    {
      // -1 turns rounding off in FormatValue, leaving only the clamp to the range.
      DecimalDigitsProperty = RegisterProperty<int, NumericUpDown>(nameof(DecimalDigits), -1);
      ValueProperty = RegisterProperty<double, NumericUpDown>(nameof(Value), 0.0);
      MinimumProperty = RegisterProperty<double, NumericUpDown>(nameof(Minimum), 0.0);
      MaximumProperty = RegisterProperty<double, NumericUpDown>(nameof(Maximum), 100.0);
      SmallChangeProperty = RegisterProperty<double, NumericUpDown>(nameof(SmallChange), 1.0);
      LargeChangeProperty = RegisterProperty<double, NumericUpDown>(nameof(LargeChange), 10.0);
      DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(typeof(NumericUpDown)));
    }
    /// <summary>
    /// 记录更改速度的因子
    /// </summary>
    private double acceleration = 1.0;
    /// <summary>
    /// 初始化上下框结构
    /// </summary>
    public NumericUpDown()
    {
    }
    /// <summary>
    /// 小数点位数，小于0的时候表示默认
    /// </summary>
    public int DecimalDigits
    {
      get { return (int)GetValue(DecimalDigitsProperty); }
      set { SetValue(DecimalDigitsProperty, value); }
    }
    /// <summary>
    /// 用小步长变化的时候每次变化的值，默认是1
    /// </summary>
    public double SmallChange
    {
      get { return (double)GetValue(SmallChangeProperty); }
      set { SetValue(SmallChangeProperty, value); }
    }
    /// <summary>
    /// 用大步长变化的时候每次变化的值，默认是10
    /// </summary>
    public double LargeChange
    {
      get { return (double)GetValue(LargeChangeProperty); }
      set { SetValue(LargeChangeProperty, value); }
    }
    /// <summary>
    /// 获取或设置上下框的值
    /// </summary>
    public double Value
    {
      get { return (double)GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }
    /// <summary>
    /// 获取或设置上下框的最小值
    /// </summary>
    public double Minimum
    {
      get { return (double)GetValue(MinimumProperty); }
      set
      {
        // A value above Maximum moves Maximum instead. With Minimum 0 and Maximum 100, setting
        // Minimum to 150 leaves Minimum at 0 and sets Maximum to 150. This setter never makes
        // Minimum exceed Maximum.
        if (value > Maximum)
          SetValue(MaximumProperty, value);
        else
          SetValue(MinimumProperty, value);
        // Value is refitted to the new range. For example, Value 5 becomes 10 after Minimum is set
        // to 10.
        var result = FormatValue(Value);
        if (result != Value)
          Value = result;
      }
    }
    /// <summary>
    /// 获取或设置上下框的最大值
    /// </summary>
    public double Maximum
    {
      get { return (double)GetValue(MaximumProperty); }
      set
      {
        // A value below Minimum moves Minimum instead. With Minimum 0 and Maximum 100, setting
        // Maximum to -5 leaves Maximum at 100 and sets Minimum to -5.
        if (value < Minimum)
          SetValue(MinimumProperty, value);
        else
          SetValue(MaximumProperty, value);
        var result = FormatValue(Value);
        if (result != Value)
          Value = result;
      }
    }
    /// <summary>
    /// 当属性发生变化的时候
    /// </summary>
    protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnDependencyPropertyChanged(e);
      if (e.Property == DecimalDigitsProperty)
        OnDecimalDigitsChanged((int)e.OldValue, (int)e.NewValue);
      else if (e.Property == ValueProperty)
        OnValueChanged((double)e.OldValue, (double)e.NewValue);
    }
    /// <summary>
    /// 当数值发生变化的时候
    /// </summary>
    protected virtual void OnValueChanged(double oldValue, double newValue)
    {
      // A value that is out of range or unrounded is replaced, and this handler runs again for the
      // replacement. With Maximum 100, setting 120 stores 100, and the second pass updates the
      // text and reports 100. The 120 is never reported.
      var formatValue = FormatValue(newValue);
      if (formatValue != Value)
      {
        Value = formatValue;
        return;
      }
      if (TextBox != null)
      {
        // The flag is held only while the text is written back.
        lockUpdates = true;
        TextBox.Text = Value.ToString();
        lockUpdates = false;
      }
      // Raised only once the value is formatted, so listeners receive the corrected number.
      ValueChanged?.Invoke(this, new EventArgs<double>(newValue));
    }
    /// <summary>
    /// 当应用模板的时候，设置按钮的事件绑定逻辑
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      // These template parts are expected to be present, since their events are hooked without a
      // null check.
      UpButton = GetTemplateChild<RepeatButton>("UpButton");
      UpButton.Click += OnChangeBySpin;
      UpButton.LostMouseCapture += OnEndScrolling;
      DownButton = GetTemplateChild<RepeatButton>("DownButton");
      DownButton.Click += OnChangeBySpin;
      DownButton.LostMouseCapture += OnEndScrolling;
      TextBox = GetTemplateChild<TextBox>("TextBox");
      TextBox.LostFocus += OnTextBoxLostFocus;
      TextBox.KeyDown += OnTextBoxKeyDown;
      // Pushes the current value into the new text box and raises ValueChanged once, even though
      // the value itself did not change.
      OnValueChanged(Value, Value);
    }
    /// <summary>
    /// 当小数位数发生变化的时候
    /// </summary>
    protected virtual void OnDecimalDigitsChanged(int oldValue, int newValue)
    {
      // Re-rounds the stored value to the new digit count. With DecimalDigits set to 2, 3.14159
      // becomes 3.14.
      Value = FormatValue(Math.Max(Minimum, Math.Min(Maximum, Value)));
    }
    #region Helper函数

    /// <summary>
    /// 当文本框被键入的时候
    /// </summary>
    private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
    {
      // Keys reach ProcessKeyDown from here only while the text box has focus. OnKeyDown covers
      // the other case, so a key is not applied twice as it bubbles up from the text box.
      if ((TextBox != null) && TextBox.IsFocused)
        ProcessKeyDown(e);
    }
    /// <summary>
    /// 当文本框失去焦点的时候
    /// </summary>
    private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
    {
      // Text typed into the box takes effect only here, when focus leaves the box.
      if (!lockUpdates)
        TryFormatFromText();
    }
    /// <summary>
    /// 当结束滚动数值的时候
    /// </summary>
    private void OnEndScrolling(object sender, MouseEventArgs e)
    {
      // Losing mouse capture marks the end of a press on a spin button. Focus returns to the text
      // box, and the step size starts again from 1.
      if (TextBox != null)
        TextBox.Focus();
      acceleration = 1.0;
      lockUpdates = false;
    }
    /// <summary>
    /// 点击上下按钮的时候
    /// </summary>
    private void OnChangeBySpin(object sender, RoutedEventArgs e)
    {
      var direction = 0.0;
      // The direction comes from which button raised the click. Any other sender changes nothing.
      if (sender == UpButton)
        direction = 1;
      else if (sender == DownButton)
        direction = -1;
      if (direction != 0)
      {
        lockUpdates = true;
        // SmallChange is not used here. Steps grow by 1.618 for each repeat, giving 1, 1.618,
        // 2.618, 4.236 and 6.854, and are then capped at LargeChange, so with the default 10 every
        // later step is 10.
        ChangeValueBy(direction * acceleration);
        acceleration *= 1.618;
        if (acceleration < -LargeChange)
          acceleration = -LargeChange;
        if (acceleration > LargeChange)
          acceleration = LargeChange;
      }
    }
    /// <summary>
    /// 尝试更具文本框值设置上下框值
    /// </summary>
    protected virtual void TryFormatFromText()
    {
      if (TextBox != null)
      {
        double parsed = 0;
        // Double.TryParse uses the current culture's number format. A parsed value is rounded and
        // clamped, and the change handler then rewrites the text.
        if (Double.TryParse(TextBox.Text, out parsed))
          SetValue(ValueProperty, FormatValue(parsed));
        else
          TextBox.Text = string.Format("{0}", FormatValue(Value));
      }
    }
    /// <summary>
    /// 处理键盘按键事件
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown(e);
      if ((TextBox != null) && !TextBox.IsFocused)
        ProcessKeyDown(e);
    }
    /// <summary>
    /// 处理键盘按键事件
    /// </summary>
    private void ProcessKeyDown(KeyEventArgs e)
    {
      // Up and Down step by SmallChange, and Prior and Next, the PageUp and PageDown keys, step by
      // LargeChange. Other keys are ignored and are not marked handled.
      switch (e.Key)
      {
        case Key.Up:
          ChangeValueBy(SmallChange);
          break;
        case Key.Prior:
          ChangeValueBy(LargeChange);
          break;
        case Key.Down:
          ChangeValueBy(-SmallChange);
          break;
        case Key.Next:
          ChangeValueBy(-LargeChange);
          break;
      }
    }
    /// <summary>
    /// 格式化数值
    /// </summary>
    /// <param name="amount">指定的值的加量</param>
    private void ChangeValueBy(double amount)
    {
      // The sum is rounded and clamped. With Value 98, LargeChange 10 and Maximum 100, Page Up
      // gives 100.
      double newValue = Value + amount;
      Value = FormatValue(newValue);

    }
    /// <summary>
    /// 格式化数值
    /// </summary>
    /// <param name="rawValue">原始值</param>
    /// <returns>处理过的值</returns>
    private double FormatValue(double rawValue)
    {
      // Rounding goes through decimal, whose Math.Round rounds a midpoint to the even digit: 2.345
      // with 2 digits gives 2.34. Math.Round accepts 0 to 28 digits, and a larger DecimalDigits
      // makes it throw. Magnitudes too large for decimal skip rounding.
      if (DecimalDigits >= 0 && Math.Abs(rawValue) < (double)decimal.MaxValue)
        rawValue = Convert.ToDouble(Math.Round(Convert.ToDecimal(rawValue), DecimalDigits));
      // The clamp is applied last, so a rounded value can never leave the range.
      return Math.Max(Minimum, Math.Min(Maximum, rawValue));
    }
    #endregion
  }
}
