using System;
using System.Data;
using System.Net.NetworkInformation;
using System.IO;
using System.ServiceModel;
using System.Web;

using VallaNo.Configuration;
using VallaNo.Security;
using VallaNo.ServiceModel;

namespace VallaNo.Data
{
	/// <summary>
	/// Provides a database-generic interface to data providers.
	/// </summary>
	public class DataProvider
	{
		#region Constructors
		public DataProvider()
		{
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Returns database provider that manages the underlying database (e.g. SQL Server).
		/// </summary>
		public DbProvider Database
		{
			// The getter always goes through CreateDataProvider, so a subclass override decides
			// how and when the provider is built; _Database is only a cache behind it.
			get { return CreateDataProvider(); }
			protected set
			{
				// OnDatabaseChanged runs only when a different instance is assigned; assigning the
				// same instance again raises nothing.
				if( _Database != value )
				{
					_Database = value;
					OnDatabaseChanged(value);
				}
			}
		}
		protected DbProvider _Database;

		/// <summary>
		/// Asked of the operating system on every read; nothing is cached, so two reads can differ.
		/// </summary>
		public virtual bool IsNetworkAvailable
		{
			get
			{
				return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
			}
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// Creates database provider instance.
		/// </summary>
		/// <remarks>Descendants can override this in order to assign providers.</remarks>
		protected virtual DbProvider CreateDataProvider()
		{
			// Built once on first use from GetDatabaseSettings and then reused. This writes the
			// field, not the property, so OnDatabaseChanged is not raised for it.
			if( _Database == null )
			{
				var parameters = GetDatabaseSettings();
				_Database = DbProvider.Create(parameters);
			}
			return _Database;
		}

		/// <summary>
		/// Invoked when database instance has changed.
		/// </summary>
		protected virtual void OnDatabaseChanged(DbProvider database)
		{
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Creates a transaction instance.
		/// </summary>
		public IDbTransaction CreateTransaction()
		{
			return Database.CreateTransaction();
		}

		/// <summary>
		/// Create a generic parameter instance with given name, value and default direction (input).
		/// </summary>
		public IDbDataParameter CreateParameter(string name, object value)
		{
			return Database.CreateParameter(name, value);
		}

		/// <summary>
		/// Create a generic parameter instance with given name, value, and direction.
		/// </summary>
		public IDbDataParameter CreateParameter(string name, object value, ParameterDirection direction)
		{
			return Database.CreateParameter(name, value, direction);
		}

		/// <summary>
		/// Create a generic out only parameter instance with given name and value.
		/// </summary>
		public IDbDataParameter CreateOutputParameter(string name, object value)
		{
			return this.CreateParameter(name, value, ParameterDirection.Output);
		}

		/// <summary>
		/// Create a generic bi-directional parameter instance with given name and value that can be used to both pass a value and retrieve a value.
		/// </summary>
		public IDbDataParameter CreateBidirectionParameter(string name, object value)
		{
			return this.CreateParameter(name, value, ParameterDirection.InputOutput);
		}

		/// <summary>
		/// Retrieves the database settings from the configuration.
		/// </summary>
		protected virtual DatabaseSettings GetDatabaseSettings()
		{
			// CreateDataProvider calls this only while no provider exists; with no Settings
			// section this yields a new DatabaseSettings with no connection string.
			return Settings.Current.Database;
		}
		#endregion

		#region Event Dispatching
		/// <summary>
		/// Raises exception event, and writes to Windows event log.
		/// </summary>
		/// <param name="ex"><see cref="Exception"/> object containing exception information.</param>
		/// <param name="publish">True to write the information to the Windows event log.</param>
		protected virtual void OnException(Exception ex, bool publish)
		{
			if(publish)
			{
				// Publishing comes before the event, so the log is written even when a handler
				// throws.
				Error.PublishQuietly(ex);
			}
			OnProviderException(ex);
		}

		/// <summary>
		/// Raises exception event and writes to the Windows event log.
		/// </summary>
		/// <param name="ex"><see cref="Exception"/> object containing exception information.</param>
		protected virtual void OnException(Exception ex)
		{
			OnException(ex, true);
		}

		/// <summary>
		/// Raises the generic event fire event.
		/// </summary>
		/// <param name="kind"><see cref="EventKind"/> describing the type of event.</param>
		/// <param name="format">Message format string.</param>
		/// <param name="args">Message arguments.</param>
		protected virtual void OnEvent(EventKind kind, string format, params object[] args)
		{
			if (this.ProviderEvent != null)
			{
				this.ProviderEvent(this, new ProcessEventArgs(kind, format, args));
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// Occurs when a data provider exception is encountered.
		/// </summary>
		public event EventHandler<ErrorEventArgs> ProviderException;

		/// <summary>
		/// Raises the <see cref="ProviderException"/> event.
		/// </summary>
		/// <param name="ex">Exception that occurred.</param>
		protected void OnProviderException(Exception ex)
		{
			if (this.ProviderException != null)
			{
				ProviderException(this, new ErrorEventArgs(ex));
			}
		}

		/// <summary>
		/// Occurs when a data provider event is raised.
		/// </summary>
		public event EventHandler<ProcessEventArgs> ProviderEvent;
		#endregion

		#region Helpers
		/// <summary>
		/// Returns true/false value indicating whether the provider is being used from inside a web service or web application.
		/// </summary>
		protected bool IsWebService()
		{
			// Depends on the calling thread: only code running inside an ASP.NET request sees a
			// non-null HttpContext.
			return System.Web.HttpContext.Current != null;
		}
		#endregion
	}
}
