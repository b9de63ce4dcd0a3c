/*
 * Two sealed DbProvider subclasses supply the System.Data ODBC and OLE DB classes for connections,
 * commands, data adapters and parameters. Both report that named parameters are unsupported, use
 * "?" as the parameter marker and "{0}" as the object format. Both turn their provider's exception
 * into a VallaNo DbException that carries the native error code of the first entry in Errors. The
 * two classes differ only in the concrete types they create and the exception type they declare.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;

namespace VallaNo.Data
{
    /// <summary>
    /// VallaNo ODBC parameter provider
    /// </summary>
    sealed class OdbcProvider : DbProvider
    {
        protected override IDbConnection GetConnection()
        {
            // Each call returns a new connection, and no connection string is set here.
            return new OdbcConnection();
        }

        protected override IDbCommand GetCommand()
        {
            return new OdbcCommand();
        }

        protected override IDbDataAdapter GetDataAdapter()
        {
            return new OdbcDataAdapter();
        }

        protected override IDbDataParameter GetParameter()
        {
            return new OdbcParameter();
        }

        public override bool NamedParameterSupported
        {
            // ODBC binds "?" markers by position rather than by name, so parameters must be added
            // in the same order they appear in the command text.
            get { return false; }
        }

        public override string ParameterFormat
        {
            get { return "?"; }
        }

        public override string ObjectFormat
        {
            // The "{0}" format leaves object names as given, with no quoting or brackets added.
            get { return "{0}"; }
        }

        protected override Type ExceptionType
        {
            get { return typeof(OdbcException); }
        }

        protected override DbException ConvertException(Exception ex)
        {
            // The cast relies on ex being an OdbcException, matching ExceptionType. Only the first
            // error's NativeError is kept, alongside the message and the original exception as the
            // inner exception.
            return new DbException(ex.Message, ((OdbcException)ex).Errors[0].NativeError, ex);
        }
    }

    /// <summary>
    /// VallaNo OleDB parameter provider
    /// </summary>
    sealed class OleDbProvider : DbProvider
    {
        protected override IDbConnection GetConnection()
        {
            return new OleDbConnection();
        }

        protected override IDbCommand GetCommand()
        {
            return new OleDbCommand();
        }

        protected override IDbDataAdapter GetDataAdapter()
        {
            return new OleDbDataAdapter();
        }

        protected override IDbDataParameter GetParameter()
        {
            return new OleDbParameter();
        }

        public override bool NamedParameterSupported
        {
            get { return false; }
        }

        public override string ParameterFormat
        {
            get { return "?"; }
        }

        public override string ObjectFormat
        {
            get { return "{0}"; }
        }

        protected override Type ExceptionType
        {
            get { return typeof(OleDbException); }
        }

        protected override DbException ConvertException(Exception ex)
        {
            // Same conversion as the ODBC provider, but reading OleDbException.Errors.
            return new DbException(ex.Message, ((OleDbException)ex).Errors[0].NativeError, ex);
        }
    }
}
