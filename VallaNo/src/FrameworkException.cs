using System;

namespace VallaNo
{
    /// <summary>
    /// Special case exception that may be used by the Infrastructure to provide exception information to the user / client. The
    /// content of this message is unadulterated from user inputs
    /// </summary>
    public class FrameworkException : Exception
    {
        /// <summary>
        /// The message comes from string.Format, so literal braces need doubling and a null format
        /// throws.
        /// </summary>
        public FrameworkException(string format, params object[] args)
            : base(string.Format(format, args))
        { }
    }
}
