/*
 * One day of a backup schedule, holding the weekday and the share of data backed up that day in
 * percent.
 */
using System;
using Prism.Mvvm;


namespace VallaNo.StoreOnce.Data
{
    public class BackupScheduleDay : BindableBase
    {
        private DayOfWeek _Day;
        /// <summary>
        /// Defaults to 10, but BackupSchedule seeds its days with 0.
        /// </summary>
        private double _Percentage = 10.0;


        public BackupScheduleDay()
        {
        }


        public BackupScheduleDay(DayOfWeek day, double percentage)
        {
            _Day = day;
            _Percentage = percentage;
        }


        public DayOfWeek Day {
            get => _Day;
            set {
                SetProperty(ref _Day, value, "Day");
            }
        }


        public double Percentage {
            get => _Percentage;
            set {
                // Unlike BackupDataItem.Size, this value is not clamped to a range.
                SetProperty(ref _Percentage, value, "Percentage");
            }
        }
    }
}
