/*
 * Adapts Prism's ILoggerFacade to log4net, sending every message through one log4net logger named
 * after this class.
 */
namespace VallaNo.Infrastructure.Loggers
{
	using log4net;
	using Prism.Logging;
	using System;

	public class Logger : Prism.Logging.ILoggerFacade
	{
		/// <summary>
		/// Every instance gets the same named logger, so output from all instances shares one
		/// category.
		/// </summary>
		private readonly ILog m_Logger = LogManager.GetLogger(typeof(Logger));

		public void Debug(string message)
		{
			m_Logger.Debug(message);
		}

		public void Debug(string message, Exception exception)
		{
			m_Logger.Debug(message, exception);
		}

		public void Warn(string message)
		{
			m_Logger.Warn(message);
		}

		public void Info(string message)
		{
			m_Logger.Info(message);
		}

		public void Error(string message)
		{
			m_Logger.Error(message);
		}

		public void Error(string message, Exception exception)
		{
			m_Logger.Error(message, exception);
		}

		/// <summary>
		/// Priority is ignored; Category.Exception is written at Error level, and a category
		/// outside these four cases writes nothing.
		/// </summary>
		public void Log(string message, Category category, Priority priority)
		{
			switch (category)
			{
				case Category.Debug: m_Logger.Debug(message); break;
				case Category.Warn: m_Logger.Warn(message); break;
				case Category.Exception: m_Logger.Error(message); break;
				case Category.Info: m_Logger.Info(message); break;
			}
		}
	}
}
