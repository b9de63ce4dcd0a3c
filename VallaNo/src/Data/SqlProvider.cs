/*
 * Supplies SqlClient connections, commands, adapters and parameters to the DbProvider base.
 * Parameters are written as "@name" and object names are wrapped in brackets. SqlException errors
 * are converted to DbException, keeping the server error number.
 */
using System;
using System.Data.SqlClient;
using System.Data;

using VallaNo.Data;

namespace VallaNo.Data
{
	// ========================================
	// { SQL } SqlClient
	// ========================================
	
	internal sealed class SqlProvider : DbProvider
	{
		protected override IDbConnection GetConnection()
		{
			return new SqlConnection();
		}

		protected override IDbCommand GetCommand()
		{
			return new SqlCommand();
		}

		protected override IDbDataAdapter GetDataAdapter()
		{
			return new SqlDataAdapter();
		}

		protected override IDbDataParameter GetParameter()
		{
			return new SqlParameter();
		}

		public override bool	NamedParameterSupported { get { return true; }}

		public override string	ParameterFormat { get { return "@{0}"; }}

		public override string	ObjectFormat { get { return "[{0}]"; }}

		protected override Type	ExceptionType { get { return typeof(SqlException); }}
				
		/// <summary>
		/// The cast requires ex to be a SqlException, the type that ExceptionType reports.
		/// </summary>
		protected override DbException	ConvertException(Exception ex)
		{
			return new DbException(
				ex.Message,
				((SqlException)ex).Number,
				ex
				);
		}

		/// <summary>
		/// DateTime values earlier than SQL_MINDATE are raised to SQL_MINDATE; any other value goes
		/// to the base check.
		/// </summary>
		protected override object	CheckParameterValueBounds(object val)
		{
			if (val is DateTime)
			{
				return ((DateTime)val < SQL_MINDATE) ? SQL_MINDATE : val;
			}
			else
			{
				return base.CheckParameterValueBounds(val);
			}
		}
	}
}
