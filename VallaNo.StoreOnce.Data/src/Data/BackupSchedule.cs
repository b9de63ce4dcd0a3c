/*
 * Holds a backup schedule as an observable collection of day entries that Newtonsoft.Json reads
 * and writes through Items. The collection is filled lazily with default days on first access.
 */
using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Prism.Mvvm;


namespace VallaNo.StoreOnce.Data
{
    [Serializable]
    public class BackupSchedule : BindableBase
    {
        private ObservableCollection<BackupScheduleDay> _Items;


        public BackupSchedule()
        {
        }


        /// <summary>
        /// On first read, when the field is null, the getter seeds one entry per listed day, each
        /// at 0 percent. Assigning null makes the next read seed the defaults again.
        /// </summary>
        [JsonProperty]
        public ObservableCollection<BackupScheduleDay> Items {
            get {
                if (_Items == null) {
                    _Items = new ObservableCollection<BackupScheduleDay>();
                    _Items.Add(new BackupScheduleDay(DayOfWeek.Sunday, 0));
                    _Items.Add(new BackupScheduleDay(DayOfWeek.Monday, 0));
                    _Items.Add(new BackupScheduleDay(DayOfWeek.Tuesday, 0));
                    _Items.Add(new BackupScheduleDay(DayOfWeek.Wednesday, 0));
                    _Items.Add(new BackupScheduleDay(DayOfWeek.Thursday, 0));
                    _Items.Add(new BackupScheduleDay(DayOfWeek.Friday, 0));
                    _Items.Add(new BackupScheduleDay(DayOfWeek.Saturday, 0));
                    _Items.Add(new BackupScheduleDay(DayOfWeek.Sunday, 0));
                }

                return _Items;
            }
            set {
                // Replaces the whole collection and raises Items. Changes inside the collection
                // are reported by ObservableCollection itself.
                SetProperty(ref _Items, value, "Items");
            }
        }
    }
}
