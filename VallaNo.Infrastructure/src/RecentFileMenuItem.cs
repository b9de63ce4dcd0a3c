/*
 * A plain data holder for a recent-file menu entry, with its path and icon locations kept as
 * unparsed strings.
 */
namespace VallaNo.Infrastructure
{
    public class RecentFileMenuItem : IMenuItem
    {
        #region IMenuItem Members

        public string Description { get; set; }

        public string Path { get; set; }

        public string Header { get; set; }

        public string IconUri { get; set; }

        public string SmallIconUri { get; set; }

        #endregion IMenuItem Members
    }
}
