namespace VallaNo.Modules.Nimble.Models
{
    /// <summary>
    /// Representing possible alert status.
    /// </summary>
    public enum AlertMode
    {
        /// <summary>
        /// Declaration order sets the underlying values from 0. Reordering changes any stored or
        /// numeric mapping.
        /// </summary>
        Critical,
        Warning,
        Info,
        Notification,
        Text,
        Success,
        Locked
    }
}
