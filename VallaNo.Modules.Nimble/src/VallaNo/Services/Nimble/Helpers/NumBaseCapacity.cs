namespace VallaNo.Services.Nimble.Helpers
{
    /// <summary>
    /// The unit a capacity is entered in: decimal terabytes or binary tebibytes.
    /// </summary>
    public enum NumBaseCapacity
    {
        TB,
        TiB
    }
}
