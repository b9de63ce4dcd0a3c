/*
 * Draws a four-week row of day cells inside a templated grid, colouring each cell by the backup
 * event type of its ScheduleBandItem and letting clicks change that type. OnApplyTemplate finds
 * the optional LayoutGrid and calls ApplyState, which first builds any missing cells through
 * PopulateGrid and then binds every cell to an item, a check state and a brush. Changes to Items
 * or to the four event brushes run ApplyState again. InternalCheckCell takes a clicked cell,
 * writes the chosen event type into that cell's item, copies it across matching weekdays when
 * ModulateByWeek is set, and raises ScheduleChanged with the whole list.
 */
namespace VallaNo.Windows.Controls {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using VallaNo.Data;

    public class ScheduleBand : Control {
        /// <summary>
        /// The band always shows four weeks, one column and one cell per day.
        /// </summary>
        private const int DAY_COUNT = 28;

        /// <summary>
        /// Each element describes one day. ApplyState finds an item by its Day, while PopulateGrid
        /// finds it by its list position. Assigning a new list triggers a redraw, but adding to or
        /// editing the list in place does not, because only a property change reaches
        /// OnItemsChanged.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty =
            RegisterProperty<IList<ScheduleBandItem>, ScheduleBand>(
                "Items",
                new List<ScheduleBandItem>()
            );

        /// <summary>
        /// These are the brushes for each event type. GetCellBackground maps Full, Incremental,
        /// Differential and Synthetic to these four brushes, and any other type to EmptyEventFill.
        /// </summary>
        public static readonly DependencyProperty FullEventFillProperty =
            RegisterProperty<Brush, ScheduleBand>(
                "FullEventFill",
                new SolidColorBrush(Colors.LawnGreen)
            );

        public static readonly DependencyProperty IncrementalEventFillProperty =
            RegisterProperty<Brush, ScheduleBand>(
                "IncrementalEventFill",
                new SolidColorBrush(Colors.Goldenrod)
            );

        public static readonly DependencyProperty DifferentialEventFillProperty =
            RegisterProperty<Brush, ScheduleBand>(
                "DifferentialEventFill",
                new SolidColorBrush(Colors.Yellow)
            );

        public static readonly DependencyProperty SyntheticEventFillProperty =
            RegisterProperty<Brush, ScheduleBand>(
                "SyntheticEventFill",
                new SolidColorBrush(Colors.Green)
            );

        public static readonly DependencyProperty EmptyEventFillProperty =
            RegisterProperty<Brush, ScheduleBand>(
                "EmptyEventFill",
                new SolidColorBrush(Colors.White)
            );

        /// <summary>
        /// When true, the 28 cells repeat the first seven day positions, so all four weeks show one
        /// weekly pattern. The divisor (int)DayOfWeek.Saturday + 1 used throughout is 7.
        /// </summary>
        public static readonly DependencyProperty ModulateByWeekProperty =
            RegisterProperty<bool, ScheduleBand>(
                "ModulateByWeek",
                false
            );

        /// <summary>
        /// Chooses which event type a click writes into an item. It is read only in
        /// InternalCheckCell.
        /// </summary>
        public static readonly DependencyProperty RetentionSchemeTypeProperty =
            RegisterProperty<RetentionSchemeTypes, ScheduleBand>(
                "RetentionSchemeType",
                RetentionSchemeTypes.Progressive
            );

        /// <summary>
        /// Holds one ScheduleCell per column. It is null when the template has no LayoutGrid or
        /// that part is not a Grid.
        /// </summary>
        private Grid grid;

        /// <summary>
        /// Raised after a click changes an item, carrying the Items list so handlers see the edited
        /// event types.
        /// </summary>
        public event EventHandler<EventArgs<IList<ScheduleBandItem>>> ScheduleChanged;

        public ScheduleBand() {
            DefaultStyleKey = typeof(ScheduleBand);
        }

        public IList<ScheduleBandItem> Items {
            get { return (IList<ScheduleBandItem>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public RetentionSchemeTypes RetentionSchemeType {
            get { return (RetentionSchemeTypes)GetValue(RetentionSchemeTypeProperty); }
            set { SetValue(RetentionSchemeTypeProperty, value); }
        }

        public Brush FullEventFill {
            get { return (Brush)GetValue(FullEventFillProperty); }
            set { SetValue(FullEventFillProperty, value); }
        }

        public Brush IncrementalEventFill {
            get { return (Brush)GetValue(IncrementalEventFillProperty); }
            set { SetValue(IncrementalEventFillProperty, value); }
        }

        public Brush DifferentialEventFill {
            get { return (Brush)GetValue(DifferentialEventFillProperty); }
            set { SetValue(DifferentialEventFillProperty, value); }
        }

        public Brush SyntheticEventFill {
            get { return (Brush)GetValue(SyntheticEventFillProperty); }
            set { SetValue(SyntheticEventFillProperty, value); }
        }

        public Brush EmptyEventFill {
            get { return (Brush)GetValue(EmptyEventFillProperty); }
            set { SetValue(EmptyEventFillProperty, value); }
        }

        public bool ModulateByWeek {
            get { return (bool)GetValue(ModulateByWeekProperty); }
            set { SetValue(ModulateByWeekProperty, value); }
        }

        public bool HasEvents {
            get {
                bool result = false;

                if (Items != null) {
                    // True when at least one day has an event other than Empty.
                    result = Items.Where(item => item.EventType != DataRetentionEventTypes.Empty).Count() > 0;
                }

                return result;
            }
        }

        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e) {
            base.OnDependencyPropertyChanged(e);

            // EmptyEventFill is left out here, so changing it does not repaint cells that are
            // already empty.
            if (e.Property == FullEventFillProperty || e.Property == IncrementalEventFillProperty || e.Property == DifferentialEventFillProperty || e.Property == SyntheticEventFillProperty) {
                OnEventBrushesChanged();
            } else if (e.Property == ItemsProperty) {
                OnItemsChanged();
            }
        }

        /// <summary>
        /// This hook and OnItemsChanged both redraw the whole band; an override that skips the base
        /// call also skips the redraw.
        /// </summary>
        protected virtual void OnEventBrushesChanged() {
            ApplyState();
        }

        protected virtual void OnItemsChanged() {
            ApplyState();
        }

        /// <summary>
        /// The grid part is optional, so a template without LayoutGrid leaves grid null, and
        /// ApplyState then draws nothing.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            grid = GetTemplateChild<Grid>("LayoutGrid", false);

            ApplyState();
        }

        /// <summary>
        /// Creates columns and cells up to DAY_COUNT, giving each new cell an item, a check state
        /// and a brush. ApplyState always runs this first and then overwrites the item, check state
        /// and background of every cell, so the values set here last only until that loop.
        /// </summary>
        private void PopulateGrid() {
            if (grid != null) {
                // Only adds columns and cells; it never removes them. When the template is applied
                // again, the existing ones are kept.
                while (grid.ColumnDefinitions.Count < DAY_COUNT) {
                    ColumnDefinition cd = new ColumnDefinition {
                        Width = new GridLength(1, GridUnitType.Star)
                    };

                    grid.ColumnDefinitions.Add(cd);
                }

                while (grid.Children.Count < DAY_COUNT) {
                    ScheduleCell cell = new ScheduleCell();
                    cell.ParentBand = this;
                    // This is read before Add, so it equals the new cell's index, from 0 to 27.
                    int modulus = grid.Children.Count;
                    ScheduleBandItem item = null;

                    if (ModulateByWeek) {
                        // When weeks repeat, cell i uses item i mod 7, so cells 0, 7, 14 and 21
                        // share item 0.
                        modulus = modulus % ((int)DayOfWeek.Saturday + 1);
                    }

                    // Fails if Items is null; cells beyond Items.Count get no item, so clicking
                    // them does nothing.
                    item = modulus >= 0 && modulus < Items.Count ? Items[modulus] : null;
                    cell.ScheduleItem = item;
                    // An Empty item gives an unchecked cell, and no Background is set for it
                    // below.
                    cell.IsChecked = item != null && item.EventType != DataRetentionEventTypes.Empty;

                    if (item != null) {
                        if (item.EventType == DataRetentionEventTypes.Full) {
                            cell.Background = FullEventFill;
                        } else if (item.EventType == DataRetentionEventTypes.Incremental) {
                            cell.Background = IncrementalEventFill;
                        } else if (item.EventType == DataRetentionEventTypes.Differential) {
                            cell.Background = DifferentialEventFill;
                        } else if (item.EventType == DataRetentionEventTypes.Synthetic) {
                            cell.Background = SyntheticEventFill;
                        }
                    }

                    // Children.Count before Add is the new cell's column index.
                    Grid.SetColumn(cell, grid.Children.Count);

                    grid.Children.Add(cell);
                }
            }
        }

        /// <summary>
        /// Toggles the cell and picks the event type from the retention scheme and the modifier
        /// keys.
        /// </summary>
        internal void InternalCheckCell(ScheduleCell cell, MouseButtonEventArgs e) {
            // The cell is flipped first, and its new state decides whether a type is chosen or
            // Empty is stored. For example, clicking a checked Full cell unchecks it and stores
            // Empty.
            cell.IsChecked = !cell.IsChecked;

            if (cell.ScheduleItem != null) {
                DataRetentionEventTypes fillType = DataRetentionEventTypes.Empty;

                if (cell.IsChecked) {
                    // For example, FullIncremental without Shift stores Incremental, and with
                    // Shift it stores Full.
                    if ((RetentionSchemeType == RetentionSchemeTypes.FullIncremental) || (RetentionSchemeType == RetentionSchemeTypes.FullDifferential)) {
                        // Shift gives a full backup; otherwise the scheme's partial type is used.
                        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) {
                            fillType = DataRetentionEventTypes.Full;
                        } else {
                            fillType = RetentionSchemeType == RetentionSchemeTypes.FullIncremental ? DataRetentionEventTypes.Incremental : DataRetentionEventTypes.Differential;
                        }
                    } else if (RetentionSchemeType == RetentionSchemeTypes.Full) {
                        // The Full and Progressive schemes both store Full whatever keys are held.
                        fillType = DataRetentionEventTypes.Full;
                    } else if (RetentionSchemeType == RetentionSchemeTypes.Progressive) {
                        fillType = DataRetentionEventTypes.Full;
                    } else if (RetentionSchemeType == RetentionSchemeTypes.Synthetic) {
                        // Shift is tested before Ctrl, so holding both gives Full. With neither
                        // key held, the scheme here is never FullIncremental, so Differential is
                        // stored.
                        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) {
                            fillType = DataRetentionEventTypes.Full;
                        } else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
                            fillType = DataRetentionEventTypes.Synthetic;
                        } else {
                            fillType = RetentionSchemeType == RetentionSchemeTypes.FullIncremental ? DataRetentionEventTypes.Incremental : DataRetentionEventTypes.Differential;
                        }
                    }
                }

                if (cell.ScheduleItem != null) {
                    cell.ScheduleItem.EventType = fillType;

                    // In weekly mode the choice is copied to every item and cell on the same
                    // weekday, so all four weeks stay the same.
                    if (Items.Contains(cell.ScheduleItem) && ModulateByWeek) {
                        // For example, the item at index 9 gives 9 % 7 = 2, so items and cells 2,
                        // 9, 16 and 23 receive fillType. IndexOf returns the first match, so an
                        // item listed twice is grouped by its first position.
                        int modulus = Items.IndexOf(cell.ScheduleItem) % ((int)DayOfWeek.Saturday + 1);

                        foreach(var bandItem in Items.Where(item => Items.IndexOf(item) % ((int)DayOfWeek.Saturday + 1) == modulus)) {
                            bandItem.EventType = fillType;
                        }

                        // Only the cells are repainted here; ScheduleChanged is raised afterwards.
                        for (int i = 0; i < grid.Children.Count; i++) {
                            ScheduleCell sc = grid.Children[i] as ScheduleCell;

                            if (sc != null && (i % ((int)DayOfWeek.Saturday + 1) == modulus)) {
                                sc.IsChecked = fillType != DataRetentionEventTypes.Empty;
                                sc.Background = GetCellBackground(fillType);
                            }
                        }
                    }

                    FireOnScheduleChanged();
                }
            }
        }

        /// <summary>
        /// Does nothing when Items is null or when no handler is attached.
        /// </summary>
        protected virtual void FireOnScheduleChanged() {
            if (ScheduleChanged != null && Items != null) {
                ScheduleChanged(this, new EventArgs<IList<ScheduleBandItem>>(Items));
            }
        }

        /// <summary>
        /// Runs when the template is applied and after Items or an event brush changes, rebinding
        /// every cell as a full repaint. It also copies the band's BorderBrush to each cell, but a
        /// later BorderBrush change alone does not run this method.
        /// </summary>
        private void ApplyState() {
            PopulateGrid();

            if (grid != null) {
                for (int i = 0; i < grid.Children.Count; i++) {
                    ScheduleCell sc = grid.Children[i] as ScheduleCell;

                    if (sc != null) {
                        sc.BorderBrush = BorderBrush;

                        // Looks items up by Day, but PopulateGrid looks them up by list position.
                        // The two agree only when item i has Day i.
                        int index = ModulateByWeek ? i % ((int)DayOfWeek.Saturday + 1) : i;
                        // Fails if Items is null.
                        ScheduleBandItem sbi = Items.Where(item => item.Day == index).FirstOrDefault();
                        sc.ScheduleItem = sbi;

                        if (sbi != null) {
                            sc.IsChecked = sbi.EventType != DataRetentionEventTypes.Empty;
                            sc.Background = GetCellBackground(sbi.EventType);
                        } else {
                            // A day with no item shows unchecked with EmptyEventFill and a null
                            // ScheduleItem, so clicking it in InternalCheckCell only flips the
                            // check.
                            sc.IsChecked = false;
                            sc.Background = GetCellBackground(DataRetentionEventTypes.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any type other than the four listed, Empty included, falls through to EmptyEventFill.
        /// </summary>
        private Brush GetCellBackground(DataRetentionEventTypes eventType) {
            if (eventType == DataRetentionEventTypes.Full) {
                return FullEventFill;
            } else if (eventType == DataRetentionEventTypes.Incremental) {
                return IncrementalEventFill;
            } else if (eventType == DataRetentionEventTypes.Differential) {
                return DifferentialEventFill;
            } else if (eventType == DataRetentionEventTypes.Synthetic) {
                return SyntheticEventFill;
            }

            return EmptyEventFill;
        }
    }
}
