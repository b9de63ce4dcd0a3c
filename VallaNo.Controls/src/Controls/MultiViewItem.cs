/*
 * Gives a content item a set of transform properties that storyboards can animate, and MultiView's
 * default transitions drive its Scale. The constructor builds one TransformGroup of translate,
 * rotate, skew and scale transforms, centred on the item. Each property change is then routed to
 * the matching transform. Scale is a shortcut that writes both ScaleX and ScaleY, which in turn
 * reach the ScaleTransform. The CLR setters clamp or wrap a value before storing it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VallaNo.Windows.Controls
{
  public class MultiViewItem : ContentControl
  {
    public static readonly DependencyProperty ScaleProperty;
    public static readonly DependencyProperty ScaleXProperty;
    public static readonly DependencyProperty ScaleYProperty;
    public static readonly DependencyProperty AngleProperty;
    public static readonly DependencyProperty SkewXProperty;
    public static readonly DependencyProperty SkewYProperty;
    public static readonly DependencyProperty XProperty;
    public static readonly DependencyProperty YProperty;
    /// <summary>
    /// The four transforms below are children of this group and are changed only by the property
    /// handlers.
    /// </summary>
    private TransformGroup transGroup;
    private ScaleTransform scale;
    private RotateTransform rotate;
    private TranslateTransform translate;
    private SkewTransform skew;
    static MultiViewItem()
    {
      // Defaults of 1 for scale and 0 for angle, skew and offset leave the item drawn unchanged.
      ScaleProperty = RegisterProperty<double, MultiViewItem>(nameof(Scale), 1.0);
      ScaleXProperty = RegisterProperty<double, MultiViewItem>(nameof(ScaleX), 1.0);
      ScaleYProperty = RegisterProperty<double, MultiViewItem>(nameof(ScaleY), 1.0);
      AngleProperty = RegisterProperty<double, MultiViewItem>(nameof(Angle), 0.0);
      SkewXProperty = RegisterProperty<double, MultiViewItem>(nameof(SkewX), 0.0);
      SkewYProperty = RegisterProperty<double, MultiViewItem>(nameof(SkewY), 0.0);
      XProperty = RegisterProperty<double, MultiViewItem>(nameof(X), 0.0);
      YProperty = RegisterProperty<double, MultiViewItem>(nameof(Y), 0.0);
      DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiViewItem), new FrameworkPropertyMetadata(typeof(MultiViewItem)));
    }
    /// <summary>
    /// 初始化应用特效
    /// </summary>
    public MultiViewItem()
    {
      // Puts the origin at the centre, so scaling and rotation happen around the middle of the
      // item and not its top-left corner.
      RenderTransformOrigin = new Point(0.5, 0.5);
      transGroup = new TransformGroup();
      translate = new TranslateTransform();
      // TransformGroup applies its children in insertion order: translate, then rotate, then skew,
      // then scale.
      transGroup.Children.Add(translate);

      rotate = new RotateTransform();
      transGroup.Children.Add(rotate);

      skew = new SkewTransform();
      transGroup.Children.Add(skew);

      scale = new ScaleTransform();
      transGroup.Children.Add(scale);
      RenderTransform = transGroup;
    }
    /// <summary>
    /// 等比例缩放
    /// </summary>
    public double Scale
    {
      get { return (double)GetValue(ScaleProperty); }
      // Negative values become 0. The clamp is only in this setter, so values set through
      // SetValue, bindings or animations skip it.
      set { SetValue(ScaleProperty, Math.Max(0, value)); }
    }
    /// <summary>
    /// 水平缩放
    /// </summary>
    public double ScaleX
    {
      get { return (double)GetValue(ScaleXProperty); }
      set { SetValue(ScaleXProperty, Math.Max(0, value)); }
    }
    /// <summary>
    /// 垂直缩放
    /// </summary>
    public double ScaleY
    {
      get { return (double)GetValue(ScaleYProperty); }
      set { SetValue(ScaleYProperty, Math.Max(0, value)); }
    }
    /// <summary>
    /// 旋转角
    /// </summary>
    public double Angle
    {
      get { return (double)GetValue(AngleProperty); }
      // Wraps by remainder and keeps the sign: 370 becomes 10, and -370 becomes -10.
      set { SetValue(AngleProperty, value % 360); }
    }
    /// <summary>
    /// X上的斜张角
    /// </summary>
    public double SkewX
    {
      get { return (double)GetValue(SkewXProperty); }
      // Limits the angle to 0..45 degrees: 60 becomes 45, and -5 becomes 0.
      set { SetValue(SkewXProperty, Math.Max(0, Math.Min(45, value))); }
    }
    /// <summary>
    /// Y上的斜张角
    /// </summary>
    public double SkewY
    {
      get { return (double)GetValue(SkewYProperty); }
      set { SetValue(SkewYProperty, Math.Max(0, Math.Min(45, value))); }
    }
    /// <summary>
    /// X上的位移
    /// </summary>
    public double X
    {
      get { return (double)GetValue(XProperty); }
      set { SetValue(XProperty, value); }
    }
    /// <summary>
    /// Y上的位移
    /// </summary>
    public double Y
    {
      get { return (double)GetValue(YProperty); }
      set { SetValue(YProperty, value); }
    }
    /// <summary>
    /// 当属性更改的时候
    /// </summary>
    protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnDependencyPropertyChanged(e);
      // SkewX and SkewY share one handler, and so do X and Y, because each of these handlers
      // copies both current values.
      if (e.Property == ScaleProperty)
        OnScaleChanged((double)e.OldValue, (double)e.NewValue);
      else if (e.Property == ScaleXProperty)
        OnScaleXChanged((double)e.OldValue, (double)e.NewValue);
      else if (e.Property == ScaleYProperty)
        OnScaleYChanged((double)e.OldValue, (double)e.NewValue);
      else if (e.Property == SkewXProperty || e.Property == SkewYProperty)
        OnSkewChanged();
      else if (e.Property == XProperty || e.Property == YProperty)
        OnTranslateChanged();
      else if (e.Property == AngleProperty)
        OnAngleChanged((double)e.OldValue, (double)e.NewValue);
    }
    /// <summary>
    /// 等比例缩放变化的时候
    /// </summary>
    /// <param name="oldValue">原始值</param>
    /// <param name="newValue">新值</param>
    protected virtual void OnScaleChanged(double oldValue, double newValue)
    {
      // Setting Scale overwrites both axes. A later ScaleX or ScaleY change does not flow back
      // into Scale, so the two can differ.
      ScaleX = ScaleY = newValue;
    }
    /// <summary>
    /// X轴缩放变化的时候
    /// </summary>
    /// <param name="oldValue">原始值</param>
    /// <param name="newValue">新值</param>
    protected virtual void OnScaleXChanged(double oldValue, double newValue)
    {
      // Because Scale reaches the ScaleTransform only through ScaleX and ScaleY, this handler and
      // OnScaleYChanged do the actual drawing change.
      scale.ScaleX = newValue;
    }
    /// <summary>
    /// Y轴缩放变化的时候
    /// </summary>
    /// <param name="oldValue">原始值</param>
    /// <param name="newValue">新值</param>
    protected virtual void OnScaleYChanged(double oldValue, double newValue)
    {
      scale.ScaleY = newValue;
    }
    /// <summary>
    /// 斜张角变化的时候
    /// </summary>
    protected virtual void OnSkewChanged()
    {
      // Reads both properties rather than only the changed one, so after either changes the
      // SkewTransform holds both current values.
      skew.AngleX = SkewX;
      skew.AngleY = SkewY;
    }
    /// <summary>
    /// 位移变化的时候
    /// </summary>
    protected virtual void OnTranslateChanged()
    {
      translate.X = X;
      translate.Y = Y;
    }
    /// <summary>
    /// 角度变化
    /// </summary>
    /// <param name="oldValue">原始值</param>
    /// <param name="newValue">新值</param>
    protected virtual void OnAngleChanged(double oldValue, double newValue)
    {
      // When Angle is set through its setter, this receives the value already wrapped to below 360
      // in magnitude.
      rotate.Angle = newValue;
    }

  }
}
