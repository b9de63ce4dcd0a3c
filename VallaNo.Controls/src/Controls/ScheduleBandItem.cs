/*
 * Bindable data item that pairs a day number with a DataRetentionEventTypes value; both setters go
 * through SetProperty.
 */
namespace VallaNo.Windows.Controls {
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using VallaNo.Data;

    public class ScheduleBandItem : Bindable {
        private DataRetentionEventTypes _EventType;
        private int _Day;

        public ScheduleBandItem() {
        }

        /// <summary>
        /// Assigns the backing fields directly, so construction bypasses SetProperty.
        /// </summary>
        public ScheduleBandItem(int day, DataRetentionEventTypes eventType) {
            _Day = day;
            _EventType = eventType;
        }

        public DataRetentionEventTypes EventType {
            get { return _EventType; }
            set { SetProperty(ref _EventType, value); }
        }

        public int Day {
            get { return _Day; }
            set { SetProperty(ref _Day, value); }
        }
    }
}
