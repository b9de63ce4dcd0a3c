namespace VallaNo.Modules.Nimble.Repository
{
    /// <summary>
    /// One candidate configuration of the capacity wizard, with its scores.
    /// </summary>
    public class CapacitySolution
    {
        public double Delta { get; set; }
        public long IOPS { get; set; }
        public double Price { get; set; }
        public int Quantity { get; set; }
        public double UsableTiB { get; set; }
        public double PerformanceScore { get; set; }
        public double PriceScore { get; set; }
        public double QuantityScore { get; set; }
    }
}
