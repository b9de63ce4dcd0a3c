namespace VallaNo.Infrastructure
{
    /// <summary>
    /// An alert shown for a configuration: what is wrong, why, and how to solve it. Its only
    /// implementer and user is the StoreServ model, so it lives here in the namespace it names.
    /// </summary>
    public interface IAlertItem
    {
        string Title { get; set; }
        string Description { get; set; }
        string Solution { get; set; }
        bool IsActive { get; }
        void Clear();
    }
}
