using System.Windows.Shell;

namespace VallaNo.Infrastructure
{
    /// <summary>
    /// TaskbarItemMessage: provides a set of properties
    /// used to display messages on the application task bar
    /// icon
    /// </summary>
    public class TaskbarItemMessage
    {
        public TaskbarItemMessage()
        {
            this.State = TaskbarItemProgressState.None;
            // -1 means no progress value. HasValue is true for any Value of zero or more,
            // including 0. TaskbarItemInfo progress runs from 0 to 1.
            this.Value = -1;
        }

        public TaskbarItemProgressState State { get; set; }

        public double Value { get; set; }

        public bool HasValue
        {
            get { return !(this.Value < 0); }
        }
    }
}
