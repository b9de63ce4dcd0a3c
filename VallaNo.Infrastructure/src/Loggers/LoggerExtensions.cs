/*
 * Maps each level name onto a Prism category and priority and passes the message to
 * ILoggerFacade.Log. Every overload that takes an exception folds it into one text and logs it
 * through Error(string).
 */
namespace VallaNo.Infrastructure
{
	using System;
	using Prism.Logging;

	/// <summary>
	/// Short forms of ILoggerFacade.Log. Exceptions are written with their stack trace; VallaNo.Infrastructure's
	/// Logger hands everything on to log4net.
	/// </summary>
	public static class LoggerExtensions
	{
		/// <summary>
		/// The null-conditional call turns logging into a no-op when no logger is present. The
		/// forwarding overloads below reach this check too, because an extension method can be
		/// called on a null reference.
		/// </summary>
		public static void Debug(this ILoggerFacade logger, string message) => logger?.Log(message, Category.Debug, Priority.Low);

		public static void Info(this ILoggerFacade logger, string message) => logger?.Log(message, Category.Info, Priority.None);

		public static void Warn(this ILoggerFacade logger, string message) => logger?.Log(message, Category.Warn, Priority.Medium);

		public static void Error(this ILoggerFacade logger, string message) => logger?.Log(message, Category.Exception, Priority.High);

		/// <summary>
		/// Exception.ToString gives the type, message and stack trace, so the logged entry reads as
		/// the message, a line break, then the trace.
		/// </summary>
		public static void Error(this ILoggerFacade logger, string message, Exception exception) => logger.Error(message + Environment.NewLine + exception);

		public static void Error(this ILoggerFacade logger, Exception exception) => logger.Error(exception.ToString());

		public static void Error(this ILoggerFacade logger, Exception exception, string message) => logger.Error(message, exception);

		/// <summary>
		/// Logged through Error, so it is filed as Category.Exception with high priority.
		/// </summary>
		public static void Exception(this ILoggerFacade logger, string message) => logger.Error(message);
	}
}
