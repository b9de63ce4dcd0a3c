/*
 * Exception for a failed configuration rule that also carries an AlertMode severity, which callers
 * can read from Mode; constructors with a mode parameter default it to Warning.
 */
using System;
using System.Runtime.Serialization;
using VallaNo.StoreServ.Model;

namespace VallaNo.StoreServ.Data
{
	/// <summary>
	/// Represents errors that occur when a configuration rule fails.
	/// </summary>
	[Serializable]
	public class ConfigRuleException : Exception
	{
		/// <summary>
		/// Leaves Mode at its zero value, which is AlertMode.Critical rather than Warning.
		/// </summary>
		public ConfigRuleException()
		{
		}

		public ConfigRuleException(string message, AlertMode mode = AlertMode.Warning) : base(message)
		{
			this.Mode = mode;
		}

		public ConfigRuleException(string message, Exception innerException, AlertMode mode = AlertMode.Warning) : base(message, innerException)
		{
			this.Mode = mode;
		}

		protected ConfigRuleException(SerializationInfo info, StreamingContext context, AlertMode mode = AlertMode.Warning) : base(info, context)
		{
			this.Mode = mode;
		}

		public AlertMode Mode { get; set; }

	}
}
