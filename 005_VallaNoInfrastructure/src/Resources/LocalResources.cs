namespace VallaNo.Infrastructure.Resources
{
    /// <summary>
    /// Texts of this assembly's views and view models.
    /// </summary>
    public static class LocalResources
    {
        public static string Working => FrameworkResources.Working;
    }
}
