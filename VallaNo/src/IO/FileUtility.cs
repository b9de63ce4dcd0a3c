using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Security.Cryptography;
using VallaNo.ServiceModel;

namespace VallaNo.IO {
	// ******************************************************************
	/// <summary>
	/// Provides a helper utility for commonly used tasks when dealing with
	/// file operations.
	/// </summary>
	public class FileUtility {
	
		// ------------------------------------------------------------------
		/// <summary>
		/// Validates the specified file path.
		/// </summary>
		/// <param name="filename">The path and filename to check.</param>
		/// <param name="throwOnError">Not used; errors are always returned 
		/// in the ServiceResult and no exceptions are thrown.</param>
		/// <returns>Returns the result as a ServiceResult.</returns>
		public static ServiceResult ValidateFilePath(string filename, bool throwOnError = true) {
			ServiceResult result = ServiceResult.Success;
			try {
				string error = String.Empty;
				// Passes false so the boolean overload reports problems instead of throwing.
				// Exceptions that still escape, such as ArgumentException from
				// Path.GetDirectoryName on illegal characters, become a failed result.
				if (!ValidateFilePath(filename, ref error, false)) {
					result.Succeeded = false;
					result.ErrorMessage = error;
				}
			} catch (Exception ex) {
				result = ServiceResult.FromException(ex);
			}
			return result;
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Validates the specified file path.
		/// </summary>
		/// <param name="filename">The path and filename to check.</param>
		/// <param name="error">A reference to an error message that may be set if validation fails.</param>
		/// <param name="throwOnError">If <code>true</code> then any error 
		/// will cause an exceptino. Otherwise returns 
		/// the result as a boolean.</param>
		/// <returns>If successful, <code>true</code>.</returns>
		public static bool ValidateFilePath(string filename, ref string error, bool throwOnError = true) { 
			
			// Reset first, so a successful check leaves the error empty.
			error = String.Empty;

			if (String.IsNullOrEmpty(filename)) {
				error = LanguageResources.ERROR_EmptyFilePath;
				
				if (throwOnError) {
					throw new ApplicationException(error);
				}
				return false;
			}
			
			// get only the directory path
			if (!Directory.Exists(Path.GetDirectoryName(filename))) {
				// Only the directory has to exist, not the file. A bare name such as "a.txt" has
				// an empty directory part and a root such as "C:\" has none, so both fail here.
				error = LanguageResources.ERROR_InvalidPath;
				if (throwOnError) {
					throw new ApplicationException(error);
				}
				return false;
			}
			
			return true;
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Retrieves the directory path of the running process.
		/// </summary>
		public static string GetProcessPath() {
			// These members only forward to DirectoryUtility, so both classes behave alike.
			return DirectoryUtility.GetProcessPath();
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Verifies that the specified path exists or creates it, then empties
		/// [removes all files and folders within] the path.
		/// </summary>
		public static void VerifyEmptyFolder(string path) {
			DirectoryUtility.VerifyEmptyFolder(path);
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Empties the contents of the folder by deleting all files and folders
		/// in the specified path.
		/// </summary>
		public static void EmptyFolder(string path) {
			DirectoryUtility.EmptyFolder(path);
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Deletes the the specified folder and all contained folders
		/// and files within the specified path.
		/// </summary>
		public static void DeleteFolder(string path) {
			DirectoryUtility.DeleteFolder(path);
		}

	} // class FileUtility
} // ns
