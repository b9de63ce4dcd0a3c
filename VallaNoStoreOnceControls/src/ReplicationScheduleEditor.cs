/*
 * Edits which days of the week a ReplicationSchedule has enabled, through seven template cells
 * named Sunday to Saturday. Update copies each day's Enabled flag into its cell when Schedule
 * changes or the template is applied. When a cell's IsChecked changes, the cell calls
 * OnCellChecked and Update pastes every cell's state back into the schedule. Both directions share
 * the lockUpdates flag, so the cell callbacks raised while copying are ignored. Day labels come
 * from the current culture.
 */
#region

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using VallaNo.StoreOnce.Data;
using VallaNo.Windows;
using VallaNo.Windows.Controls;
using Control = VallaNo.Windows.Controls.Control;

#endregion

namespace VallaNo.StoreOnce.Controls
{
  public class ReplicationScheduleEditor : Control
  {
    public static readonly DependencyProperty ScheduleProperty = RegisterProperty<ReplicationSchedule, ReplicationScheduleEditor>("Schedule", ReplicationSchedule.Empty);

    /// <summary>
    /// True while Update runs, so a nested Update call returns without doing anything, such as the
    /// one a cell raises when its IsChecked is set during a copy.
    /// </summary>
    private bool lockUpdates;
    private Grid LayoutRoot;

    /// <summary>
    /// Template parts; each may be null when the template lacks that part, so every use is guarded.
    /// </summary>
    private ReplicationScheduleEditorCell Sunday;
    private ReplicationScheduleEditorCell Monday;
    private ReplicationScheduleEditorCell Tuesday;
    private ReplicationScheduleEditorCell Wednesday;
    private ReplicationScheduleEditorCell Thursday;
    private ReplicationScheduleEditorCell Friday;
    private ReplicationScheduleEditorCell Saturday;

    public ReplicationScheduleEditor()
    {
      DefaultStyleKey = typeof(ReplicationScheduleEditor);
    }

    public ReplicationSchedule Schedule
    {
      get { return (ReplicationSchedule)GetValue(ScheduleProperty); }
      set { SetValue(ScheduleProperty, value); }
    }

    protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnDependencyPropertyChanged(e);

      if (e.Property == ScheduleProperty)
      {
        this.OnScheduleChanged((ReplicationSchedule)e.OldValue, (ReplicationSchedule)e.NewValue);
      }
    }

    protected virtual void OnScheduleChanged(ReplicationSchedule oldValue, ReplicationSchedule newValue)
    {
      this.Update(StateDirections.Copy);
    }

    /// <summary>
    /// Copy moves the schedule's flags into the cells and Paste moves the cells' states into the
    /// schedule; nothing happens when Schedule is null or another Update is already running.
    /// </summary>
    protected void Update(StateDirections direction = StateDirections.Copy)
    {
      try
      {
        if (this.Schedule != null && !this.lockUpdates)
        {
          this.lockUpdates = true;

          if (this.Name == "RoutingSchedule")
          {
            Console.WriteLine(this.Schedule);
          }

          if (direction == StateDirections.Copy)
          {
            // Setting IsChecked makes the cell call OnCellChecked, whose Paste is blocked by the
            // lock set above.
            if (this.Sunday != null) { this.Sunday.IsChecked = this.Schedule.Sunday.Enabled; }
            if (this.Monday != null) { this.Monday.IsChecked = this.Schedule.Monday.Enabled; }
            if (this.Tuesday != null) { this.Tuesday.IsChecked = this.Schedule.Tuesday.Enabled; }
            if (this.Wednesday != null) { this.Wednesday.IsChecked = this.Schedule.Wednesday.Enabled; }
            if (this.Thursday != null) { this.Thursday.IsChecked = this.Schedule.Thursday.Enabled; }
            if (this.Friday != null) { this.Friday.IsChecked = this.Schedule.Friday.Enabled; }
            if (this.Saturday != null) { this.Saturday.IsChecked = this.Schedule.Saturday.Enabled; }
          }
          else if (direction == StateDirections.Paste)
          {
            // Writes into the current schedule object in place; the Schedule property itself is
            // not set, so OnScheduleChanged does not run.
            if (this.Sunday != null) { this.Schedule.Sunday.Enabled = this.Sunday.IsChecked; }
            if (this.Monday != null) { this.Schedule.Monday.Enabled = this.Monday.IsChecked; }
            if (this.Tuesday != null) { this.Schedule.Tuesday.Enabled = this.Tuesday.IsChecked; }
            if (this.Wednesday != null) { this.Schedule.Wednesday.Enabled = this.Wednesday.IsChecked; }
            if (this.Thursday != null) { this.Schedule.Thursday.Enabled = this.Thursday.IsChecked; }
            if (this.Friday != null) { this.Schedule.Friday.Enabled = this.Friday.IsChecked; }
            if (this.Saturday != null) { this.Schedule.Saturday.Enabled = this.Saturday.IsChecked; }
          }
          this.lockUpdates = false;
        }
      }
      catch (Exception ex)
      {
        // Clears the lock on failure so one exception does not leave every later Update ignored.
        this.lockUpdates = false;
        Trace.WriteLine(ex);
      }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      this.LayoutRoot = this.GetTemplateChild<Grid>("LayoutRoot", false);

      this.PopulateLabels();

      this.Sunday = this.GetTemplateChild<ReplicationScheduleEditorCell>("Sunday", false);
      this.Monday = this.GetTemplateChild<ReplicationScheduleEditorCell>("Monday", false);
      this.Tuesday = this.GetTemplateChild<ReplicationScheduleEditorCell>("Tuesday", false);
      this.Wednesday = this.GetTemplateChild<ReplicationScheduleEditorCell>("Wednesday", false);
      this.Thursday = this.GetTemplateChild<ReplicationScheduleEditorCell>("Thursday", false);
      this.Friday = this.GetTemplateChild<ReplicationScheduleEditorCell>("Friday", false);
      this.Saturday = this.GetTemplateChild<ReplicationScheduleEditorCell>("Saturday", false);

      // Cells are wired to this editor before the copy below, so later toggles reach the schedule,
      // and the copy then brings the cells in line with the current schedule.
      if (this.Sunday != null) { this.Sunday.ParentEditor = this; }
      if (this.Monday != null) { this.Monday.ParentEditor = this; }
      if (this.Tuesday != null) { this.Tuesday.ParentEditor = this; }
      if (this.Wednesday != null) { this.Wednesday.ParentEditor = this; }
      if (this.Thursday != null) { this.Thursday.ParentEditor = this; }
      if (this.Friday != null) { this.Friday.ParentEditor = this; }
      if (this.Saturday != null) { this.Saturday.ParentEditor = this; }

      this.Update(StateDirections.Copy);
    }

    private void PopulateLabels()
    {
      if (this.LayoutRoot != null)
      {
        // AbbreviatedDayNames is ordered by DayOfWeek, so index 0 is Sunday: in an English culture
        // "Sun" goes to column 0 and "Sat" to column 6.
        string[] labels = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames;
        int index = 0;
        foreach (string s in labels)
        {
          TextBlock block = new TextBlock();

          block.Text = s;
          block.TextAlignment = TextAlignment.Center;
          block.VerticalAlignment = VerticalAlignment.Center;
          // The labels take the editor's Foreground at this moment, and a later Foreground change
          // does not reach them.
          block.Foreground = this.Foreground;

          Grid.SetColumn(block, index);
          this.LayoutRoot.Children.Add(block);
          index++;
        }
      }
    }

    /// <summary>
    /// Each cell calls this after every IsChecked change; the cell argument is not used, since
    /// Paste re-reads all seven cells.
    /// </summary>
    internal void OnCellChecked(ReplicationScheduleEditorCell cell)
    {
      this.Update(StateDirections.Paste);
    }
  }
}
