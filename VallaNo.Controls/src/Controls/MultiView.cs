/*
 * Shows one of its MultiViewItem children at a time and switches between them when SelectedIndex
 * changes. A SelectedIndex change goes through OnDependencyPropertyChanged to
 * OnSelectedIndexChanged, which calls ShowElement and then raises SelectedIndexChanged. In design
 * mode, and on the first switch at runtime, ShowElement only sets visibility. Otherwise it takes
 * per-item storyboards, cached in the control's Resources and built from RevealStoryboard and
 * ObscureStoryboard, and hands the incoming and outgoing items to a TransitionQueue. On load the
 * control hides every item except the selected one and replays the selection as a change from -1.
 */
using VallaNo.Windows.Animation;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace VallaNo.Windows.Controls
{
  public class MultiView : ItemsControl<MultiViewItem>
  {
    private static Storyboard defaultReveal;
    private static Storyboard defaultObscure;
    private static DependencyProperty RevealStoryboardProperty;
    private static DependencyProperty ObscureStoryboardProperty;
    private static DependencyProperty SelectedIndexProperty;
    private static DependencyProperty StoryboardDurationProperty;

    static MultiView()
    {
      defaultReveal = CreateDefaultStoryboard(true);
      defaultObscure = CreateDefaultStoryboard(false);
      // Each property default gets its own storyboard from CreateDefaultStoryboard: reveal
      // animates Scale from 0 to 1, obscure from 1 to 0, each over half a second.
      RevealStoryboardProperty = RegisterProperty<Storyboard, MultiView>(nameof(RevealStoryboard), CreateDefaultStoryboard(true));
      ObscureStoryboardProperty = RegisterProperty<Storyboard, MultiView>(nameof(ObscureStoryboard), CreateDefaultStoryboard(false));
      // -1 means nothing has been selected yet. The SelectedIndex setter never stores -1, because
      // it clamps to 0 and above.
      SelectedIndexProperty = RegisterProperty<int, MultiView>(nameof(SelectedIndex), -1);
      StoryboardDurationProperty = RegisterProperty<TimeSpan?, MultiView>(nameof(StoryboardDuration), TimeSpan.FromSeconds(0.5));
      DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiView), new FrameworkPropertyMetadata(typeof(MultiView)));
    }

    public MultiView()
    {
    }
    /// <summary>
    /// 当选择的子项发生变更的时候
    /// </summary>
    public event RoutedPropertyChangedEventHandler<int> SelectedIndexChanged;
    /// <summary>
    /// Receives every animated switch from ShowElement, together with the index that becomes
    /// selected.
    /// </summary>
    private TransitionQueue queue = new TransitionQueue();
    /// <summary>
    /// Starts true, so the first ShowElement call only sets visibility without animating. That call
    /// clears the flag, and it is never set again.
    /// </summary>
    private bool suspendAnimation = true;
    /// <summary>
    /// 创建默认的故事板
    /// </summary>
    /// <param name="asReveal">是否是Reveal（初始的现实过程）</param>
    /// <returns>一个新的故事板</returns>
    private static Storyboard CreateDefaultStoryboard(bool asReveal)
    {
      // Only the target property is set here. EnsureStoryboard attaches the target element later,
      // on a storyboard built from this one, so one template serves every item.
      Storyboard sb = new Storyboard();
      sb.Duration = new Duration(TimeSpan.FromSeconds(0.5));
      DoubleAnimation da = new DoubleAnimation();
      da.SetValue(Storyboard.TargetPropertyProperty, new PropertyPath(nameof(MultiViewItem.Scale)));
      da.Duration = sb.Duration;
      da.From = asReveal ? 0 : 1;
      da.To = asReveal ? 1 : 0;
      sb.Children.Add(da);
      return sb;
    }
    /// <summary>
    /// 属性发生变更的时候载入相关变化
    /// </summary>
    /// <param name="e">DependencyPropertyChangedEventArgs</param>
    protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnDependencyPropertyChanged(e);
      // Reveal and obscure changes go to overridable hooks that do nothing here. Only a
      // SelectedIndex change starts a visible switch.
      if (e.Property == RevealStoryboardProperty)
        OnRevealStoryboardChanged((Storyboard)e.OldValue, (Storyboard)e.NewValue);
      else if (e.Property == ObscureStoryboardProperty)
        OnObscureStoryboardChanged((Storyboard)e.OldValue, (Storyboard)e.NewValue);
      else if (e.Property == SelectedIndexProperty)
        OnSelectedIndexChanged((int)e.OldValue, (int)e.NewValue);
    }
    /// <summary>
    /// 出现故事板发生变更的时候（禁封）
    /// </summary>
    protected virtual void OnRevealStoryboardChanged(Storyboard oldValue, Storyboard newValue)
    {
    }
    /// <summary>
    /// 消失故事板发生变更的时候（封禁）
    /// </summary>
    protected virtual void OnObscureStoryboardChanged(Storyboard oldValue, Storyboard newValue)
    {
    }
    /// <summary>
    /// 选择索引发生变更的时候
    /// </summary>
    protected virtual void OnSelectedIndexChanged(int oldValue, int newValue)
    {
      // The switch starts before listeners are told, so handlers of SelectedIndexChanged find the
      // new item already made visible.
      ShowElement(oldValue, newValue);
      SelectedIndexChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<int>(oldValue, newValue));
    }
    /// <summary>
    /// 出现的默认故事板
    /// </summary>
    public Storyboard RevealStoryboard
    {
      get { return GetValue(RevealStoryboardProperty) as Storyboard; }
      set { SetValue(RevealStoryboardProperty, value); }
    }
    /// <summary>
    /// 消失的默认故事板
    /// </summary>
    public Storyboard ObscureStoryboard
    {
      get { return GetValue(ObscureStoryboardProperty) as Storyboard; }
      set { SetValue(ObscureStoryboardProperty, value); }
    }
    /// <summary>
    /// 现在显示的子项的索引
    /// </summary>
    public int SelectedIndex
    {
      get { return (int)GetValue(SelectedIndexProperty); }
      // Clamps into 0..Items.Count-1. With 3 items, 7 becomes 2 and -4 becomes 0. With no items,
      // Min gives -1 and Max lifts it to 0.
      set { SetValue(SelectedIndexProperty, Math.Max(0, Math.Min(Items.Count - 1, value))); }
    }
    /// <summary>
    /// 故事板持续时间
    /// </summary>
    public TimeSpan? StoryboardDuration
    {
      get { return (TimeSpan?)GetValue(StoryboardDurationProperty); }
      set { SetValue(StoryboardDurationProperty, value); }
    }
    /// <summary>
    /// 执行基本的应用方法
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
    }
    /// <summary>
    /// 当控件完成载入的时候
    /// </summary>
    /// <param name="sender">System.Object</param>
    /// <param name="e">System.Windows.RoutedEventArgs</param>
    protected override void OnLoaded(object sender, RoutedEventArgs e)
    {
      base.OnLoaded(sender, e);
      // Hides all but the selected item first, so the initial state is right even though the
      // ShowElement call below only sets visibility.
      EnsureElementVisible(SelectedIndex);
      // Passing -1 as the old index means no outgoing item takes part. This call also raises
      // SelectedIndexChanged for the starting selection.
      OnSelectedIndexChanged(-1, SelectedIndex);
    }
    /// <summary>
    /// 为某一个元素确认是否有动画对象
    /// </summary>
    /// <param name="element">要查询的元素</param>
    /// <param name="asReveal">如果有，是否作为Reveal（显示）</param>
    /// <returns>一个有效（或无）的故事板</returns>
    private Storyboard EnsureStoryboard(FrameworkElement element, bool asReveal)
    {
      Storyboard sb = null;
      // The key joins the element's hash code with the storyboard kind, so each item keeps one
      // reveal and one obscure storyboard in this control's Resources. Once an item's storyboard
      // is cached, it is reused, so later changes to RevealStoryboard or ObscureStoryboard do not
      // reach that item.
      string key = string.Format("STORY_{0}_{1}", element.GetHashCode(), asReveal ? "REVEAL_STORY" : "OBSCURE_STORY");
      if (Resources.Contains(key))
        sb = Resources[key] as Storyboard;
      if (sb == null)
      {
        sb = AnimationHelper.CopyStoryboard(asReveal ? RevealStoryboard : ObscureStoryboard);
        Resources.Add(key, sb);
      }
      // Targets are set again on every call, so each child animation drives the element passed in,
      // even for a cached storyboard.
      if (sb != null)
        for (int i = 0; i < sb.Children.Count; i++)
          Storyboard.SetTarget(sb.Children[i], element);
      return sb;
    }
    /// <summary>
    /// 确保选择的元素是可见的，其他元素不可见
    /// </summary>
    /// <param name="which">现在选择的元素的索引</param>
    private void EnsureElementVisible(int which)
    {
      // An item is visible only where its position equals which. An index out of range, such as
      // -1, hides every item.
      for (int i = 0; i < VisualItems.Count; i++)
        VisualItems[i].Visibility = ControlUtility.BoolToVisibility(which == i);
    }
    /// <summary>
    /// 显示对应索引的元素，隐藏另一个元素
    /// </summary>
    /// <param name="oldIndex">原始索引</param>
    /// <param name="newIndex">新索引</param>
    private void ShowElement(int oldIndex, int newIndex)
    {
      // Design mode skips animation on every switch, and at runtime the first switch does too.
      if (ControlUtility.IsInDesignMode || suspendAnimation)
      {
        suspendAnimation = false;
        EnsureElementVisible(newIndex);
        return;
      }
      Storyboard oldHide = null, newShow = null;
      MultiViewItem oldElement = null, newElement = null;

      // An out-of-range old index, such as -1 from OnLoaded, leaves oldElement and oldHide null,
      // so nothing is animated out.
      if (oldIndex >= 0 && oldIndex < VisualItems.Count)
      {
        oldElement = VisualItems[oldIndex];
        if (oldElement != null)
        {
          oldHide = EnsureStoryboard(oldElement, false);
          // The outgoing item is kept visible so it stays on screen while its obscure storyboard
          // runs.
          oldElement.Visibility = Visibility.Visible;
        }
      }
      if (newIndex >= 0 && newIndex < VisualItems.Count)
      {
        newElement = VisualItems[newIndex];
        if (newElement != null)
        {
          newShow = EnsureStoryboard(newElement, true);
          // The incoming item must be visible before its reveal storyboard plays.
          newElement.Visibility = Visibility.Visible;

        }
      }

      if (newElement != null && newShow != null)
      {
        // When neither storyboard holds any animation there is nothing to play, so visibility is
        // set directly and nothing is queued.
        if (newShow.Children.Count == 0)
          if (oldHide == null || oldHide.Children.Count == 0)
          {
            EnsureElementVisible(newIndex);
            return;
          }
        // oldElement and oldHide may still be null here, for example when the old index was out of
        // range.
        queue.Enqueue(newElement, newShow, oldElement, oldHide, newIndex);
      }
    }
  }
}
