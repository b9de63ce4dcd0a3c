namespace VallaNo.Modules
{
    /// <summary>
    /// Marks the bill-of-materials pane of a module that designs StoreServ arrays (StoreServ and
    /// Merlin).
    /// </summary>
    public interface IBOMViewModel
    {
    }
}
