/*
 * Backs one entry in a data type filter list, with an optional data type, check and exclusive
 * flags and a count. Name is derived from DataType and Count, so their setters also raise a change
 * for Name.
 */
using VallaNo.Data;
using Prism.Commands;


namespace VallaNo.StoreOnce.Data
{
    public class BackupDataTypeFilter : Bindable
    {
        private BackupDataTypes? _DataType;
        private bool _IsChecked;
        private bool _IsExclusive;
        private uint _Count;


        /// <summary>
        /// Count defaults to 1. A null dataType stands for the whole set, labelled with
        /// DataResources.All.
        /// </summary>
        public BackupDataTypeFilter(BackupDataTypes? dataType = null, bool isChecked = false, bool isExclusive = false, uint count = 1)
        {
            DataType = dataType;
            IsChecked = isChecked;
            IsExclusive = isExclusive;
            Count = count;
        }


        public BackupDataTypes? DataType {
            get => _DataType;
            set {
                // The outer check stops a Name notification when the value is unchanged.
                if (value != _DataType) {
                    SetProperty(ref _DataType, value, "DataType");
                    RaisePropertyChanged(() => Name);
                }
            }
        }


        public bool IsChecked {
            get => _IsChecked;
            set {
                SetProperty(ref _IsChecked, value, "IsChecked");
            }
        }


        public bool IsExclusive {
            get => _IsExclusive;
            set {
                SetProperty(ref _IsExclusive, value, "IsExclusive");
            }
        }


        public uint Count {
            get => _Count;
            set {
                // Same guard as DataType, because Count also feeds Name.
                if (value != _Count) {
                    SetProperty(ref _Count, value, "Count");
                    RaisePropertyChanged(() => Name);
                }
            }
        }


        /// <summary>
        /// Formats as "label (count)". For example, DataType SQLServer with Count 4 gives the
        /// SQLServer resource name followed by " (4)".
        /// </summary>
        public string Name {
            get {
                if (!DataType.HasValue) {
                    return string.Format("{0} ({1})", DataResources.All, Count);
                }
                return string.Format("{0} ({1})", BackupDataType.GetNameOf(DataType.Value), Count);
            }
            // Assignments are ignored, because Name always comes from DataType and Count.
            set {
                // Do nothing...
            }
        }
    }
}
