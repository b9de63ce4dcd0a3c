/*
 * Both trace entry points have empty bodies, so every call is discarded.
 */
namespace VallaNo
{
    /// <summary>
    /// Framework trace class
    /// </summary>
    public static class Trace
    {
        public static void WriteLine(object value)
        {
        }

        public static void WriteLine(string format, params object[] args)
        {
        }
    }
}
