using System.Reflection;

namespace VallaNo.Modules.Nimble
{
    public static class AppHelper
    {
        /// <summary>Version of the running program (the module's own when no program started it).</summary>
        public static string ApplicationVersion => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString();
    }
}
