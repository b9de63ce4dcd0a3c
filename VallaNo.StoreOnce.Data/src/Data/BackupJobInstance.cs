/*
 * A BackupJob built from an existing job through the base constructor, with an Instancing value
 * added that defaults to BackedUpBy. The parameterless constructor leaves Instancing at the enum
 * default.
 */
using System;


namespace VallaNo.StoreOnce.Data
{
    [Serializable]
    public class BackupJobInstance : BackupJob
    {
        private BackupJobInstancing _Instancing;


        public BackupJobInstance()
        {
        }


        public BackupJobInstance(BackupJob source, BackupJobInstancing instancing = BackupJobInstancing.BackedUpBy)
            : base(source)
        {
            Instancing = instancing;
        }


        public BackupJobInstancing Instancing {
            get => _Instancing;
            set {
                SetProperty(ref _Instancing, value, "Instancing");
            }
        }
    }
}
