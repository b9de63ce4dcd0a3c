/*
 * Reports errors to the user and passes them on through Error.PublishQuietly. A message box
 * appears only when a WPF application with a main window exists. Any exception thrown while
 * showing the box is written to the console. Publishing sits in finally blocks, so it happens
 * whether or not the box was shown.
 */
using System;
using System.Windows;

namespace VallaNo
{
	public static class ErrorManager
	{
		#region Functions
		public static void Report(Exception ex)
		{
			try
			{
				// Callers with no Application or MainWindow, such as during startup, skip the box
				// but are still published.
				if (Application.Current != null && Application.Current.MainWindow != null)
				{
					MessageBox.Show(ex.Message, LanguageResources.ErrorOccured, 
                        MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			catch (Exception ex2)
			{
				Console.WriteLine(ex2.ToString());
			}
			finally
			{
				Error.PublishQuietly(ex);
			}
		}

		/// <summary>
		/// The message is formatted twice, once for the box and once for publishing.
		/// </summary>
		public static void Report(string format, params object[] args)
		{
			try
			{
				if (Application.Current != null && Application.Current.MainWindow != null)
				{
					MessageBox.Show(string.Format(format, args), LanguageResources.ErrorOccured, 
                        MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			catch (Exception ex2)
			{
				Console.WriteLine(ex2.ToString());
			}
			finally
			{
				Error.PublishQuietly(string.Format(format, args));
			}
		}

		/// <summary>
		/// Publishes without any user-visible message box.
		/// </summary>
		public static void Publish(Exception ex)
		{
			Error.PublishQuietly(ex);
		}
		#endregion
	}
}
