namespace VallaNo.Modules.Nimble.Models
{
    /// <summary>
    /// Capacity figures of a shelf, in decimal and binary units.
    /// </summary>
    public interface ICapacity
    {
        double RawTB { get; }
        double RawTiB { get; }
        double UsableTB { get; }
        double UsableTiB { get; }
        double CacheGB { get; }
        double CacheGiB { get; }
    }
}
