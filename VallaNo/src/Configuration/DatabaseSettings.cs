using System;
using System.Xml.Serialization;

using VallaNo.Text;

namespace VallaNo.Configuration
{
	[Serializable]
	public class DatabaseSettings
	{
		/// <summary>
		/// Gets or sets the type of database server.
		/// </summary>
		/// <value>The type of the server.</value>
		[XmlAttribute]
		public DatabaseType Type;
		/// <summary>
		/// Gets or sets the default connection string.
		/// </summary>
		/// <value>The connection string.</value>
		[XmlAttribute]
		public string ConnectionString;
		/// <summary>
		/// Gets or sets the encrypted default connection string.
		/// </summary>
		/// <value>The encrypted connection string.</value>
		[XmlAttribute]
		public byte[] EncryptedConnectionString;
		/// <summary>
		/// Gets or sets the default command timeout.
		/// </summary>
		/// <value>The command timeout.</value>
		[XmlAttribute]
		public int CommandTimeout;

		private string _connectionString;
		/// <summary>
		/// Gets the default connection string.
		/// </summary>
		/// <returns>The default connection string.</returns>
		public string GetConnectionString()
		{
			// Resolved once and cached. ConnectionString wins over EncryptedConnectionString, and
			// later changes to either field are ignored. With neither set the result is null and
			// resolution is tried again on the next call.
			if (_connectionString == null)
			{
				// Default connection string.
				if (ConnectionString != null)
				_connectionString = ConnectionString;
				
				// Encrypted connection string support.
				else if (EncryptedConnectionString != null)
				_connectionString = TextUtility.Decrypt(EncryptedConnectionString);
			}
			return _connectionString;
		}
	}
}
