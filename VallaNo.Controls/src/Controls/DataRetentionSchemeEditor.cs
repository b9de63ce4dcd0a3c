/*
 * Provides an editable grid view of a data retention scheme: one column per day, a header row of
 * weekday names, and four cell rows holding the day's type and its full, differential and
 * incremental flags. OnApplyTemplate looks up the named template parts and wires their events. It
 * then replays the current scheme through OnSchemeChanged, which rebuilds the grid, copies
 * retention counts into the spinners and refreshes the duration, model, summary, warning and
 * legend panels. Dependency property changes are routed by OnDependencyPropertyChanged to the
 * matching update method. Cells report edits back through OnCellStateChanged, which spreads the
 * edit over a dragged selection rectangle and, when enabled, to the same weekday in other weeks,
 * then recomputes interval flags, summary and warnings. The scheme object is edited in place, and
 * the bands list shared by grid building, hit testing and selection is refilled on every viewport
 * rebuild.
 */
using VallaNo.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media;
using VallaNo.Windows;
using VallaNo.Windows.Primitives;


namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// Control used to edit data retention schemes.
    /// </summary>
    public class DataRetentionSchemeEditor : Control
    {
        /// <summary>
        /// Fallback returned by the Scheme getter while the stored property value is null, which is
        /// the property's registered default.
        /// </summary>
        private DataRetentionScheme _DefaultScheme = StockRetentionSchemes.IncrementalDaily;

        /// <summary>
        /// Template parts stay null until OnApplyTemplate assigns them, so code that can run
        /// earlier, such as property change handlers, tests the part it touches for null first.
        /// </summary>
        private TextBlock DailyLabel;
        private TextBlock WeeklyLabel;
        private TextBlock MonthlyLabel;
        private TextBlock YearlyLabel;

        /// <summary>
        /// Grid hosting the header and day cells. Its mouse events drive the drag selection, and
        /// InitializeViewport builds nothing while it is null.
        /// </summary>
        private Grid ViewGrid;

        /// <summary>
        /// Spinners whose ValueChanged handlers write the weekly, monthly and yearly retention
        /// counts into the scheme. EnableRetention enables each one only when the scheme has the
        /// matching interval flag.
        /// </summary>
        private NumericUpDown WeeklyRetention;
        private NumericUpDown MonthlyRetention;
        private NumericUpDown YearlyRetention;

        private TextBlock DurationLabel;
        private ComboBox DurationCombo;
        private StackPanel DurationPanel;


        private TextBlock ModelLabel;
        private ComboBox ModelCombo;
        private StackPanel ModelPanel;

        private StackPanel SummaryPanel;
        private TextBlock SummaryLabel;
        private TextBlock SummaryText;

        private TextBlock WeeklyUnitLabel;
        private TextBlock MonthlyUnitLabel;
        private TextBlock YearlyUnitLabel;
        private StackPanel WarningPanel;
        private TextBlock WarningLabel;

        /// <summary>
        /// Pointed at the Warnings list by UpdateWarnings after the scheme has filled it.
        /// </summary>
        private ItemsControl WarningList;

        private StackPanel MirrorPanel;
        private CheckBox MirrorToggle;

        private StackPanel LegendPanel;
        private TextBlock LegendLabel;
        private Grid LegendGrid;

        /// <summary>
        /// Rectangle drawn over ViewGrid to show the dragged selection. A selection counts as
        /// active only while this is Visible, and IsCellSelected, GetSelectedCells, FillBySelection
        /// and ClearSelection all test that.
        /// </summary>
        private Rectangle SelectionReticle;

        /// <summary>
        /// The default is null, so the Scheme getter returns _DefaultScheme until a value is
        /// stored, and the setter stores a stock scheme in place of null.
        /// </summary>
        public static readonly DependencyProperty SchemeProperty =
            Control.RegisterProperty<DataRetentionScheme, DataRetentionSchemeEditor>(
                "Scheme", null
                );

        /// <summary>
        /// HeaderStyle and HeaderBackground are applied to each header border when
        /// InitializeViewport builds the grid; no change handler restyles headers that already
        /// exist.
        /// </summary>
        public static readonly DependencyProperty HeaderStyleProperty =
            Control.RegisterProperty<Style, DataRetentionSchemeEditor>(
                "HeaderStyle", default(Style)
                );

        public static readonly DependencyProperty HeaderBackgroundProperty =
            Control.RegisterProperty<Brush, DataRetentionSchemeEditor>(
                "HeaderBackground", default(Brush)
                );

        public static readonly DependencyProperty ShowRetentionProperty =
            Control.RegisterProperty<bool, DataRetentionSchemeEditor>(
                "ShowRetention", true
                );

        /// <summary>
        /// Day count used for the first viewport built in OnApplyTemplate. Changing it rebuilds the
        /// grid through OnScheduleLengthDaysChanged; the default 28 gives 28 columns, four weeks.
        /// </summary>
        public static readonly DependencyProperty ScheduleLengthDaysProperty =
            Control.RegisterProperty<uint, DataRetentionSchemeEditor>(
                "ScheduleLengthDays", 28U
                );

        /// <summary>
        /// The model brushes colour the legend swatches built in UpdateLegend, while NormalBrush
        /// and WeekendBrush colour the day cells as InitializeViewport creates them.
        /// </summary>
        public static readonly DependencyProperty FullBrushProperty =
            Control.RegisterProperty<Brush, DataRetentionSchemeEditor>(
                "FullBrush", new SolidColorBrush(DataRetentionPalette.FullColor)
                );

        public static readonly DependencyProperty IncrementalBrushProperty =
            Control.RegisterProperty<Brush, DataRetentionSchemeEditor>(
                "IncrementBrush", new SolidColorBrush(DataRetentionPalette.IncrementalColor)
                );

        public static readonly DependencyProperty DifferentialBrushProperty =
            Control.RegisterProperty<Brush, DataRetentionSchemeEditor>(
                "DifferentialBrush", new SolidColorBrush(DataRetentionPalette.DifferentialColor)
                );

        public static readonly DependencyProperty SyntheticBrushProperty =
            Control.RegisterProperty<Brush, DataRetentionSchemeEditor>(
                "SyntheticBrush", new SolidColorBrush(DataRetentionPalette.SyntheticColor)
                );

        public static readonly DependencyProperty NormalBrushProperty =
            Control.RegisterProperty<Brush, DataRetentionSchemeEditor>(
                "NormalBrush", new SolidColorBrush(DataRetentionPalette.NormalColor)
                );

        public static readonly DependencyProperty WeekendBrushProperty =
            Control.RegisterProperty<Brush, DataRetentionSchemeEditor>(
                "WeekendBrush", new SolidColorBrush(DataRetentionPalette.WeekendColor)
                );

        /// <summary>
        /// A change reruns UpdateDurationSelectionState, which rebuilds and reselects the duration
        /// combo as well as toggling its panel.
        /// </summary>
        public static readonly DependencyProperty AllowDurationSelectionProperty =
            Control.RegisterProperty<bool, DataRetentionSchemeEditor>(
                "AllowDurationSelection", true);

        public static readonly DependencyProperty AllowModelSelectionProperty =
            Control.RegisterProperty<bool, DataRetentionSchemeEditor>(
                "AllowModelSelection", true);

        /// <summary>
        /// Flags naming which backup models the model combo offers. HasModel tests against them,
        /// and a change repopulates the combo through OnModelsChanged.
        /// </summary>
        public static readonly DependencyProperty ModelsProperty =
            Control.RegisterProperty<DataRetentionModelFlags, DataRetentionSchemeEditor>(
                "Models", DataRetentionModelFlags.All
                );

        /// <summary>
        /// ShowSummary, ShowWarnings, ShowLegend and ShowMirrorWeeks each toggle their panel
        /// through the matching update method, which also refreshes that panel's content.
        /// </summary>
        public static readonly DependencyProperty ShowSummaryProperty =
            Control.RegisterProperty<bool, DataRetentionSchemeEditor>(
                "ShowSummary", true);

        public static readonly DependencyProperty ShowWarningsProperty =
            Control.RegisterProperty<bool, DataRetentionSchemeEditor>(
                "ShowWarnings", true);

        /// <summary>
        /// The default is a collection created once at registration. UpdateWarnings replaces a null
        /// value with a new collection and clears and refills whatever list is current.
        /// </summary>
        public static readonly DependencyProperty WarningsProperty =
            Control.RegisterProperty<IList<String>, DataRetentionSchemeEditor>(
                "Warnings", new ObservableCollection<String>()
                );

        public static readonly DependencyProperty ShowLegendProperty =
            Control.RegisterProperty<bool, DataRetentionSchemeEditor>(
                "ShowLegend", true
                );


        public static readonly DependencyProperty ShowMirrorWeeksProperty =
            Control.RegisterProperty<bool, DataRetentionSchemeEditor>(
            "ShowMirrorWeeks", true
            );

        /// <summary>
        /// Off by default, so an edit to one day is not copied to the same weekday in other weeks
        /// until MirrorWeeks is set, for example by ticking MirrorToggle.
        /// </summary>
        public static readonly DependencyProperty MirrorWeeksProperty =
            Control.RegisterProperty<bool, DataRetentionSchemeEditor>(
            "MirrorWeeks", false
            );



        /// <summary>
        /// List of cell bands by row.
        /// </summary>
        private List<List<DataRetentionEditorCell>> bands = new List<List<DataRetentionEditorCell>>();

        public DataRetentionSchemeEditor()
        {
            // Makes the framework use the style keyed by this type, whose template supplies the
            // named parts that OnApplyTemplate resolves.
            DefaultStyleKey = typeof(DataRetentionSchemeEditor);
        }

        /// <summary>
        /// Gets or sets the DataRetentionScheme associated with the edit control.
        /// </summary>
        public DataRetentionScheme Scheme
        {
            get
            {
                var scheme = GetValue(SchemeProperty) as DataRetentionScheme;
                // A null stored value (the property's default) falls back to this editor's own
                // default scheme, so callers of this getter never see null and no editor shares it.
                if (null == scheme)
                    return _DefaultScheme;

                return scheme;
            }
            set
            {
                // A null assignment stores the stock incremental daily scheme in its place, which
                // raises a Scheme change like any other value.
                SetValue(
                    SchemeProperty, value == null ? StockRetentionSchemes.IncrementalDaily : value
                    );
            }
        }
        /// <summary>
        /// Gets or sets HeaderStyle the associated DataRetentionScheme.
        /// </summary>
        public Style HeaderStyle
        {
            get { return (Style)GetValue(HeaderStyleProperty); }
            set { SetValue(HeaderStyleProperty, value); }
        }
        /// <summary>
        /// Gets or sets HeaderBackground the associated DataRetentionScheme.
        /// </summary>
        public Brush HeaderBackground
        {
            get { return (Brush)GetValue(HeaderBackgroundProperty); }
            set { SetValue(HeaderBackgroundProperty, value); }
        }
        /// <summary>
        /// Gets or sets ShowRetention the associated DataRetentionScheme.
        /// </summary>
        public bool ShowRetention
        {
            get { return (bool)GetValue(ShowRetentionProperty); }
            set { SetValue(ShowRetentionProperty, value); }
        }
        /// <summary>
        /// Gets or sets ScheduleLengthDays the associated DataRetentionScheme.
        /// </summary>
        public UInt32 ScheduleLengthDays
        {
            get { return (UInt32)GetValue(ScheduleLengthDaysProperty); }
            set { SetValue(ScheduleLengthDaysProperty, value); }
        }
        /// <summary>
        /// Gets or sets FullBrush the associated DataRetentionScheme.
        /// </summary>
        public Brush FullBrush
        {
            get { return (Brush)GetValue(FullBrushProperty); }
            set { SetValue(FullBrushProperty, value); }
        }
        /// <summary>
        /// Gets or sets IncrementalBrush the associated DataRetentionScheme.
        /// </summary>
        public Brush IncrementalBrush
        {
            get { return (Brush)GetValue(IncrementalBrushProperty); }
            set { SetValue(IncrementalBrushProperty, value); }
        }
        /// <summary>
        /// Gets or sets DifferentialBrush the associated DataRetentionScheme.
        /// </summary>
        public Brush DifferentialBrush
        {
            get { return (Brush)GetValue(DifferentialBrushProperty); }
            set { SetValue(DifferentialBrushProperty, value); }
        }
        /// <summary>
        /// Gets or sets SyntheticBrush the associated DataRetentionScheme.
        /// </summary>
        public Brush SyntheticBrush
        {
            get { return (Brush)GetValue(SyntheticBrushProperty); }
            set { SetValue(SyntheticBrushProperty, value); }
        }
        /// <summary>
        /// Gets or sets NormalBrush the associated DataRetentionScheme.
        /// </summary>
        public Brush NormalBrush
        {
            get { return (Brush)GetValue(NormalBrushProperty); }
            set { SetValue(NormalBrushProperty, value); }
        }
        /// <summary>
        /// Gets or sets WeekendBrush the associated DataRetentionScheme.
        /// </summary>
        public Brush WeekendBrush
        {
            get { return (Brush)GetValue(WeekendBrushProperty); }
            set { SetValue(WeekendBrushProperty, value); }
        }
        /// <summary>
        /// Gets or sets whether the Duration of the retention scheme can be changed by the user.
        /// </summary>
        public Boolean AllowDurationSelection
        {
            get { return (Boolean)GetValue(AllowDurationSelectionProperty); }
            set { SetValue(AllowDurationSelectionProperty, value); }
        }
        /// <summary>
        /// Gets or sets whether the Backup Model of the retention scheme can be changed by the user.
        /// </summary>
        public Boolean AllowModelSelection
        {
            get { return (Boolean)GetValue(AllowModelSelectionProperty); }
            set { SetValue(AllowModelSelectionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Models the associated DataRetentionScheme.
        /// </summary>
        public DataRetentionModelFlags Models
        {
            get { return (DataRetentionModelFlags)GetValue(ModelsProperty); }
            set { SetValue(ModelsProperty, value); }
        }

        /// <summary>
        /// Gets or sets ShowSummary the associated DataRetentionScheme.
        /// </summary>
        public Boolean ShowSummary
        {
            get { return (Boolean)GetValue(ShowSummaryProperty); }
            set { SetValue(ShowSummaryProperty, value); }
        }

        /// <summary>
        /// Gets or sets ShowWarningsPanel.
        /// </summary>
        public Boolean ShowWarnings
        {
            get { return (Boolean)GetValue(ShowWarningsProperty); }
            set { SetValue(ShowWarningsProperty, value); }
        }

        /// <summary>
        /// Gets or sets ShowLegend.
        /// </summary>
        public Boolean ShowLegend
        {
            get { return (Boolean)GetValue(ShowLegendProperty); }
            set { SetValue(ShowLegendProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the mirror weeks option is shown.
        /// </summary>
        public Boolean ShowMirrorWeeks
        {
            get { return (Boolean)GetValue(ShowMirrorWeeksProperty); }
            set { SetValue(ShowMirrorWeeksProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the mirror weeks are kept in sync.
        /// </summary>
        public Boolean MirrorWeeks
        {
            get { return (Boolean)GetValue(MirrorWeeksProperty); }
            set { SetValue(MirrorWeeksProperty, value); }
        }

        /// <summary>
        /// Gets or sets Warnings List.
        /// </summary>
        public IList<String> Warnings
        {
            get { return (IList<String>)GetValue(WarningsProperty); }
            set { SetValue(WarningsProperty, value); }
        }


        /// <summary>
        /// Responds to dependency property changes.
        /// </summary>
        /// <param name="e">Dependency property edit state.</param>
        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The base handling runs first, then each watched property goes to its update method.
            // Properties not listed here, such as the brushes, HeaderStyle or Warnings, take
            // effect only when the code that reads them next runs.
            base.OnDependencyPropertyChanged(e);
            if (e.Property == SchemeProperty)
            {
                // e.NewValue is passed as stored, so unlike the getter it can be null here;
                // OnSchemeChanged ignores a null new scheme.
                OnSchemeChanged(
                    (DataRetentionScheme)e.OldValue, (DataRetentionScheme)e.NewValue
                    );
            }
            else if (e.Property == ScheduleLengthDaysProperty)
            {
                OnScheduleLengthDaysChanged(
                    (UInt32)e.OldValue, (UInt32)e.NewValue
                    );
            }
            else if (e.Property == AllowDurationSelectionProperty)
            {
                UpdateDurationSelectionState();
            }
            else if (e.Property == AllowModelSelectionProperty)
            {
                UpdateModelSelectionState();
            }
            else if (e.Property == ShowWarningsProperty)
            {
                UpdateWarnings();
            }
            else if (e.Property == ShowSummaryProperty)
            {
                UpdateSummary();
            }
            else if (e.Property == ShowLegendProperty)
            {
                UpdateLegend();
            }
            else if (e.Property == ShowMirrorWeeksProperty)
            {
                UpdateMirrorState();
            }
            else if (e.Property == MirrorWeeksProperty)
            {
                UpdateMirrorState();
            }
            else if (e.Property == ModelsProperty)
            {
                OnModelsChanged((DataRetentionModelFlags)e.OldValue, (DataRetentionModelFlags)e.NewValue);
            }
        }


        /// <summary>
        /// Builds initial UI.
        /// </summary>
        /// <remarks>This is called as a part of the template initialization process.</remarks>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.DailyLabel = this.GetTemplateChild<TextBlock>("DailyLabel", true);
            this.WeeklyLabel = this.GetTemplateChild<TextBlock>("WeeklyLabel", true);
            this.MonthlyLabel = this.GetTemplateChild<TextBlock>("MonthlyLabel", true);
            this.YearlyLabel = this.GetTemplateChild<TextBlock>("YearlyLabel", true);

            // ViewGrid must be resolved before InitializeViewport below, which builds nothing
            // without it. Its button and move events feed the drag selection.
            this.ViewGrid = this.GetTemplateChild<Grid>("ViewGrid", true);

            if (null != this.ViewGrid)
            {
                this.ViewGrid.MouseLeftButtonDown += OnGridMouseLeftButtonDown;
                this.ViewGrid.MouseLeftButtonUp += OnGridMouseLeftButtonUp;
                this.ViewGrid.MouseMove += OnGridMouseMove;
            }

            this.WeeklyRetention = this.GetTemplateChild<NumericUpDown>("WeeklyRetention", true);
            // Attached before OnSchemeChanged copies the scheme's counts into the spinner, so that
            // copy also passes through this handler.
            this.WeeklyRetention.ValueChanged += this.OnWeeklyRetentionChanged;

            this.WeeklyUnitLabel = this.GetTemplateChild<TextBlock>("WeeklyUnitLabel", false);
            if (null != this.WeeklyUnitLabel)
                this.WeeklyUnitLabel.Text = FrameworkResources.Weeks;

            this.MonthlyRetention = this.GetTemplateChild<NumericUpDown>("MonthlyRetention", true);
            this.MonthlyRetention.ValueChanged += this.OnMonthlyRetentionChanged;

            this.MonthlyUnitLabel = this.GetTemplateChild<TextBlock>("MonthlyUnitLabel", false);
            if (null != this.MonthlyUnitLabel)
                this.MonthlyUnitLabel.Text = FrameworkResources.Months;

            this.YearlyRetention = this.GetTemplateChild<NumericUpDown>("YearlyRetention", true);
            this.YearlyRetention.ValueChanged += this.OnYearlyRetentionChanged;

            this.YearlyUnitLabel = this.GetTemplateChild<TextBlock>("YearlyUnitLabel", false);
            if (null != this.YearlyUnitLabel)
                this.YearlyUnitLabel.Text = FrameworkResources.Years;

            // Builds the first grid from ScheduleLengthDays before the scheme-driven rebuilds that
            // follow.
            InitializeViewport(ScheduleLengthDays);

            this.DurationPanel = this.GetTemplateChild<StackPanel>("DurationPanel");
            this.DurationCombo = this.GetTemplateChild<ComboBox>("DurationCombo");
            // Attached before UpdateDurationSelectionState runs, so the index it selects resizes
            // the scheme to whole weeks and rebuilds the viewport through OnDurationSelected.
            this.DurationCombo.SelectionChanged += this.OnDurationSelected;

            this.DurationLabel = this.GetTemplateChild<TextBlock>("DurationLabel");
            UpdateDurationSelectionState();

            this.ModelPanel = this.GetTemplateChild<StackPanel>("ModelPanel");
            this.ModelCombo = this.GetTemplateChild<ComboBox>("ModelCombo");
            // Attached before UpdateModelSelectionState runs, so a selection made there goes
            // through OnModelSelected and writes the model into the scheme.
            this.ModelCombo.SelectionChanged += this.OnModelSelected;

            this.ModelLabel = this.GetTemplateChild<TextBlock>("ModelLabel");
            UpdateModelSelectionState();

            this.SummaryPanel = this.GetTemplateChild<StackPanel>("SummaryPanel");
            this.SummaryLabel = this.GetTemplateChild<TextBlock>("SummaryLabel");
            this.SummaryText = this.GetTemplateChild<TextBlock>("SummaryText");
            UpdateSummary();

            this.WarningPanel = this.GetTemplateChild<StackPanel>("WarningPanel");
            this.WarningLabel = this.GetTemplateChild<TextBlock>("WarningLabel");
            this.WarningList = this.GetTemplateChild<ItemsControl>("WarningList");
            UpdateWarnings();

            this.LegendPanel = this.GetTemplateChild<StackPanel>("StackPanel");
            this.LegendLabel = this.GetTemplateChild<TextBlock>("LegendLabel");

            this.LegendGrid = this.GetTemplateChild<Grid>("LegendGrid");
            UpdateLegend();

            this.MirrorPanel = this.GetTemplateChild<StackPanel>("MirrorPanel");
            this.MirrorToggle = this.GetTemplateChild<CheckBox>("MirrorToggle");
            if (null!=this.MirrorToggle)
            {
                // The click handler copies the box state into MirrorWeeks, whose change handler
                // then sets IsChecked back to that same value.
                this.MirrorToggle.Click += OnMirrorWeeksToggled;
            }
            UpdateMirrorState();


            SelectionReticle = GetTemplateChild<Rectangle>("SelectionReticle");

            // Passing the current scheme as both old and new replays the full refresh now that all
            // parts have been looked up. An earlier Scheme change would have found the parts still
            // null.
            OnSchemeChanged(Scheme, Scheme);
        }

        private void OnYearlyRetentionChanged(object sender, EventArgs<double> e)
        {
            if (null != this.Scheme)
            {
                // The spinner reports a double and the cast truncates toward zero, so 2.9 is
                // stored as 2. The unit is rewritten each time, so the count is always paired with
                // years.
                this.Scheme.YearlyRetention.Unit = RetentionUnits.Year;
                this.Scheme.YearlyRetention.Value = (Int32)e.Context;
                UpdateSummary();
            }
        }

        private void OnMonthlyRetentionChanged(object sender, EventArgs<double> e)
        {
            if (null != this.Scheme)
            {
                // Same as the yearly handler: the count is truncated to an integer and the unit is
                // forced to months before the summary is refreshed.
                this.Scheme.MonthlyRetention.Unit = RetentionUnits.Month;
                this.Scheme.MonthlyRetention.Value = (Int32)e.Context;
                UpdateSummary();
            }
        }

        private void OnWeeklyRetentionChanged(object sender, EventArgs<double> e)
        {
            if (null != this.Scheme)
            {
                // Same as the yearly handler, with weeks as the unit.
                this.Scheme.WeeklyRetention.Unit = RetentionUnits.Week;
                this.Scheme.WeeklyRetention.Value = (Int32)e.Context;
                UpdateSummary();
            }
        }


        private void UpdateDurationSelectionState()
        {
            if (null != this.DurationCombo)
            {
                // Setting the selected index below raises SelectionChanged, which resizes the
                // scheme through OnDurationSelected.
                this.DurationCombo.SelectionChanged -= this.OnDurationSelected;
                this.DurationCombo.Items.Clear();
                this.DurationCombo.SelectionChanged += this.OnDurationSelected;
                // Offers one to four weeks. The item for z weeks sits at index z - 1, which
                // OnDurationSelected turns back into a week count.
                for (Int32 z = 1; z <= 4; z++)
                {
                    this.DurationCombo.Items.Add(new NamedValue<Int32>(z, FrameworkResources.WeekFormat, z));
                }
                if (null != Scheme)
                {
                    // Uses the whole weeks in the scheme minus one, floored at zero. For example,
                    // 28 days gives index 3 (four weeks), 10 days gives index 0 (one week), and 3
                    // days gives -1, raised to 0. Because the clear above left nothing selected,
                    // this assignment raises SelectionChanged, and OnDurationSelected then resizes
                    // the scheme, so a 10-day scheme is cut to 7.
                    this.DurationCombo.SelectedIndex = Math.Max((Scheme.Days.Count / 7) - 1, 0);
                }
                else
                {
                    // Falls back to the last item, four weeks.
                    this.DurationCombo.SelectedIndex = this.DurationCombo.Items.Count - 1;
                }
            }

            if (null!=this.DurationLabel)
            {
                this.DurationLabel.Text = FrameworkResources.ScheduleDuration;
            }
            if (null != this.DurationPanel)
            {
                // Panel visibility follows AllowDurationSelection; the combo itself is rebuilt
                // either way.
                this.DurationPanel.Visibility = ControlUtility.BoolToVisibility(AllowDurationSelection);
            }
        }

        private void OnDurationSelected(Object sender, SelectionChangedEventArgs e)
        {
            if (null != Scheme)
            {
                // Index 0 to 3 maps to 1 to 4 weeks. For example, index 1 resizes the scheme to 14
                // days and rebuilds the grid with 14 columns, regardless of ScheduleLengthDays.
                Int32 newWeekCount = this.DurationCombo.SelectedIndex + 1;
                Scheme.ResizeTo(Convert.ToUInt32(newWeekCount * 7));
                InitializeViewport(Convert.ToUInt32(Scheme.Days.Count));
            }
        }


        private void OnModelSelected(Object sender, SelectionChangedEventArgs e)
        {
            ApplyModelToScheme();
        }

        private void ApplyModelToScheme()
        {
            if (null != Scheme)
            {
                if (null != this.ModelCombo.SelectedItem)
                {
                    // The combo holds the resource strings themselves, so the selection is matched
                    // by its text. Text matching none of the three leaves Scheme.Model unchanged.
                    if (this.ModelCombo.SelectedItem.ToString() == FrameworkResources.Differential)
                    {
                        Scheme.Model = DataRetentionSchemeModels.DifferentialWithFulls;
                    }
                    else if (this.ModelCombo.SelectedItem.ToString() == FrameworkResources.Incremental)
                    {
                        Scheme.Model = DataRetentionSchemeModels.IncrementalWithFulls;
                    }
                    else if (this.ModelCombo.SelectedItem.ToString() == FrameworkResources.Synthetic)
                    {
                        Scheme.Model = DataRetentionSchemeModels.Synthetic;
                    }
                }

                // Cells are rebound and the summary and legend refreshed even when nothing was
                // selected, because the model decides how the flag rows are valued and which
                // legend rows appear.
                RebindDayValues();
                UpdateSummary();
                UpdateLegend();
            }
        }

        private void RebindDayValues()
        {
            if (null != Scheme)
            {
                // Walks scheme days by index against each of the four bands. A day whose index is
                // past a band's length, as when the grid has fewer columns than the scheme, is
                // skipped.
                for (Int32 dayIdx = 0; dayIdx < Scheme.Days.Count; dayIdx++)
                {
                    DataRetentionDay day = Scheme.Days[dayIdx];
                    for (Int32 cellRow = 0; cellRow < bands.Count; cellRow++)
                    {
                        List<DataRetentionEditorCell> cellRowBand = bands[cellRow];

                        if (dayIdx >= 0 && dayIdx < cellRowBand.Count)
                        {
                            DataRetentionEditorCell cell = cellRowBand[dayIdx];

                            if (cellRow == 0) //Type
                            {
                                // The type row copies the day's event type as is.
                                cell.Value = day.EventType;
                            }
                            else if (cellRow == 1) //Full
                            {
                                // A set flag shows as Synthetic under the synthetic model and as
                                // Full otherwise. Under the synthetic model the flag rows are
                                // disabled, leaving only the type row enabled.
                                cell.Value = day.HasFlag(DataRetentionDayFlags.Full) ?
                                    (Scheme.Model == DataRetentionSchemeModels.Synthetic ? DataRetentionEventTypes.Synthetic : DataRetentionEventTypes.Full)
                                    :
                                    DataRetentionEventTypes.None
                                    ;
                                cell.IsEnabled = !(Scheme.Model == DataRetentionSchemeModels.Synthetic);
                            }
                            else if (cellRow == 2) //Differential
                            {
                                cell.Value = day.HasFlag(DataRetentionDayFlags.Differential) ?
                                    (Scheme.Model == DataRetentionSchemeModels.Synthetic ? DataRetentionEventTypes.Synthetic : DataRetentionEventTypes.Full)
                                    :
                                    DataRetentionEventTypes.None
                                    ;
                                cell.IsEnabled = !(Scheme.Model == DataRetentionSchemeModels.Synthetic);
                            }
                            else if (cellRow == 3) //Incremental
                            {
                                cell.Value = day.HasFlag(DataRetentionDayFlags.Incremental) ?
                                    (Scheme.Model == DataRetentionSchemeModels.Synthetic ? DataRetentionEventTypes.Synthetic : DataRetentionEventTypes.Full)
                                    :
                                    DataRetentionEventTypes.None
                                    ;
                                cell.IsEnabled = !(Scheme.Model == DataRetentionSchemeModels.Synthetic);
                            }

                            // Every cell whose value was reassigned is refreshed, whatever its
                            // row.
                            cell.ForceUpdate();
                        }
                    }
                }
            }
        }


        internal void OnCellStateChanged(DataRetentionEditorCell cell)
        {
            // The edit first spreads over the selection rectangle if this cell lies inside it,
            // then to matching weekdays. Only after that are the interval flags recomputed, so the
            // summary, the warnings and the retention spinners' enabled state reflect every copied
            // cell.
            if (IsCellSelected(cell))
            {
                FillBySelection(cell);
            }

            AutoMirror(cell);

            if (null != Scheme)
            {
                Scheme.AutoSetIntervalFlags();
            }

            UpdateSummary();
            UpdateWarnings();
            // Runs after AutoSetIntervalFlags because it reads the flags that call just set.
            EnableRetention();
        }

        private void CancelSelection()
        {
            if (null != this.SelectionReticle)
            {
                // Shrinks the reticle to an empty rectangle and collapses it, which ends the
                // active selection, since the selection checks require the reticle to be Visible.
                ControlUtility.SetVisualBounds(SelectionReticle, new Rect(0, 0, 0, 0));
                SelectionReticle.Visibility = Visibility.Collapsed;
            }
        }

        internal void ClearSelection(DataRetentionEditorCell cell)
        {
            if (null != this.SelectionReticle)
            {
                // When a cell outside a visible reticle calls this, the selection is dismissed. A
                // cell inside leaves the selection in place for OnCellStateChanged to fill.
                if (SelectionReticle.Visibility == Visibility.Visible)
                {
                    if (!IsCellSelected(cell))
                    {
                        CancelSelection();
                    }
                }
            }
        }


        private void AutoMirror(DataRetentionEditorCell sourceCell)
        {
            if (!MirrorWeeks)
                return; //do nothing if MirrorWeeks is not enabled

            // Only the source cell's own band is mirrored, so an edit in the full row never
            // touches the type row or the other flag rows.
            if (sourceCell.CellRow >= 0 && sourceCell.CellRow < this.bands.Count)
            {
                List<DataRetentionEditorCell> cellRowBand = bands[sourceCell.CellRow];
                if (null==sourceCell.Day) 
                {
                    return; //do nothing is Day is not set on the source cell
                }

                // Uses the day number's position within its week. For day 3 in a 28-day scheme,
                // the cells for days 10, 17 and 24 in the same band match, and day 3 itself is
                // excluded by comparing day numbers.
                Int32 sourceMod = sourceCell.Day.Day % 7;

                List<DataRetentionEditorCell> hits = cellRowBand.Where(
                    cell =>
                        null != cell.Day &&
                        cell.Day.Day != sourceCell.Day.Day && //discard the same cell...
                        cell.Day.Day % 7 == sourceMod
                        ).ToList();

                foreach (DataRetentionEditorCell cell in hits)
                {
                    // Each match takes both the checked state and the value of the source cell.
                    cell.InternalSetState(sourceCell.IsChecked, sourceCell.Value);
                }
            }
        }

        private void UpdateModelSelectionState()
        {
            if (null != this.ModelPanel)
            {
                this.ModelPanel.Visibility = ControlUtility.BoolToVisibility(AllowModelSelection);
            }

            Boolean allowSelection = false;

            if (null != this.ModelCombo)
            {
                // Rebuilt from Models in a fixed order: Differential, Incremental, Synthetic.
                this.ModelCombo.Items.Clear();
                if (HasModel(DataRetentionModelFlags.Differentials))
                {
                    ModelCombo.Items.Add(FrameworkResources.Differential);
                }
                if (HasModel(DataRetentionModelFlags.Incrementals))
                {
                    ModelCombo.Items.Add(FrameworkResources.Incremental);
                }
                if (HasModel(DataRetentionModelFlags.Synthetics))
                {
                    ModelCombo.Items.Add(FrameworkResources.Synthetic);
                }

                // A single offered model leaves nothing to choose. For example, Models holding
                // only the synthetic flag yields one item.
                allowSelection = ModelCombo.Items.Count > 1;
                SelectModelFromScheme();
            }

            if (null != this.ModelLabel)
            {
                this.ModelLabel.Text = FrameworkResources.ScheduleType;
            }

            if (null != this.ModelPanel)
            {
                // Visibility ends up following whether more than one model is offered. With
                // ModelCombo absent, allowSelection stays false and the panel is collapsed.
                this.ModelPanel.Visibility = ControlUtility.BoolToVisibility(allowSelection);
            }
        }

        public Boolean HasModel(DataRetentionModelFlags which)
        {
            // Every bit in which must be present in Models, so a combined mask passes only if all
            // of its models are allowed.
            return (Models & which) == which;
        }

        private void UpdateSummary()
        {
            if (null != this.SummaryLabel)
            {
                this.SummaryLabel.Text = FrameworkResources.Summary;
            }

            if (null != this.SummaryText)
            {
                if (null != Scheme)
                {
                    // The summary is the scheme's own ToString, so it reflects whatever the scheme
                    // holds at this moment, including counts just written by the spinners.
                    this.SummaryText.Text = Scheme.ToString();
                }
                else
                {
                    this.SummaryText.Text = FrameworkResources.NoActiveBackupScheme;
                }
            }

            if (null != this.SummaryPanel)
            {
                this.SummaryPanel.Visibility = ControlUtility.BoolToVisibility(ShowSummary);
            }
        }

        private void SelectModelFromScheme()
        {
            if (null != this.Scheme && null != this.ModelCombo)
            {
                for (Int32 z = 0; z < ModelCombo.Items.Count; z++)
                {
                    Object candidate = ModelCombo.Items[z];
                    if (null != candidate)
                    {
                        // Items are matched by text against the scheme's model. A model whose item
                        // was left out because of Models matches nothing, and no item is selected.
                        if (Scheme.Model == DataRetentionSchemeModels.DifferentialWithFulls && candidate.ToString() == FrameworkResources.Differential)
                        {
                            this.ModelCombo.SelectedItem = candidate;
                            break;

                        }
                        else if (Scheme.Model == DataRetentionSchemeModels.IncrementalWithFulls && candidate.ToString() == FrameworkResources.Incremental)
                        {
                            this.ModelCombo.SelectedItem = candidate;
                            break;
                        }
                        else if (Scheme.Model == DataRetentionSchemeModels.Synthetic && candidate.ToString() == FrameworkResources.Synthetic)
                        {
                            this.ModelCombo.SelectedItem = candidate;
                            break;
                        }
                    }
                }
            }
            else if (null == this.Scheme)
            {
                //default to incremental by default
                for (Int32 z = 0; z < ModelCombo.Items.Count; z++)
                {
                    Object candidate = ModelCombo.Items[z];
                    if (null != candidate && candidate.ToString() == FrameworkResources.Incremental)
                    {
                        this.ModelCombo.SelectedItem = candidate;
                        break;
                    }
                }
            }


            if (null!=this.ModelCombo)
            {
                // With nothing selected, Incremental (or else the first item) is chosen and
                // applied to the scheme, so a scheme whose model is not offered is switched to an
                // offered one. For example, a synthetic scheme whose Models lack Synthetics
                // becomes IncrementalWithFulls.
                if (null == this.ModelCombo.SelectedItem)
                {
                    if (this.ModelCombo.Items.Count>0)
                    {
                        this.ModelCombo.SelectedItem = GetIncrementalOrDefault();
                        ApplyModelToScheme();
                    }
                }
            }
        }

        private Object GetIncrementalOrDefault()
        {
            // Returns the Incremental item if it is offered, otherwise the first item, or null
            // when the combo is empty.
            for (Int32 z = 0; z < ModelCombo.Items.Count; z++)
            {
                Object candidate = ModelCombo.Items[z];
                if (null != candidate && candidate.ToString() == FrameworkResources.Incremental)
                {
                    return candidate;
                }
            }

            return ModelCombo.Items.Count > 0 ? ModelCombo.Items[0] : null;
        }

        private void UpdateWarnings()
        {
            if (null != this.WarningLabel)
            {
                this.WarningLabel.Text = FrameworkResources.Warnings;
            }

            if (null == Warnings)
            {
                // The new collection is stored through the Warnings property, so callers reading
                // Warnings get the same list that is filled below.
                Warnings = new ObservableCollection<String>();
            }

            IList<String> warnings = Warnings;

            if (null != warnings)
            {
                // The current list is emptied and refilled by the scheme rather than replaced, and
                // the list is handed to WarningList again in case Warnings itself was swapped.
                warnings.Clear();
                if (null != Scheme)
                {
                    Scheme.EmitWarnings(warnings);
                }
                if (null != this.WarningList)
                {
                    this.WarningList.ItemsSource = warnings;
                }
            }

            if (null != this.WarningPanel)
            {
                // Visibility follows ShowWarnings, while the list is refreshed either way.
                this.WarningPanel.Visibility = ControlUtility.BoolToVisibility(ShowWarnings);
            }
        }

        private void UpdateLegend()
        {
            if (null != this.LegendPanel)
            {
                this.LegendPanel.Visibility = ControlUtility.BoolToVisibility(ShowLegend);
            }

            if (null != this.LegendLabel)
            {
                this.LegendLabel.Text = FrameworkResources.Legend;
            }

            // While the legend is hidden, the rows it had are left in LegendGrid and are not
            // rebuilt.
            if (ShowLegend)
            {
                if (null != this.LegendGrid)
                {
                    this.LegendGrid.Children.Clear();

                    if (null != Scheme)
                    {
                        // fulls marks models whose schedules mix in full backups; only the
                        // synthetic case clears it. row counts the rows used so far, so the note
                        // lands just below them.
                        Boolean fulls = true;
                        Int32 row = 0;

                        switch (Scheme.Model)
                        {
                            case DataRetentionSchemeModels.DifferentialWithFulls:
                                {
                                    InsertLegendRow(LegendGrid, DifferentialBrush, FrameworkResources.DifferentialCellText, row);
                                    row += 1;
                                    InsertLegendRow(LegendGrid, FullBrush, FrameworkResources.FullCellText, row);
                                    row += 1;
                                }
                                break;

                            case DataRetentionSchemeModels.IncrementalWithFulls:
                                {
                                    InsertLegendRow(LegendGrid, IncrementalBrush, FrameworkResources.IncrementalCellText, row);
                                    row += 1;
                                    InsertLegendRow(LegendGrid, FullBrush, FrameworkResources.FullCellText, row);
                                    row += 1;
                                }
                                break;

                            case DataRetentionSchemeModels.Synthetic:
                                {
                                    InsertLegendRow(LegendGrid, SyntheticBrush, FrameworkResources.SyntheticCellText, row);
                                    fulls = false;
                                    row += 1;
                                }
                                break;
                        }

                        // Two swatches put the note in row 2 for the differential and incremental
                        // models. A model matching no case adds no swatches but still gets the
                        // note, in row 0.
                        if (fulls)
                        {
                            //this tells the user that the first backup is always a Full, regardless of the scheme
                            TextBlock docs = new TextBlock();
                            docs.Margin = new Thickness(4.0);
                            docs.Text = FrameworkResources.FullBackupNote;
                            docs.TextWrapping = TextWrapping.Wrap;
                            docs.MaxWidth = 200;

                            Grid.SetRow(docs, row);
                            Grid.SetColumnSpan(docs, 2);

                            this.LegendGrid.Children.Add(docs);
                        }
                    }
                }
            }
        }

        private void InsertLegendRow(Grid grid, Brush cellBrush, String cellText, Int32 row)
        {
            // Puts a 24 by 24 swatch with a grey outline in column 0 and its caption, vertically
            // centred, in column 1 of the given row.
            Border border = new Border();
            border.Background = cellBrush;
            border.BorderBrush = new SolidColorBrush(Colors.Gray);
            border.BorderThickness = new Thickness(1.0);
            border.Width = border.Height = 24.0;
            border.Margin = new Thickness(4.0);

            Grid.SetColumn(border, 0);
            Grid.SetRow(border, row);

            grid.Children.Add(border);

            TextBlock label = new TextBlock();
            label.Margin = new Thickness(4.0);
            label.Text = cellText;
            label.VerticalAlignment = VerticalAlignment.Center;

            Grid.SetColumn(label, 1);
            Grid.SetRow(label, row);

            grid.Children.Add(label);
        }


        private void OnModelsChanged(DataRetentionModelFlags oldValue, DataRetentionModelFlags newValue)
        {
            // Any change to the allowed models repopulates the combo and reselects from the
            // scheme, which can switch the scheme's model as described in SelectModelFromScheme.
            UpdateModelSelectionState();
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            // Escape hides the reticle the same way CancelSelection does, ending the current
            // selection.
            if (e.Key == Key.Escape)
            {
                if (null!=this.SelectionReticle)
                {
                    ControlUtility.SetVisualBounds(SelectionReticle, 0, 0, 0, 0);
                    SelectionReticle.Visibility = Visibility.Collapsed;
                }
            }
        }


        private void UpdateMirrorState()
        {
            if (null!=this.MirrorPanel)
            {
                this.MirrorPanel.Visibility = ControlUtility.BoolToVisibility(ShowMirrorWeeks);
            }

            if (null!=this.MirrorToggle)
            {
                // Keeps the checkbox in step when MirrorWeeks is set from code, and reapplies the
                // caption and tooltip each time.
                this.MirrorToggle.IsChecked = MirrorWeeks;
                this.MirrorToggle.Content = FrameworkResources.MirrorWeeks_KeepInSync;
                ToolTipService.SetToolTip(this.MirrorToggle, FrameworkResources.MirrorWeeks_ToolTip);
            }
        }

        private void OnMirrorWeeksToggled(Object sender, RoutedEventArgs e)
        {
            CheckBox toggle = sender as CheckBox;
            if (null != toggle)
            {
                // An indeterminate box, whose IsChecked is null, counts as off.
                MirrorWeeks = toggle.IsChecked ?? false;
            }
        }


        private void EnableRetention()
        {
            if (null != Scheme)
            {
                if (null != this.WeeklyRetention)
                {
                    // Each spinner is enabled only for an interval the scheme has flagged; a
                    // disabled spinner keeps the value it had.
                    this.WeeklyRetention.IsEnabled = Scheme.HasInterval(DataRetentionIntervalFlags.Weekly);
                }
                if (null != this.MonthlyRetention)
                {
                    this.MonthlyRetention.IsEnabled = Scheme.HasInterval(DataRetentionIntervalFlags.Monthly);
                }
                if (null != this.YearlyRetention)
                {
                    this.YearlyRetention.IsEnabled = Scheme.HasInterval(DataRetentionIntervalFlags.Yearly);
                }
            }
        }

        private void OnIntervalChanged(Object sender, EventArgs<RetentionInterval> e)
        {

        }

        /// <summary>
        /// Responds to dependency property 'Scheme' changes.
        /// </summary>
        /// <param name="oldScheme">The old value.</param>
        /// <param name="newScheme">The new value.</param>
        protected virtual void OnSchemeChanged(
            DataRetentionScheme oldScheme, DataRetentionScheme newScheme)
        {
            // A null scheme leaves the current view untouched.
            if (null != newScheme)
            {
                // Rebuilding the duration combo can resize the scheme to whole weeks through
                // OnDurationSelected, so the viewport below is built from the resulting day count.
                UpdateDurationSelectionState();

                InitializeViewport((UInt32)newScheme.Days.Count);

                // Interval flags are recomputed before EnableRetention reads them.
                newScheme.AutoSetIntervalFlags();

                // Setting a spinner can raise its ValueChanged, whose handler writes the count
                // back to the scheme along with the matching unit.
                if (null != this.WeeklyRetention)
                    this.WeeklyRetention.Value = newScheme.WeeklyRetention.Value;
                if (null != this.MonthlyRetention)
                    this.MonthlyRetention.Value = newScheme.MonthlyRetention.Value;
                if (null != this.YearlyRetention)
                    this.YearlyRetention.Value = newScheme.YearlyRetention.Value;
                EnableRetention();

                UpdateSummary();
                UpdateWarnings();
                UpdateLegend();
                // Model selection runs last and can apply a different model to the scheme when the
                // scheme's own model is not offered.
                SelectModelFromScheme();
            }
        }
        /// <summary>
        /// Responds to dependency property 'ScheduleLengthDays' changes.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnScheduleLengthDaysChanged(
            UInt32 oldValue, UInt32 newValue)
        {
            // Rebuilds the grid to the new length. Scheme days beyond it get no cells, and columns
            // past the scheme's end get placeholder days.
            InitializeViewport(newValue);
        }
        /// <summary>
        /// Initializes the days grid.
        /// </summary>
        /// <param name="days">Day count.</param>
        protected virtual void InitializeViewport(UInt32 days)
        {
            if (null != ViewGrid)
            {
                ViewGrid.Children.Clear();
                // Four bands, one per cell row: type, full, differential and incremental. Their
                // lists are emptied so the old cells are dropped along with the grid's children.
                while (bands.Count < 4)
                {
                    bands.Add(new List<DataRetentionEditorCell>());
                }
                bands.ForEach((b) => { b.Clear(); });

                // Row 0 holds the day headers and rows 1 to 4 the bands, so band n sits in grid
                // row n + 1.
                while (ViewGrid.RowDefinitions.Count < (4 + 1 /*header*/ ))
                {
                    ViewGrid.RowDefinitions.Add(
                        new RowDefinition() { Height = GridLength.Auto }
                        );
                }

                // One column per day; for example, 14 days gives columns 0 to 13, each with a
                // header and four cells.
                for (Int32 index = 0; index < days; index++)
                {
                    ViewGrid.ColumnDefinitions.Add(
                        new ColumnDefinition() { Width = GridLength.Auto }
                        );

                    Border headerBorder = new Border();
                    headerBorder.Style = HeaderStyle;
                    headerBorder.Background = HeaderBackground;
                    Grid.SetRow(headerBorder, 0);
                    Grid.SetColumn(headerBorder, index);
                    ViewGrid.Children.Add(headerBorder);

                    TextBlock dayName = new TextBlock();
                    dayName.HorizontalAlignment = HorizontalAlignment.Center;
                    dayName.VerticalAlignment = VerticalAlignment.Center;
                    // The column index modulo 7 names the day, so column 0 is headed with the
                    // Sunday resource and columns 7, 14 and 21 repeat it.
                    dayName.Text = GetDayName(index % 7);
                    headerBorder.Child = dayName;

                    for (Int32 cellRow = 0; cellRow < 4; cellRow++)
                    {
                        List<DataRetentionEditorCell> cellRowCreating = bands[cellRow];

                        Boolean dayIsSet = false;

                        DataRetentionEventTypes value = DataRetentionEventTypes.None;

                        // For days inside the scheme, all four cells of a column share the
                        // scheme's day object. Past the end, each call builds a new placeholder,
                        // so those cells' days are not in Scheme.Days.
                        DataRetentionDay day = GetDataRetentionDay(index);
                        if (null != day)
                        {
                            switch (cellRow)
                            {
                                case 0: //Row 0 is the Type row. 
                                    {
                                        // The type row counts as checked whenever the day has any
                                        // event type.
                                        dayIsSet = day.EventType != DataRetentionEventTypes.None;
                                        value = day.EventType;
                                    }
                                    break;

                                case 1: //Row 1 is the Full row. 
                                    {
                                        dayIsSet = (day.Flags & DataRetentionDayFlags.Full) == DataRetentionDayFlags.Full;
                                        // A flag row is checked when its bit is set, and its value
                                        // follows the same rule as in RebindDayValues: Synthetic
                                        // under the synthetic model, Full otherwise.
                                        value = dayIsSet ? (Scheme.Model == DataRetentionSchemeModels.Synthetic ? DataRetentionEventTypes.Synthetic : DataRetentionEventTypes.Full) : DataRetentionEventTypes.None;
                                    }
                                    break;

                                case 2: //Row 2 is the Differential row. 
                                    {
                                        dayIsSet = (day.Flags & DataRetentionDayFlags.Differential) == DataRetentionDayFlags.Differential;
                                        value = dayIsSet ? (Scheme.Model==DataRetentionSchemeModels.Synthetic ? DataRetentionEventTypes.Synthetic : DataRetentionEventTypes.Full) : DataRetentionEventTypes.None;

                                    }
                                    break;

                                case 3: //Row 3 is the Incremental row. 
                                    {
                                        dayIsSet = (day.Flags & DataRetentionDayFlags.Incremental) == DataRetentionDayFlags.Incremental;
                                        value = dayIsSet ? (Scheme.Model == DataRetentionSchemeModels.Synthetic ? DataRetentionEventTypes.Synthetic : DataRetentionEventTypes.Full) : DataRetentionEventTypes.None;
                                    }
                                    break;
                            }
                        } //day != null


                        // Columns whose index modulo 7 is 0 or 6, the Sunday and Saturday columns,
                        // use WeekendBrush. Mode is the band number cast to the cell mode enum,
                        // and FillBySelection treats mode 0 as the type row.
                        DataRetentionEditorCell dayCell = new DataRetentionEditorCell()
                        {
                            Background = ((index % 7) == 0 || (index % 7) == 6) ? WeekendBrush : NormalBrush,
                            IsChecked = dayIsSet,
                            ParentEditor = this,
                            CellRow = cellRow,
                            Mode = (DataRetentionCellModes)cellRow,
                            Value = value,
                            Day = day
                        };


                        // Each cell sits in its band at the same index as its column, which
                        // RebindDayValues and the selection code depend on.
                        cellRowCreating.Add(dayCell);

                        Grid.SetColumn(dayCell, index);
                        Grid.SetRow(dayCell, cellRow + 1);

                        this.ViewGrid.Children.Add(dayCell);

                    } //cell grid row
                }
            }
        }

        private DataRetentionDay GetDataRetentionDay(Int32 index)
        {
            // Returns the scheme's day at that index, or a blank placeholder numbered with the
            // index, so the grid can be longer than the scheme.
            DataRetentionDay day = null;
            if (null != this.Scheme)
            {
                if (index >= 0 && index < this.Scheme.Days.Count)
                {
                    day = Scheme.Days[index];
                }
            }

            if (null == day)
            {
                day = new DataRetentionDay()
                {
                    Day = index,
                    EventType = DataRetentionEventTypes.None,
                    Flags = DataRetentionDayFlags.None
                };
            }
            return day;
        }

        private String GetDayName(Int32 index)
        {
            String result = String.Empty;
            // A negative index gives a negative remainder, matches no case and returns the empty
            // string.
            switch (index % 7)
            {
                case 0:
                    result = FrameworkResources.Sun;
                    break;
                case 1:
                    result = FrameworkResources.Mon;
                    break;
                case 2:
                    result = FrameworkResources.Tue;
                    break;
                case 3:
                    result = FrameworkResources.Wed;
                    break;
                case 4:
                    result = FrameworkResources.Thu;
                    break;
                case 5:
                    result = FrameworkResources.Fri;
                    break;
                case 6:
                    result = FrameworkResources.Sat;
                    break;
            }
            return result;
        }


        /// <summary>
        /// Set when the left button goes down on the grid and cleared on release; a drag can only
        /// start while it is set.
        /// </summary>
        private bool mouseDown = false;
        /// <summary>
        /// Press position in ViewGrid coordinates, compared against later move positions to detect
        /// a drag.
        /// </summary>
        private Point ptMouseDown = new Point(0.0, 0.0);

        private void OnGridMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ptMouseDown = e.GetPosition(this.ViewGrid);
            this.mouseDown = true;
        }

        private void OnGridMouseMove(object sender, MouseEventArgs e)
        {
            if (mouseDown && !dragState.IsTracking && (null != this.ViewGrid))
            {
                Point position = e.GetPosition(this.ViewGrid);
                // The drag starts only after the pointer moves more than 8 units on either axis.
                // Pressing at (10, 10) and moving to (19, 12) starts it; moving to (17, 17) does
                // not.
                if (Math.Abs(position.X - ptMouseDown.X) > 8 || Math.Abs(position.Y - ptMouseDown.Y) > 8)
                {
                    BeginDrag(e);
                }
            }

            // Once tracking, every move extends the selection to the cell under the pointer.
            if (dragState.IsTracking)
            {
                TrackDrag(e);
            }
        }

        private void OnGridMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (dragState.IsTracking)
            {
                // A final track picks up the cell under the release point before the drag ends.
                TrackDrag(e);
                EndDrag();
            }

            ptMouseDown = new Point(0.0, 0.0);
            mouseDown = false;
        }



        /// <summary>
        /// Drag selection state: Begin records the start corner, Track moves the end corner, and
        /// IsTracking reports whether a drag is in progress.
        /// </summary>
        private EuclideanSelection dragState = EuclideanSelection.Empty;

        internal Boolean IsTracking
        {
            // Lets other types in the assembly read whether a drag is in progress.
            get { return dragState.IsTracking; }
        }

        private void BeginDrag(MouseEventArgs e)
        {
            DataRetentionEditorCell cell = GetCellFromPoint(e);
            if (null != cell)
            {
                // The selection is anchored at the top-left corner of the first cell under the
                // pointer, in ViewGrid coordinates. If no cell is under it, no drag begins, and
                // the next move tries again while the button is still down.
                Point ptCell = cell.TranslatePoint(new Point(0.0, 0.0), this.ViewGrid);

                dragState.Begin(ptCell.X, ptCell.Y);

                TrackDrag(e);
            }
        }

        private DataRetentionEditorCell GetCellFromPoint(MouseEventArgs e)
        {
            // Scans the bands in row order and returns the first cell the pointer hits, or null
            // over headers or empty space.
            for (int z = 0; z < bands.Count; z++)
            {
                List<DataRetentionEditorCell> bandRow = bands[z];

                for (int d = 0; d < bandRow.Count; d++)
                {
                    DataRetentionEditorCell cell = bandRow[d];

                    if (ControlUtility.HitTestVisual(cell, e))
                    {
                        return cell;
                    }
                }
            }
            return null;
        }

        private void TrackDrag(MouseEventArgs e)
        {
            DataRetentionEditorCell cell = GetCellFromPoint(e);
            if (null != cell)
            {
                // The moving end is the bottom-right corner of the cell under the pointer, so the
                // reticle reaches to that cell's far edge. Over non-cell areas the previous end is
                // kept.
                Point ptCell = cell.TranslatePoint(new Point(cell.ActualWidth, cell.ActualHeight), this.ViewGrid);

                dragState.Track(ptCell.X, ptCell.Y);

                if (null != this.SelectionReticle)
                {
                    // Width and height are end minus start; for example, start (0, 24) and end
                    // (96, 72) give a 96 by 48 rectangle.
                    ControlUtility.SetVisualBounds(
                        SelectionReticle,
                        dragState.StartPoint.X,
                        dragState.StartPoint.Y,
                        dragState.EndPoint.X - dragState.StartPoint.X,
                        dragState.EndPoint.Y - dragState.StartPoint.Y
                        );

                    SelectionReticle.Visibility = Visibility.Visible;
                }
            }
        }

        private void EndDrag()
        {
            GetSelectedCells();
            
            // An empty selection hides the reticle. Otherwise the reticle stays visible after the
            // drag, so the next cell edit fills every cell under it.
            if (dragState.IsEmpty && SelectionReticle!=null)
            {
                SelectionReticle.Visibility = Visibility.Collapsed;
            }

            dragState.End();
        }


        private void FillBySelection(DataRetentionEditorCell sourceCell)
        {
            if (null != this.SelectionReticle)
            {
                if (SelectionReticle.Visibility == Visibility.Visible)
                {
                    List<DataRetentionEditorCell> cells = GetSelectedCells();

                    // Writes the source value to the trace listeners.
                    Trace.WriteLine(String.Format("sourceCell.Value={0}", sourceCell.Value));

                    if (null != cells && cells.Count > 0)
                    {
                        foreach (DataRetentionEditorCell targetCell in cells)
                        {
                            //determine what what the value should be
                            //if the cell mode is 'Type' then the value replicates the source value...
                            //  if it is not, then the value identifies type if the source value is checked type, or none.
                            DataRetentionEventTypes value = ((UInt16)targetCell.Mode == 0 ?
                                sourceCell.Value : (sourceCell.Value != DataRetentionEventTypes.None ? DataRetentionEventTypes.Full : DataRetentionEventTypes.None));

                            // For example, a source value of Differential is copied as is into
                            // type-row targets and becomes Full in flag-row targets, while a None
                            // source clears every target.
                            if (sourceCell.Value == DataRetentionEventTypes.None)
                            {
                                value = DataRetentionEventTypes.None;
                            }

                            // Each target takes the source's checked state and is then mirrored to
                            // its weekday in other weeks when MirrorWeeks is on.
                            targetCell.InternalSetState(sourceCell.IsChecked, value);
                            AutoMirror(targetCell);
                        }
                    }
                }
            }
        }

        private Boolean IsCellSelected(DataRetentionEditorCell cell)
        {
            if (null != this.SelectionReticle)
            {
                if (SelectionReticle.Visibility == Visibility.Visible)
                {
                    Point ptReticle = SelectionReticle.TranslatePoint(new Point(0.0, 0.0), this.ViewGrid);
                    Rect recReticleRect = new Rect(ptReticle.X, ptReticle.Y, SelectionReticle.ActualWidth, SelectionReticle.ActualHeight);

                    // The reticle is shrunk by 4 on each side before testing, so a cell that only
                    // touches its edge is not selected. A reticle at (10, 10) sized 100 by 40 is
                    // tested as (14, 14) sized 92 by 32.
                    recReticleRect.Inflate(-4, -4);

                    Point ptCell = cell.TranslatePoint(new Point(0.0, 0.0), this.ViewGrid);
                    Rect recCellRect = new Rect(ptCell.X, ptCell.Y, cell.ActualWidth, cell.ActualHeight);

                    // Any overlap with the shrunken rectangle counts; the cell need not lie wholly
                    // inside it.
                    return recReticleRect.IntersectsWith(recCellRect);
                }
            }
            return false;
        }

        private List<DataRetentionEditorCell> GetSelectedCells()
        {
            List<DataRetentionEditorCell> cells = new List<DataRetentionEditorCell>();

            if (null != this.SelectionReticle)
            {
                if (SelectionReticle.Visibility == Visibility.Visible)
                {
                    Point ptReticle = SelectionReticle.TranslatePoint(new Point(0.0, 0.0), this.ViewGrid);
                    Rect recReticleRect = new Rect(ptReticle.X, ptReticle.Y, SelectionReticle.ActualWidth, SelectionReticle.ActualHeight);

                    recReticleRect.Inflate(-4,-4);


                    // Applies the same shrunken-rectangle test as IsCellSelected to every cell in
                    // every band. With no reticle, or an invisible one, the list comes back empty.
                    for (int z = 0; z < bands.Count; z++)
                    {
                        List<DataRetentionEditorCell> bandRow = bands[z];

                        for (int d = 0; d < bandRow.Count; d++)
                        {
                            DataRetentionEditorCell cell = bandRow[d];
                            Point ptCell = cell.TranslatePoint(new Point(0.0, 0.0), this.ViewGrid);
                            Rect recCellRect = new Rect(ptCell.X, ptCell.Y, cell.ActualWidth, cell.ActualHeight);

                            if (recReticleRect.IntersectsWith(recCellRect))
                            {
                                cells.Add(cell);
                            }
                        }
                    }
                }
            }

            return cells;
        }

    }
}
