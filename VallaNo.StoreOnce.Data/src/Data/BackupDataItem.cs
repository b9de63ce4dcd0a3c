/*
 * Pairs a backup data type with a size share given in percent, held for binding.
 */
using System;
using Prism.Mvvm;


namespace VallaNo.StoreOnce.Data
{
    public class BackupDataItem : BindableBase
    {
        private BackupDataTypes _DataType = BackupDataTypes.Mixed;
        private double _Size = 10.0;


        public BackupDataItem()
        {
        }


        /// <summary>
        /// Uses the Mixed data type.
        /// </summary>
        public BackupDataItem(double percentSize)
            : this(BackupDataTypes.Mixed, percentSize)
        {
        }


        public BackupDataItem(BackupDataTypes dataType, double percentSize)
        {
            _DataType = dataType;
            _Size = percentSize;
        }


        public BackupDataTypes DataType
        {
            get => _DataType;
            set {
                SetProperty(ref _DataType, value, "DataType");
            }
        }


        public double Size
        {
            get => _Size;
            set {
                // The setter clamps Size to 1 through 100, so 150 becomes 100 and 0 becomes 1.
                // Constructors store percentSize unclamped.
                SetProperty(ref _Size, Math.Max(1, Math.Min(100, value)), "Size");
            }
        }
    }
}
