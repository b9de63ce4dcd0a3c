/*
 * Clickable cell whose IsChecked property drives the Checked and Unchecked visual states. It
 * passes qualifying left-button releases to its ParentBand through InternalCheckCell.
 */
namespace VallaNo.Windows.Controls {
    using System.Windows;
    using System.Windows.Input;

    public class ScheduleCell : Control {
        public static readonly DependencyProperty IsCheckedProperty = RegisterProperty<bool, ScheduleCell>("IsChecked", false);

        /// <summary>
        /// Both are internal fields that this class never sets itself; while ParentBand is null, a
        /// click changes nothing.
        /// </summary>
        internal ScheduleBand ParentBand;
        internal ScheduleBandItem ScheduleItem;

        public ScheduleCell() {
            DefaultStyleKey = typeof(ScheduleCell);
        }

        public bool IsChecked {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e) {
            base.OnDependencyPropertyChanged(e);

            if (e.Property == IsCheckedProperty) {
                OnIsCheckedChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            // Passes the same value as old and new so the freshly applied template starts in the
            // state matching IsChecked.
            OnIsCheckedChanged(IsChecked, IsChecked);
        }

        protected virtual void OnIsCheckedChanged(bool oldValue, bool newValue) {
            GoToState(true, newValue ? "Checked" : "Unchecked");
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
            base.OnMouseLeftButtonUp(e);

            // Forwards only when ControlUtility.HitTestVisual accepts the release for this cell
            // and a band is attached. The cell never toggles IsChecked itself here.
            if (ControlUtility.HitTestVisual(this, e) && ParentBand != null) {
                ParentBand.InternalCheckCell(this, e);
            }
        }
    }
}
