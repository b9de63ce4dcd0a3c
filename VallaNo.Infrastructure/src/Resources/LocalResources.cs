namespace VallaNo.Infrastructure.Resources
{
    /// <summary>
    /// Texts of this assembly's view models.
    /// </summary>
    public static class LocalResources
    {
        /// <summary>The default busy text.</summary>
        public static string Working => "Working";
    }
}
