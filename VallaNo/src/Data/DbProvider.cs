/*
 * Wraps ADO.NET behind an abstract factory: subclasses supply the concrete connection, command,
 * adapter and parameter objects, the provider's exception type and a way to convert it, and this
 * class builds commands, parameters and transactions and runs them. A lazily created shared
 * instance, built from the configured database settings, serves callers that do not create their
 * own. Each Execute family of overloads builds a command and passes it to one internal method.
 * That command gets a fresh connection, or the transaction's connection when a transaction is
 * given. The internal method opens a closed connection, runs the command, converts provider
 * exceptions, clears the parameters and closes only what it opened. Reader-based results instead
 * leave the connection open until the reader is disposed, and a transaction from CreateTransaction
 * must be ended with CommitTransaction or RollbackTransaction, which close its connection.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.Common;

using VallaNo.Configuration;

namespace VallaNo.Data
{
   /// <summary>
   /// Concrete providers are chosen by the static Create methods, which set DatabaseSettings after
   /// construction, so every provider made there has its settings before first use.
   /// </summary>
   public abstract class DbProvider
   {
      public abstract bool NamedParameterSupported { get; }
      public abstract string ParameterFormat { get; }
      public abstract string ObjectFormat { get; }

      protected abstract IDbConnection GetConnection();
      protected abstract IDbCommand GetCommand();
      protected abstract IDbDataAdapter GetDataAdapter();
      protected abstract IDbDataParameter GetParameter();
      /// <summary>
      /// Exceptions are matched against this type by exact equality in the catch blocks below, so
      /// an exception of a derived type is rethrown unconverted.
      /// </summary>
      protected abstract Type ExceptionType { get;  }

      /// <summary>
      /// Called only with an exception whose runtime type equals ExceptionType; the returned
      /// DbException is what callers of the Execute methods see instead.
      /// </summary>
      protected abstract DbException ConvertException (Exception ex);

      /// <summary>
      /// Holds 1 January 1753 at 12:00. It is a writable static field, so assigning it changes the
      /// value for every user in the process.
      /// </summary>
      public static DateTime SQL_MINDATE = new DateTime(1753, 01, 01, 12, 0, 0);

      /// <summary>
      /// Lock object for the one-time creation of the shared instance; it is never exposed, so no
      /// outside code can lock on it.
      /// </summary>
      private static object _defaultSyncRoot = new object();
      private static DbProvider _default = null;

      public static DbProvider Default
      {
         get
         {
            // The outer check skips the lock once the instance exists; the inner check stops a
            // second thread that waited on the lock from creating another provider. If Create
            // throws, _default stays null and the next access tries again.
            if (_default == null) lock (_defaultSyncRoot)
               if (_default == null) _default = Create();
            return _default;
         }
      }

      public static DbProvider Create()
      {
         // Reads the current settings and requires a database section; without one a
         // ConfigurationErrorsException is thrown instead of a null provider being returned.
         Settings settings = Settings.Current;

         if (settings == null || settings.Database == null)
            throw new ConfigurationErrorsException("Must specify database section in configuration.");

         return Create(settings.Database);
      }

      public static DbProvider Create (DatabaseSettings databaseSettings)
      {
         if (databaseSettings == null) throw new ArgumentNullException("databaseSettings");

         DbProvider provider;

         // Maps the configured database type to a provider class; any type not listed here throws
         // InvalidOperationException with the type in the message.
         switch (databaseSettings.Type)
         {
            case DatabaseType.SqlServer:
               provider = new SqlProvider();
               break;
            case DatabaseType.OleDb:
               provider = new OleDbProvider();
               break;
            case DatabaseType.Odbc:
               provider = new OdbcProvider();
               break;

            default:
               throw new InvalidOperationException(string.Format("Cannot create provider for database type '{0}'.",
                  databaseSettings.Type));
         }

         // Assigned only after construction, so a subclass constructor still sees null settings.
         provider.DatabaseSettings = databaseSettings;

         return provider;
      }

      // Fields
      private DatabaseSettings _databaseSettings;

      /// <summary>
      /// CreateConnection and CreateCommand read this without a null check, so a provider must have
      /// its settings assigned before either is called.
      /// </summary>
      protected DatabaseSettings DatabaseSettings
      {
         get
         {
            return _databaseSettings;
         }

         set
         {
            _databaseSettings = value;
         }
      }

      /// <summary>
      /// Returns a new, unopened connection on each call; the caller owns it and must open and
      /// close it, unless it is handed to one of the Execute methods via a command.
      /// </summary>
      public IDbConnection CreateConnection()
      {
         IDbConnection connection = GetConnection();
         connection.ConnectionString = DatabaseSettings.GetConnectionString();

         return connection;
      }

      /// <summary>
      /// Opens a dedicated connection and begins a transaction on it; the connection stays open
      /// until CommitTransaction or RollbackTransaction closes it, and commands join it by being
      /// given this transaction.
      /// </summary>
      public IDbTransaction CreateTransaction()
      {
         IDbConnection connection = CreateConnection();
         connection.Open();
         return connection.BeginTransaction();
      }

      public void CommitTransaction(IDbTransaction transaction)
      {
         // The connection is read before Commit because providers such as SqlClient clear a
         // transaction's Connection once it completes. If Commit throws, the connection is not
         // closed here.
         IDbConnection connection = transaction.Connection;
         transaction.Commit();
         connection.Close();
      }

      public void RollbackTransaction(IDbTransaction transaction)
      {
         // Same order as CommitTransaction: capture the connection, roll back, then close it.
         IDbConnection connection = transaction.Connection;
         transaction.Rollback();
         connection.Close();
      }

      /// <summary>
      /// The shorter overloads default to CommandType.Text and no transaction; this one also leaves
      /// the command text null, so it must be set before the command is run.
      /// </summary>
      public IDbCommand CreateCommand()
      {
         return CreateCommand(null, CommandType.Text, null);
      }

      public IDbCommand CreateCommand(string commandText)
      {
         return CreateCommand(commandText, CommandType.Text, null);
      }

      public IDbCommand CreateCommand(string commandText, CommandType commandType)
      {
         return CreateCommand(commandText, commandType, null);
      }

      public IDbCommand CreateCommand(string commandText, CommandType commandType, IDbTransaction transaction)
      {
         IDbCommand command = GetCommand();
         // The timeout comes from the database settings, so every command built here uses the same
         // configured limit.
         command.CommandTimeout = DatabaseSettings.CommandTimeout;
         command.CommandText = commandText;
         command.CommandType = commandType;
         // Without a transaction each command gets its own unopened connection; with one it reuses
         // the transaction's already open connection, because a command must run on the same
         // connection as the transaction it is enlisted in.
         command.Connection = (transaction == null) ? CreateConnection() : transaction.Connection;
         command.Transaction = transaction;

         return command;
      }

      public IDbDataAdapter CreateDataAdapter()
      {
         return CreateDataAdapter(null);
      }

      public IDbDataAdapter CreateDataAdapter(IDbCommand command)
      {
         IDbDataAdapter adapter = GetDataAdapter();
         // With no command given the adapter gets a text command with null text and a fresh
         // connection; its CommandText must be filled in before Fill is called.
         adapter.SelectCommand = (command == null) ? CreateCommand() : command;

         return adapter;
      }

      /// <summary>
      /// Produces an input parameter with null name and null value, after passing the value through
      /// CheckParameterValueBounds.
      /// </summary>
      public IDbDataParameter CreateParameter()
      {
         return CreateParameter((string)null, null, ParameterDirection.Input);
      }

      /// <summary>
      /// Sets only size, precision and scale; name, value, direction and type keep the provider's
      /// defaults until the caller sets them.
      /// </summary>
      public IDbDataParameter CreateParameter (int size, byte precision, byte scale)
      {
         IDbDataParameter parameter = GetParameter();
         parameter.Size = size;
         parameter.Precision = precision;
         parameter.Scale = scale;

         return parameter;
      }

      public IDbDataParameter CreateParameter(object value)
      {
         return CreateParameter ((string)null, value, ParameterDirection.Input);
      }

      public IDbDataParameter CreateParameter(string name, object value)
      {
         return CreateParameter(name, value, ParameterDirection.Input);
      }

      public IDbDataParameter CreateParameter(string name, object value, bool setDBNull)
      {
         // With setDBNull true, both null and the empty string become DBNull.Value; for example
         // ("@name", "", true) sends DBNull, while ("@name", "", false) sends an empty string, and
         // a string of spaces is never converted.
         value = (setDBNull && (value == null || ((value is string) && ((string)value) == string.Empty))) ?
            DBNull.Value : value;

         return CreateParameter(name, value, ParameterDirection.Input);
      }

      public IDbDataParameter CreateParameter(string name, object value, int size, byte precision, byte scale)
      {
         IDbDataParameter parameter = CreateParameter (size, precision, scale);
         parameter.ParameterName = name;
         // Values go through the overridable CheckParameterValueBounds hook, which by default
         // returns them unchanged.
         parameter.Value = CheckParameterValueBounds(value);

         return parameter;
      }

      public IDbDataParameter CreateParameter(string name, object value, ParameterDirection direction)
      {
         IDbDataParameter parameter = GetParameter();
         parameter.ParameterName = name;
         parameter.Value = CheckParameterValueBounds(value);
         parameter.Direction = direction;

         return parameter;
      }

      /// <summary>
      /// Sets no value, for output or return parameters whose DbType must be given explicitly
      /// because there is no value to infer it from.
      /// </summary>
      public IDbDataParameter CreateParameter(string name, ParameterDirection direction, DbType dbType)
      {
         IDbDataParameter parameter = GetParameter();
         parameter.ParameterName = name;
         parameter.Direction = direction;
         parameter.DbType = dbType;

         return parameter;
      }

      /// <summary>
      /// The size matters for variable-length output parameters such as strings, whose returned
      /// value would otherwise have no room.
      /// </summary>
      public IDbDataParameter CreateParameter(string name, ParameterDirection direction, DbType dbType, int size)
      {
         IDbDataParameter parameter = CreateParameter(name, direction, dbType);
         parameter.Size = size;

         return parameter;
      }

      public int ExecuteNonQuery(string commandText)
      {
         IDbCommand command = CreateCommand (commandText);
         return ExecuteNonQuery(command);
      }

      public int ExecuteNonQuery(string commandText, CommandType commandType)
      {
         IDbCommand command = CreateCommand(commandText, commandType);
         return ExecuteNonQuery(command);
      }

      public int ExecuteNonQuery(string commandText, params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText);
         // Parameters are added in array order, which matters for providers without named
         // parameter support, where position decides the binding.
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add (parameter);

         return ExecuteNonQuery(command);
      }

      public int ExecuteNonQuery(string commandText, CommandType commandType, params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText, commandType);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return ExecuteNonQuery(command);
      }

      public int ExecuteNonQuery(string commandText, CommandType commandType, IDbTransaction transaction)
      {
         IDbCommand command = CreateCommand (commandText, commandType, transaction);
         return ExecuteNonQuery(command);
      }

      public int ExecuteNonQuery (string commandText, CommandType commandType, IDbTransaction transaction,
         params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText, commandType, transaction);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return ExecuteNonQuery(command);
      }

      /// <summary>
      /// Each public ExecuteNonQuery overload ends here; the result is the count reported by the
      /// command, typically rows affected.
      /// </summary>
      internal int ExecuteNonQuery(IDbCommand command)
      {
         // Recorded before opening so that only a connection opened here is closed again; a
         // transaction's open connection is left open for later commands.
         bool connectionIsClosed = command.Connection.State != ConnectionState.Open;

         try
         {
            if (connectionIsClosed) command.Connection.Open();
            return command.ExecuteNonQuery();
         }
         catch (Exception ex)
         {
            // A provider exception of exactly ExceptionType is converted before being thrown; any
            // other exception is thrown as it is.
            throw (ex.GetType() == ExceptionType ? ConvertException (ex) : ex);
         }
         finally
         {
            // Parameters are removed from the command even on failure, so the same parameter
            // objects can be added to another command afterwards; the objects themselves keep
            // their values.
            command.Parameters.Clear();
            if (connectionIsClosed) command.Connection.Close();
         }
      }

      public object ExecuteScalar(string commandText)
      {
         IDbCommand command = CreateCommand(commandText);
         return ExecuteScalar(command);
      }

      public object ExecuteScalar(string commandText, CommandType commandType)
      {
         IDbCommand command = CreateCommand(commandText, commandType);
         return ExecuteScalar(command);
      }

      public object ExecuteScalar(string commandText, params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return ExecuteScalar(command);
      }

      public object ExecuteScalar(string commandText, CommandType commandType, params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText, commandType);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return ExecuteScalar(command);
      }

      public object ExecuteScalar(string commandText, CommandType commandType, IDbTransaction transaction)
      {
         IDbCommand command = CreateCommand(commandText, commandType, transaction);
         return ExecuteScalar(command);
      }

      public object ExecuteScalar(string commandText, CommandType commandType, IDbTransaction transaction,
         params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText, commandType, transaction);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return ExecuteScalar(command);
      }

      /// <summary>
      /// Same open, run, convert and clean-up steps as ExecuteNonQuery; the result is whatever the
      /// provider returns for the first column of the first row.
      /// </summary>
      internal object ExecuteScalar(IDbCommand command)
      {
         bool connectionIsClosed = command.Connection.State != ConnectionState.Open;

         try
         {
            if (connectionIsClosed) command.Connection.Open();
            return command.ExecuteScalar();
         }
         catch (Exception ex)
         {
            throw (ex.GetType() == ExceptionType ? ConvertException(ex) : ex);
         }
         finally
         {
            command.Parameters.Clear();
            if (connectionIsClosed) command.Connection.Close();
         }
      }

      public IDataReader ExecuteReader(string commandText)
      {
         IDbCommand command = CreateCommand(commandText);
         return ExecuteReader (command);
      }

      public IDataReader ExecuteReader(string commandText, CommandType commandType)
      {
         IDbCommand command = CreateCommand(commandText, commandType);
         return ExecuteReader(command);
      }

      public IDataReader ExecuteReader(string commandText, params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return ExecuteReader(command);
      }

      public IDataReader ExecuteReader(string commandText, CommandType commandType, params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText, commandType);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return ExecuteReader(command);
      }

      public IDataReader ExecuteReader(string commandText, CommandType commandType, IDbTransaction transaction)
      {
         IDbCommand command = CreateCommand(commandText, commandType, transaction);
         return ExecuteReader(command);
      }

      public IDataReader ExecuteReader (string commandText, CommandType commandType, IDbTransaction transaction,
         params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText, commandType, transaction);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return ExecuteReader(command);
      }

      /// <summary>
      /// When the connection is opened here, CommandBehavior.CloseConnection makes disposing the
      /// returned reader close it, so callers must dispose the reader or the connection stays open.
      /// </summary>
      internal IDataReader ExecuteReader(IDbCommand command)
      {
         bool connectionIsClosed = command.Connection.State != ConnectionState.Open;

         try
         {
            if (connectionIsClosed) command.Connection.Open();

            return command.ExecuteReader(connectionIsClosed ?
               CommandBehavior.CloseConnection : CommandBehavior.Default);
         }
         catch (Exception ex)
         {
            // The reader was never created on failure, so the connection opened here has to be
            // closed directly.
            if (connectionIsClosed) command.Connection.Close();
            throw (ex.GetType() == ExceptionType ? ConvertException(ex) : ex);
         }
         finally
         {
            // Parameters are cleared as soon as the reader is returned, before the caller reads
            // any rows.
            command.Parameters.Clear();
         }
      }

      public DataReaderMapper ExecuteMapper(string commandText)
      {
         IDbCommand command = CreateCommand(commandText);
         // The public mapper overloads wrap the reader from ExecuteReader, so disposing the
         // reader, and with it the connection if it was opened there, is left to whoever holds the
         // mapper.
         return new DataReaderMapper (ExecuteReader(command));
      }

      public DataReaderMapper ExecuteMapper(string commandText, CommandType commandType)
      {
         IDbCommand command = CreateCommand(commandText, commandType);
         return new DataReaderMapper(ExecuteReader(command));
      }

      public DataReaderMapper ExecuteMapper(string commandText, params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return new DataReaderMapper(ExecuteReader(command));
      }

      public DataReaderMapper ExecuteMapper(string commandText, CommandType commandType, params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText, commandType);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return new DataReaderMapper(ExecuteReader(command));
      }

      public DataReaderMapper ExecuteMapper(string commandText, CommandType commandType, IDbTransaction transaction)
      {
         IDbCommand command = CreateCommand(commandText, commandType, transaction);
         return new DataReaderMapper(ExecuteReader(command));
      }

      public DataReaderMapper ExecuteMapper(string commandText, CommandType commandType, IDbTransaction transaction,
         params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText, commandType, transaction);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return new DataReaderMapper(ExecuteReader(command));
      }

      /// <summary>
      /// Repeats the ExecuteReader steps but wraps the reader itself; on failure it closes a
      /// connection it opened, as ExecuteReader does.
      /// </summary>
      internal DataReaderMapper ExecuteMapper (IDbCommand command)
      {
         bool connectionIsClosed = command.Connection.State != ConnectionState.Open;

         try
         {
            if (connectionIsClosed) command.Connection.Open();

            return new DataReaderMapper (command.ExecuteReader(connectionIsClosed ?
               CommandBehavior.CloseConnection : CommandBehavior.Default));
         }
         catch (Exception ex)
         {
            if (connectionIsClosed) command.Connection.Close();
            throw (ex.GetType() == ExceptionType ? ConvertException(ex) : ex);
         }
         finally
         {
            command.Parameters.Clear();
         }
      }

      /// <summary>
      /// The readObject delegate turns the current reader row into one object; type names the
      /// element type of the returned array.
      /// </summary>
      public object[] ExecuteObjects(Type type, ReadObject readObject, string commandText)
      {
         IDbCommand command = CreateCommand(commandText);
         return ExecuteObjects(type, readObject, command);
      }

      public object[] ExecuteObjects(Type type, ReadObject readObject, string commandText, CommandType commandType)
      {
         IDbCommand command = CreateCommand(commandText, commandType);
         return ExecuteObjects(type, readObject, command);
      }

      public object[] ExecuteObjects(Type type, ReadObject readObject, string commandText,
         params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return ExecuteObjects(type, readObject, command);
      }

      public object[] ExecuteObjects(Type type, ReadObject readObject, string commandText, CommandType commandType,
         params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText, commandType);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return ExecuteObjects(type, readObject, command);
      }

      public object[] ExecuteObjects(Type type, ReadObject readObject, string commandText, CommandType commandType,
         IDbTransaction transaction)
      {
         IDbCommand command = CreateCommand(commandText, commandType, transaction);
         return ExecuteObjects(type, readObject, command);
      }

      public object[] ExecuteObjects(Type type, ReadObject readObject, string commandText, CommandType commandType,
         IDbTransaction transaction, params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText, commandType, transaction);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return ExecuteObjects(type, readObject, command);
      }

      /// <summary>
      /// Rows are read to the end and collected in order; no rows gives an empty array.
      /// ToArray(type) builds an array of that element type, for example a type of Customer yields
      /// a Customer array, so every returned object must be assignable to type, and type must be a
      /// reference type for the cast to object[] to succeed.
      /// </summary>
      internal object[] ExecuteObjects (Type type, ReadObject readObject, IDbCommand command)
      {
         ArrayList objects = new ArrayList();
         
         // Disposing the reader also closes the connection when ExecuteReader opened it, even if
         // readObject throws.
         using (IDataReader reader = ExecuteReader(command))
         {
            while (reader.Read())
            {
               object obj = readObject(reader);
               objects.Add(obj);
            }
         }

         return (object[]) objects.ToArray(type);
      }

      public object ExecuteObject(Type type, ReadObject readObject, string commandText)
      {
         IDbCommand command = CreateCommand(commandText);
         return ExecuteObject(type, readObject, command);
      }

      public object ExecuteObject(Type type, ReadObject readObject, string commandText, CommandType commandType)
      {
         IDbCommand command = CreateCommand(commandText, commandType);
         return ExecuteObject(type, readObject, command);
      }

      public object ExecuteObject(Type type, ReadObject readObject, string commandText, 
         params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return ExecuteObject(type, readObject, command);
      }

      public object ExecuteObject(Type type, ReadObject readObject, string commandText, CommandType commandType, 
         params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText, commandType);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return ExecuteObject(type, readObject, command);
      }

      public object ExecuteObject(Type type, ReadObject readObject, string commandText, CommandType commandType, 
         IDbTransaction transaction)
      {
         IDbCommand command = CreateCommand(commandText, commandType, transaction);
         return ExecuteObject(type, readObject, command);
      }

      public object ExecuteObject (Type type, ReadObject readObject, string commandText, CommandType commandType, 
         IDbTransaction transaction, params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText, commandType, transaction);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return ExecuteObject(type, readObject, command);
      }

      /// <summary>
      /// Only the first row is read; any further rows are discarded when the reader is disposed.
      /// Returns null when there are no rows, or whatever readObject returns for the first row.
      /// </summary>
      internal object ExecuteObject (Type type, ReadObject readObject, IDbCommand command)
      {
         using (IDataReader reader = ExecuteReader(command))
         {
            if (reader.Read())
               return readObject (reader);
         }

         return null;
      }

      public DataSet ExecuteDataSet(string commandText)
      {
         IDbCommand command = CreateCommand(commandText);
         return ExecuteDataSet(command);
      }

      public DataSet ExecuteDataSet(string commandText, CommandType commandType)
      {
         IDbCommand command = CreateCommand(commandText, commandType);
         return ExecuteDataSet(command);
      }

      public DataSet ExecuteDataSet(string commandText, params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return ExecuteDataSet(command);
      }

      public DataSet ExecuteDataSet(string commandText, CommandType commandType, params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText, commandType);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return ExecuteDataSet(command);
      }

      public DataSet ExecuteDataSet(string commandText, CommandType commandType, IDbTransaction transaction)
      {
         IDbCommand command = CreateCommand(commandText, commandType, transaction);
         return ExecuteDataSet(command);
      }

      public DataSet ExecuteDataSet(string commandText, CommandType commandType, IDbTransaction transaction,
         params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText, commandType, transaction);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return ExecuteDataSet(command);
      }

      internal DataSet ExecuteDataSet (IDbCommand command)
      {
         DataSet dataSet = new DataSet();
         // The adapter uses the given command as its select command; a data adapter's Fill opens
         // and closes a closed connection itself, so no explicit open or close is needed here.
         IDataAdapter adapter = CreateDataAdapter(command);

         try
         {
            // Each result set returned by the command becomes one table in the data set.
            adapter.Fill(dataSet);
         }
         catch (Exception ex)
         {
            throw (ex.GetType() == ExceptionType ? ConvertException(ex) : ex);
         }
         finally
         {
            // Cleared in finally so the parameters can be reused on failure as well as success.
            command.Parameters.Clear();
         }

         return dataSet;
      }

      public DataTable ExecuteDataTable(string commandText)
      {
         IDbCommand command = CreateCommand(commandText);
         return ExecuteDataTable(command);
      }

      public DataTable ExecuteDataTable(string commandText, CommandType commandType)
      {
         IDbCommand command = CreateCommand(commandText, commandType);
         return ExecuteDataTable(command);
      }

      public DataTable ExecuteDataTable(string commandText, params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return ExecuteDataTable(command);
      }

      public DataTable ExecuteDataTable(string commandText, CommandType commandType, 
         params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText, commandType);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return ExecuteDataTable(command);
      }

      public DataTable ExecuteDataTable(string commandText, CommandType commandType, IDbTransaction transaction)
      {
         IDbCommand command = CreateCommand(commandText, commandType, transaction);
         return ExecuteDataTable(command);
      }

      public DataTable ExecuteDataTable(string commandText, CommandType commandType, IDbTransaction transaction,
         params IDbDataParameter[] parameters)
      {
         IDbCommand command = CreateCommand(commandText, commandType, transaction);
         foreach (IDbDataParameter parameter in parameters) command.Parameters.Add(parameter);

         return ExecuteDataTable(command);
      }

      /// <summary>
      /// Same steps as ExecuteDataSet, but only the first table is returned.
      /// </summary>
      internal DataTable ExecuteDataTable(IDbCommand command)
      {
         DataSet dataSet = new DataSet();
         IDbDataAdapter adapter = CreateDataAdapter(command);

         try
         {
            adapter.Fill(dataSet);
         }
         catch (Exception ex)
         {
            throw (ex.GetType() == ExceptionType ? ConvertException(ex) : ex);
         }
         finally
         {
            command.Parameters.Clear();
         }

         // Only the first result set is returned; any later ones are filled and then dropped, and
         // a command that returns no result set leaves no table at index 0, so this lookup throws.
         return dataSet.Tables[0];
      }

      /// <summary>
      /// Every value-bearing CreateParameter overload passes through this hook; the base version
      /// returns the value unchanged, and overrides can replace values before they are sent.
      /// </summary>
      protected virtual object CheckParameterValueBounds(object val)
      {
         return val;
      }
   }
}
