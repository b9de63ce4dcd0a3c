namespace VallaNo.Configuration
{
	/// <summary>The ADO.NET provider of <see cref="DatabaseSettings"/>.</summary>
	public enum DatabaseType
	{
		SqlServer,
		OleDb,
		Odbc,
	}

	/// <summary>How <see cref="EmailSettings"/> sends mail.</summary>
	public enum MailTransports
	{
		Smtp,
	}
}

namespace VallaNo.Diagnostics
{
	/// <summary>
	/// The least <see cref="EventKind"/> that <see cref="EventLogger"/> writes; compared with the
	/// kind by value.
	/// </summary>
	public enum EventLoggingVerbosity
	{
		Error = (int)EventKind.Error,
	}
}
