using System;

namespace VallaNo
{
    /// <summary>
    /// Special case exception that may be created by the infrastructure and serve up friendly (but not too friendly) messages as a result
    /// </summary>
    public class ApplicationException : Exception
    {
        /// <summary>
        /// Uses string.Empty as the format, so the message is empty and the exception is not fatal.
        /// </summary>
        public ApplicationException()
            : this(false, null, string.Empty)
        { }

        public ApplicationException(string format, params object[] args)
            : this(false, null, format, args)
        { }

        public ApplicationException(Exception innerException, string format, params object[] args)
            : this(false, innerException, format, args)
        { }

        /// <summary>
        /// The message comes from string.Format, so literal braces need doubling and a null format
        /// throws ArgumentNullException.
        /// </summary>
        public ApplicationException(bool isFatal, Exception innerException, string format, params object[] args)
            : base(string.Format(format, args), innerException)
        {
            IsFatal = isFatal;
        }

        public bool IsFatal { get; protected set; }
    }

    /// <summary>
    /// Utility class for consistent handling of disposing objects
    /// </summary>
    public sealed class DisposeUtility
    {
        private DisposeUtility()
        { }

        /// <summary>
        /// Disposes and discards any errors
        /// </summary>
        /// <param name="obj">Assumes the parameter is a disposable object - if it is not, nothing is done</param>
        public static void DisposeQuietly(object obj)
        {
            DisposeQuietly(obj, false);
        }

        /// <summary>
        /// Disposes with an optional event publish to notify the caller that something went wrong
        /// </summary>
        /// <param name="publishError">If true, then the internal "Publish" method on the Error class is called when an error occurs</param>
        public static void DisposeQuietly(object obj, bool publishError)
        {
            // Verify whether or not we were even give a disposable object
            var idisp = obj as IDisposable;
            // Null and non-disposable objects both return here without error.
            if (idisp == null) return;        // NO: get out of here

            try { idisp.Dispose(); }
            catch (Exception e)
            {
                // Dispose failures are always swallowed; they are logged only when publishError is
                // true, and that publish never throws.
                if (publishError) Error.PublishQuietly(e);
            }
        }
    }
}
