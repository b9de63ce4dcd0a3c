/*
 * Builds the default backup job for one wizard scenario. It takes the job made by the base class
 * and overwrites its retention scheme, backup type, compression ratios and per-period change rates
 * with fixed values.
 */
using VallaNo.Data;
using VallaNo.Infrastructure;
using VallaNo.StoreOnce.Data;

namespace VallaNo.Modules.StoreOnce.ViewModels
{
    public class SimplivityWizardViewModel : ScenarioCommonViewModel
    {
        #region ctor.
        public SimplivityWizardViewModel(IMessageBoxService messageBoxService)
            : base(messageBoxService)
        {
        }
        #endregion

        protected override BackupJob InitializeNewJob()
        {
            // The base class fills the job first, and every assignment below then overwrites that
            // property's base value.
            BackupJob job = base.InitializeNewJob();

            // Retention of 31 daily / 4 weekly / 4 monthly / 2 annual
            DataRetentionScheme retention = new DataRetentionScheme();
            retention.DailyRetention = new RetentionInterval(RetentionUnits.CalendarDay, 31);
            retention.WeeklyRetention = new RetentionInterval(RetentionUnits.CalendarWeek, 4);
            retention.MonthlyRetention = new RetentionInterval(RetentionUnits.CalendarMonth, 4);
            retention.YearlyRetention = new RetentionInterval(RetentionUnits.CalendarYear, 2);
            job.BackupSchedule = retention;

            job.BackupType = BackupTypes.Scattered;
            // Both the initial and the current compression ratio start at 1.5, so they agree until
            // something later changes CompressionRatio.
            job.InitialCompressionRatio = job.CompressionRatio = 1.5;
            // Change rates grow with the period length, from 0.05 daily to 0.2 annually.
            job.DailyChangeRate = 0.05;
            job.WeeklyChangeRate = 0.08;
            job.MonthlyChangeRate = 0.12;
            job.AnnualChangeRate = 0.2;

            return job;
        }
    }
}
