using System;

namespace VallaNo.Data
{
    /// <summary>
    /// Validation routines for objects and parameters
    /// </summary>
    public static class DataValidator
    {
        /// <summary>
        /// Reports failure through the return value instead of throwing. On success, error is
        /// empty.
        /// </summary>
        public static bool TryValidateObject(object item, out string error)
        {
            bool success = true;
            error = String.Empty;
            try
            {
                ValidateObject(item);
            }
            catch (Exception ex)
            {
                success = false;
                error = ex.Message;
            }
            return success;
        }

        /// <summary>
        /// Validates a Data Object which may be null or of an unknown instance type
        /// </summary>
        public static void ValidateObject(object item)
        {
            ValidateObject(item, String.Empty, true);
        }

        /// <summary>
        /// Validates a Data Object which may be null or of an unknown instance type
        /// </summary>
        public static void ValidateObject(object item, string argumentName)
        {
            ValidateObject(item, argumentName, true);
        }

        /// <summary>
        /// Validates a Data Object which may be null or of an unknown instance type
        /// </summary>
        public static void ValidateObject(object item, string argumentName, bool throwOnNull)
        {
            // When throwOnNull is set, null, an empty string and Guid.Empty all count as missing.
            // Without a name, a generic message is used.
            if (throwOnNull)
            {
                if ((item == null) ||
                    ((item is string) && ((item == null) || ((string)item == String.Empty))) ||
                    ((item is Guid) && (((Guid)item) == Guid.Empty)))
                {
                    if (string.IsNullOrEmpty(argumentName))
                        throw new ArgumentNullException(argumentName, LanguageResources.ERROR_UNKNOWN_NULL_DATA_OBJECT);
                    else
                        throw new ArgumentNullException(argumentName, String.Format(LanguageResources.ERROR_NULL_DATA_OBJECT, argumentName));
                }
            }

            // The object's own Validate runs whatever throwOnNull is. A null item never reaches
            // it.
            if (item is IValidatingDataObject)
                ((IValidatingDataObject)item).Validate();
        }

        /// <summary>
        /// Ensures a string value is not null or empty
        /// </summary>
        public static void ValidateProperty(string name, string val)
        {
			// Rejects both null and empty strings.
			if (String.IsNullOrEmpty(val))
				throw new ArgumentNullException(name, string.Format(LanguageResources.ERROR_PROPERTY_EMPTY_STRING, name));
        }

		/// <summary>
		/// Ensures a value is not null
		/// </summary>
		public static void ValidatePropertyNull(string name, object val)
		{
			if (val == null)
				throw new ArgumentNullException(name, string.Format(LanguageResources.ERROR_PROPERTY_NULL, name));
		}
    }
}
