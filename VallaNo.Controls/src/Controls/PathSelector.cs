/*
 * Lets the user pick a file or folder path, either by typing into a text box or through a browse
 * dialog, and keeps Path and the text box in step. Text changes write Path. Path changes write the
 * text back only when it differs, which keeps the two from updating each other without end.
 * SelectionKind chooses between a folder picker from the Windows API Code Pack and the Win32
 * OpenFileDialog. Each Path change raises PathChanged, and exceptions from the dialogs and from
 * the change handling are caught inside the control.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.Win32;

namespace VallaNo.Windows.Controls
{
  public class PathSelector : Control
  {
    public static readonly DependencyProperty SelectionKindProperty = RegisterProperty<PathSelectionKinds, PathSelector>(nameof(SelectionKind), PathSelectionKinds.File);
    public static readonly DependencyProperty PathProperty = RegisterProperty<string, PathSelector>(nameof(Path), string.Empty);
    public static readonly DependencyProperty FilterProperty = RegisterProperty<string, PathSelector>(nameof(Filter), FrameworkResources.DefaultFileFilter);
    public static readonly DependencyProperty DialogTitleProperty = RegisterProperty<string, PathSelector>(nameof(DialogTitle), FrameworkResources.DefaultFileDialogTitle);
    /// <summary>
    /// True by default, so the text box only shows the path until IsReadOnly is turned off, and the
    /// browse dialog is the way to change it.
    /// </summary>
    public static readonly DependencyProperty IsReadOnlyProperty = RegisterProperty<bool, PathSelector>(nameof(IsReadOnly), true);
    public event RoutedPropertyChangedEventHandler<string> PathChanged;

    /// <summary>
    /// 设置默认样式
    /// </summary>
    public PathSelector()
    {
      DefaultStyleKey = typeof(PathSelector);
    }
    /// <summary>
    /// 获取或设置路径
    /// </summary>
    public string Path
    {
      get { return (string)GetValue(PathProperty); }
      set { SetValue(PathProperty, value); }
    }
    /// <summary>
    /// 路径选择类型
    /// </summary>
    public PathSelectionKinds SelectionKind
    {
      get { return (PathSelectionKinds)GetValue(SelectionKindProperty); }
      set { SetValue(SelectionKindProperty, value); }
    }
    /// <summary>
    /// 文件筛选器
    /// </summary>
    public string Filter
    {
      get { return (string)GetValue(FilterProperty); }
      set { SetValue(FilterProperty, value); }
    }
    /// <summary>
    /// 对话框标题
    /// </summary>
    public string DialogTitle
    {
      get { return (string)GetValue(DialogTitleProperty); }
      set { SetValue(DialogTitleProperty, value); }
    }
    /// <summary>
    /// 是否只读
    /// </summary>
    public bool IsReadOnly
    {
      get { return (bool)GetValue(IsReadOnlyProperty); }
      set { SetValue(IsReadOnlyProperty, value); }
    }
    /// <summary>
    /// 当属性发生变更的时候
    /// </summary>
    /// <param name="e">当属性发生变化后的事件数据</param>
    protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnDependencyPropertyChanged(e);
      if (e.Property == PathProperty)
        OnPathChanged((string)e.OldValue, (string)e.NewValue);
      else if (e.Property == IsReadOnlyProperty)
        OnIsReadOnlyChanged((bool)e.OldValue, (bool)e.NewValue);
    }
    #region 模板

    private TextBox ValueBox;
    private Button BrowseButton;
    /// <summary>
    /// 当控件应用模板的时候
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      // Both parts are looked up with false and null-checked, so without them the control simply
      // has no typing box or browse button.
      ValueBox = GetTemplateChild<TextBox>("ValueBox", false);
      if (ValueBox != null)
      {
        ValueBox.IsReadOnly = IsReadOnly;
        ValueBox.TextChanged += OnValueTextChanged;
      }
      BrowseButton = GetTemplateChild<Button>("BrowseButton", false);
      if (BrowseButton != null)
      {
        BrowseButton.Click += OnBrowseForPath;
        // The button shows the default dialog title resource, not the DialogTitle property.
        BrowseButton.Content = FrameworkResources.DefaultFileDialogTitle;
      }
      // Copies the current Path into the new text box and raises PathChanged with equal old and
      // new values.
      OnPathChanged(Path, Path);
    }
    /// <summary>
    /// 当数值发生变化时
    /// </summary>
    private void OnValueTextChanged(object sender, TextChangedEventArgs e)
    {
      if (ValueBox != null)
        Path = ValueBox.Text;
    }
    /// <summary>
    /// 当只读属性发生变更时
    /// </summary>
    private void OnIsReadOnlyChanged(bool oldValue, bool newValue)
    {
      // Keeps the text box in step with later changes. OnApplyTemplate copies the value that is
      // current when the template is applied.
      if (ValueBox != null)
        ValueBox.IsReadOnly = newValue;
    }
    /// <summary>
    /// 启动浏览选择对话框
    /// </summary>
    private void OnBrowseForPath(object sender, RoutedEventArgs e)
    {
      try
      {
        if (SelectionKind == PathSelectionKinds.Directory)
        {
          // An empty Path passes an empty initial directory, leaving the starting folder to the
          // dialog.
          CommonOpenFileDialog dialog = new CommonOpenFileDialog() { IsFolderPicker = true, InitialDirectory = string.IsNullOrEmpty(Path) ? string.Empty : Path };
          if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            Path = dialog.FileName;
        }
        else
        {
          OpenFileDialog dialog = new OpenFileDialog();
          dialog.Filter = Filter;
          dialog.FilterIndex = 0;
          dialog.Title = DialogTitle;
          // With CheckFileExists set, the dialog does not accept a name that is not an existing
          // file.
          dialog.CheckFileExists = true;
          // ShowDialog returns a nullable bool, and only true changes Path. A cancel leaves Path
          // as it was.
          if (dialog.ShowDialog() == true)
            Path = dialog.FileName;
        }
      }
      catch(Exception ex)
      {
        // Dialog failures go to ErrorManager.Report and do not propagate out of the click handler.
        ErrorManager.Report(ex);
      }
    }
    /// <summary>
    /// 路径变更的时候
    /// </summary>
    protected virtual void OnPathChanged(string oldValue, string newValue)
    {
      try
      {
        if ((ValueBox != null) && (ValueBox.Text != newValue))
          ValueBox.Text = (string.IsNullOrEmpty(newValue)) ? string.Empty : newValue;
        PathChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<string>(oldValue, newValue));
      }
      catch (Exception ex)
      {
        // Exceptions from writing the text or from PathChanged handlers are written to the trace
        // output and not rethrown.
        Trace.WriteLine(ex);
      }
    }

    #endregion
  }
}
