using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;

namespace VallaNo.IO {
	// ******************************************************************
    /// <summary>
    /// Provides a helper utility for commonly used tasks when dealing with
    /// file operations.
    /// </summary>
	public class DirectoryUtility {

		// ------------------------------------------------------------------
		/// <summary>
		/// Retrieves the directory path of the running process.
		/// </summary>
		public static string GetProcessPath() {
			// This is the folder of the main module, the executable that started the process. For
			// a hosted application that is the host's folder.
			using (Process process = Process.GetCurrentProcess()) {

				string path = String.Empty;

				using (ProcessModule info = process.MainModule) {
					path = Path.GetDirectoryName(info.FileName);
				}
				process.Close();
				return path;
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Verifies that the specified path exists or creates it, then empties
        /// [removes all files and folders within] the path.
		/// </summary>
		public static void VerifyEmptyFolder(string path) {

			// Always ensure the path is empty
			EmptyFolder(path);
			// EmptyFolder does nothing for a missing path, so a newly created folder starts empty.
			// An existing folder is emptied but kept.
			if (Directory.Exists(path) == false) {
				// create if not exists
				Directory.CreateDirectory(path);
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Empties the contents of the folder by deleting all files and folders
        /// in the specified path.
		/// </summary>
		public static void EmptyFolder(string path) {

			if (Directory.Exists(path)) {
				string[] files;
				string[] folders;
				// Files are deleted before subfolders. A delete that throws stops the emptying
				// part way.
				files = Directory.GetFiles(path);
				// delete files
				foreach (string file in files) {
					File.Delete(file);
				}
				// delete folders and contents
				folders = Directory.GetDirectories(path);
				foreach (string folder in folders) {
					DeleteFolder(folder);
				}
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Deletes the the specified folder and all contained folders
        /// and files within the specified path.
		/// </summary>
		public static void DeleteFolder(string path) {
			if (Directory.Exists(path)) {
				// first empty directory
				EmptyFolder(path);

				// then remove directory and subdirectories (all files and folders)
				Directory.Delete(path, true);
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Returns a list of files for all files found in the specified folder and, if specified,
		/// in all subfolders.
		/// </summary>
		/// <param name="path">Root path for querying.</param>
		/// <param name="searchPattern" >A string of all extensions to use for searching. Use '|' between extensions.</param>
		/// <param name="recursive" >If <code>true</code> then all subfolders are queried.</param>
		/// <returns>A strong list of all file paths.</returns>
		public static List<string> GetFiles(string path, string searchPattern, bool recursive) {
			List<string> results = new List<string>();

			InternalGetFiles(path, searchPattern, recursive, results);

			return results;
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Returns the part of the path that follows the specified root path.
		/// If the path does not start with the root path, it is returned unchanged.
		/// </summary>
		public static string GetPathRelativeTo(string rootPath, string path) {
			// returns just file and folders from path, relative to rootPath

			string result = path;
			// The root is taken without its trailing separator, so "C:\data\" and "C:\data" both
			// give "\a.txt" for "C:\data\a.txt"; a sibling such as "C:\database" does not match.
			// The prefix test ignores case under the current culture.
			string root = rootPath.TrimEnd('\\', '/');
			if (result.StartsWith(root, StringComparison.CurrentCultureIgnoreCase) && (result.Length == root.Length || result[root.Length] == '\\' || result[root.Length] == '/')) {
				int start = root.Length;
				int length = result.Length - start;
				result = result.Substring(start, length);
			}
			return result;
		}

		/// <summary>
		/// Subfolders are searched before the folder's own files, so deeper files come first in the
		/// list.
		/// </summary>
		private static void InternalGetFiles(string path, string searchPattern, bool recursive, List<string> list) {

			if (recursive) {
				// enumerate any subfolders
				string[] folders = Directory.GetDirectories(path);
				foreach (string folderPath in folders) {
					InternalGetFiles(folderPath, searchPattern, recursive, list);
				}
			}

			// search for *.*, not pattern in order to compare to entire pattern
			string[] files = Directory.GetFiles(path, "*.*");
			foreach (string filePath in files) {
				// look for '.ext' as substring in pattern
				string extension = Path.GetExtension(filePath);
				// Matching is by substring, so with the pattern ".txt|.csv" a file "a.CSV" is
				// kept. Files without an extension never match.
				if (!String.IsNullOrEmpty(extension) && searchPattern.IndexOf(extension, StringComparison.CurrentCultureIgnoreCase) >= 0) {
					list.Add(filePath);
				}
			}
		}


	} // class DirectoryUtility
} // ns
