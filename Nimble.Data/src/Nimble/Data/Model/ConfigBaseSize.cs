namespace Nimble.Data.Model
{
    /// <summary>
    /// Starting size of a new configuration; sizes from SmallExpansion on add expansion shelves.
    /// </summary>
    public enum ConfigBaseSize
    {
        S,
        M,
        L,
        SmallExpansion,
        XL,
        XXL
    }
}
