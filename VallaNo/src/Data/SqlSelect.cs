using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;

using VallaNo.Data;

namespace VallaNo.Data
{
    /// <summary>
    /// This class encapsulates the essential components of sophisticated SQL SELECT syntax with a view
    /// to ease the pain associated with complex WHERE clause driven queries that often have to be 
    /// modified for inclusion/exclusion. The use of <c>string.Format</c> makes the clunky syntax 
    /// servicable at best.
    /// </summary>
    public class SqlSelect {
        /// <summary>
        /// An optional SQL statement emitted (terminated by a semicolon) before the SELECT statement
        /// </summary>
        private string
            _Preamble;

        /// <summary>
        /// The collection of columns used after the SELECT keyword before FROM
        /// </summary>
        private SqlColumns
            _ResultColumns = new SqlColumns();

        /// <summary>
        /// The FROM portion of a SELECT statement (can contain JOIN syntax)
        /// </summary>
        private string
            _FromClause;

        /// <summary>
        /// The collection of conditions (AND is implicit)
        /// </summary>
        private SqlConditions
            _Conditions = new SqlConditions();

        /// <summary>
        /// A collection of conditions for OR, which will be sandwiched together then added to Conditions
        /// </summary>
        private SqlConditions
            _OrConditions = new SqlConditions();

        /// <summary>
        /// The collection of columns constituting a GROUP BY clause (if any)
        /// </summary>
        private SqlColumns
            _GroupByColumns = new SqlColumns();

        /// <summary>
        /// A string FULLY formatted as a valid ORDER BY clause
        /// </summary>
        private string
            _OrderByClause;

        /// <summary>
        /// If required, FieldNames used on the outer select when row_number based paging is used
        /// </summary>
        private SqlColumns
            _OuterSelectColumns = new SqlColumns();

        /// <summary>
        /// 1-based
        /// </summary>
        private int
            _CurrentPage = 1;

        /// <summary>
        /// How many records to retrieve per page
        /// </summary>
        private int
            _PageSize;

        /// <summary>
        /// Typically "OrderDate ASC, OrderTime ASC"
        /// </summary>
        private string
            _RowNumberOrderBy;

        /// <summary>
        /// Creates an empty query which is then processed by the ToString method
        /// </summary>
        public SqlSelect () {}

        /// <summary>
        /// Creates a query over the given FROM clause, ordered by the given ORDER BY clause,
        /// returning the given result columns
        /// </summary>
        public SqlSelect(string fromClause, string orderBy, params string[] columns) {
			FromClause		= fromClause;
			OrderByClause	= orderBy;

			if (columns != null)
			{
				for (int i = 0; i < columns.Length; i++)
					ResultColumns.Add(columns[i]);
			}
		}

		#region | Properties |

		public SqlColumns ResultColumns
		{
			get { return _ResultColumns; }
			set { _ResultColumns = value; }
		}

		public SqlConditions Conditions
		{
			get { return _Conditions; }
			set { _Conditions = value; }
		}

		public SqlConditions OrConditions
		{
			get { return _OrConditions; }
			set { _OrConditions = value; }
		}

		public SqlColumns GroupByColumns
		{
			get { return _GroupByColumns; }
			set { _GroupByColumns = value; }
		}

		public SqlColumns OuterSelectColumns
		{
			get { return _OuterSelectColumns; }
			set { _OuterSelectColumns = value; }
		}

		public string	Preamble
		{
			get { return _Preamble; }
			set { _Preamble = value; }
		}

		public string	FromClause
		{
			get { return _FromClause; }
			set { _FromClause = value; }
		}

		public string	OrderByClause
		{
			get { return _OrderByClause; }
			set { _OrderByClause = value; }
		}

		public int		CurrentPage
		{
			get { return _CurrentPage; }
			set { _CurrentPage = Math.Max(1, value); }
		}

		public int		PageSize
		{
			get { return _PageSize; }
			set { _PageSize = Math.Max(0, value); }
		}

		public string	RowNumberOrderBy
		{
			get { return _RowNumberOrderBy; }
			set { _RowNumberOrderBy = value; }
		}

		#endregion

		#region | Methods |

		public override string ToString ()
		{
			string
				sql = String.Empty;

			if (!String.IsNullOrEmpty(Preamble))
				sql += string.Format("{0};\n", Preamble);

			sql += FormatCoreStatement();

            return sql + "\n";
		}

		#endregion

		#region | Helper Methods |

		private string	FormatCoreStatement()
		{
			if (PageSize > 0)
				return ToSqlPaged();
			else
				return ToSqlNonPaged(FromClause, false, true);
		}

        public string ToCountSql()
        {
            var  builder = new StringBuilder();

            builder.AppendFormat("SELECT COUNT(*) AS CountOf FROM {0} ", FromClause);

            builder.Append(FormatConditions());

            return builder.ToString();
        }

        private string ToSqlPaged()
        {
            var
				builder = new StringBuilder();

            builder.AppendFormat("WITH PagedQuery AS ({0}) {1}", ToSqlNonPaged(FromClause, true, true), ToSqlNonPaged("PagedQuery", false, false));

            return builder.ToString();
        }

        public string ToNonPaged()
        {
            return ToSqlNonPaged(FromClause, false, true);
        }

        /// <summary>
        /// Builds a SELECT statement over the given source, optionally with a synthetic ROW_NUMBER field;
        /// when paging, the outer select gets bounding constraints on the row number for the current page
        /// </summary>
        /// <param name="fromClause">The FROM source of the statement.</param>
        /// <param name="includeRowNumber">True for the inner select of a paged query (adds the ROW_NUMBER field).</param>
        /// <param name="includeConditions">True to append the WHERE conditions.</param>
        /// <returns>A SQL query string ready for the execution engine to use.</returns>
        private string ToSqlNonPaged(string fromClause, bool includeRowNumber, bool includeConditions)
        {
            string
				returns = string.Format("SELECT "),
				distinct = String.Empty,
				sqlJoins = string.Empty;

			var columns =
				(!includeRowNumber && !includeConditions && PageSize > 0 && OuterSelectColumns.Count > 0) ?
				OuterSelectColumns : ResultColumns;

			if (columns.Count > 0)
			{
				var cols = columns.ToList();

				for (int i = 0; i < cols.Count; i++)
				{
					var col = cols[i];

					if (i < columns.Count - 1 || includeRowNumber)
						returns += string.Format("{0},", col);
					else
						returns += string.Format("{0} ", col);
				}
			}
			else
				returns += "* ";

            if (includeRowNumber)
                returns += string.Format("ROW_NUMBER() OVER(ORDER BY {0}) AS RowNumber ", RowNumberOrderBy);

            returns += string.Format("FROM {0} ", fromClause);

            if (includeConditions)
                returns += FormatConditions();

			// GROUP BY clause, on the select that reads the source (for paging, the inner select, so
			// that each row number stands for a group)
			if (includeConditions && _GroupByColumns.Count > 0)
			{
				var cols = _GroupByColumns.ToList();

				returns += "GROUP BY ";

				for (int i = 0; i < cols.Count; i++)
				{
					var col = cols[i];

					if (i < _GroupByColumns.Count - 1)
						returns += string.Format("{0},", col);
					else
						returns += string.Format("{0} ", col);
				}
			}

            // Row number range of the current page
            if (!includeRowNumber && !includeConditions && PageSize > 0)
            {
                int
					low = ((CurrentPage - 1) * PageSize) + 1,
                    high = low + PageSize;

                returns += string.Format("{0} (", includeConditions && (_Conditions.Count > 0 || _OrConditions.Count > 0) ? "AND" : "WHERE");
                returns += string.Format("RowNumber >= {0} AND RowNumber < {1})", low, high);
            }

            if (!includeRowNumber)
            {
				// N.B. Do not sort subquery results for outer selects without row number

                // ORDER BY clause
                if (!String.IsNullOrEmpty(_OrderByClause))
                    returns += string.Format("ORDER BY {0}", _OrderByClause);
			}

            return returns;
        }

        // =========================================================================
        // { Methods for formatting SQL output (conditions, joins, etc.) }
        // ========================================================================

        /// <summary>
        /// Conditions are encapsulated in higher level query containers, allowing an executing
        /// object to insert clauses into the WHERE clause without placing a burden on formatting for consumer
        /// </summary>
        public string FormatConditions()
        {
            return FormatConditions(true);
        }

        public string FormatConditions(bool includeWhere)
        {
            string
                sql = String.Empty,
                whereWord = includeWhere ? "WHERE" : String.Empty;

            if (Conditions.Count > 0)
            {
                sql += string.Format("{0} (", whereWord);

                for (int i = 0; i < Conditions.Count; i++)
                {
                    string
                        c = Conditions[i];

                    if (i < Conditions.Count - 1)
                        sql += string.Format("{0} AND ", c);
                    else
                        sql += string.Format("{0}) ", c);
                }
            }

            if (OrConditions.Count > 0)
            {
                sql += string.Format("{0} (", Conditions.Count > 0 ? "AND" : whereWord);

                for (int i = 0; i < OrConditions.Count; i++)
                {
                    string
                        c = OrConditions[i];

                    if (i < OrConditions.Count - 1)
                        sql += string.Format("{0} OR ", c);
                    else
                        sql += string.Format("{0}) ", c);
                }
            }

            return sql.Trim();
		}

		#endregion

		#region | Adding Where Conditions API |

		public SqlSelect ApplyFilter(string filter, params string[] columns)
		{
			if (string.IsNullOrEmpty(filter) == false)
			{
				var tokens = SearchToken.Parse(filter);

				foreach (var token in tokens)
				{
					var obits = new List<string>();

					var oper = (token.BooleanOperator == SearchBooleans.And
						|| token.BooleanOperator == SearchBooleans.Or)
						? "LIKE" : "NOT LIKE";

					foreach (var column in columns)
						obits.Add(string.Format("{0} {1} '%{2}%'", column, oper, token.Word.Replace("'", "''")));

					var ors = string.Join(token.BooleanOperator == SearchBooleans.Not ? " AND " : " OR ", obits);

					if (token.BooleanOperator == SearchBooleans.And)
					{
						Conditions.Add("({0})", ors);
					}
					else if (token.BooleanOperator == SearchBooleans.Not)
					{
						Conditions.Add("({0})", ors);
					}
					else if (token.BooleanOperator == SearchBooleans.Or)
					{
						OrConditions.Add("({0})", ors);
					}
				}
			}

			return this;
		}

        public SqlSelect IsEqualTo(string column, string value)
        {
            if (!String.IsNullOrEmpty(column) && !String.IsNullOrEmpty(value))
				Conditions.Add("{0} = N'{1}'", column, value.Replace("'", "''"));

            return this;
        }

		public SqlSelect StartsWith(string column, string what)
		{
			if (String.IsNullOrEmpty(column) == false && string.IsNullOrEmpty(what) == false)
				Conditions.Add("CHARINDEX(N'{0}', {1}) = 1", what.Replace("'", "''"), column);

			return this;
		}

		public SqlSelect Contains(string column, string what)
		{
			if (String.IsNullOrEmpty(column) == false && string.IsNullOrEmpty(what) == false)
				Conditions.Add("CHARINDEX(N'{0}', {1}) > 0", what.Replace("'", "''"), column);

			return this;
		}

        /// <summary>
        /// Adds an 'WHERE [(FIELD)] '(INCLUSIVE_)OPERATOR' [DATE]'
        /// </summary>
        /// <param name="column">The column you wish to compare a date against.</param>
        /// <param name="date">The date to theoretically filter the results at.</param>
        public SqlSelect FilterAfter(string column, DateTime? date)
        {
            if (!String.IsNullOrEmpty(column) && date != null)
                FilterAfter(column, date.Value);

            return this;
        }

        /// <summary>
        /// Adds an 'WHERE [(FIELD)] '(INCLUSIVE_)OPERATOR' [DATE]'
        /// </summary>
        /// <param name="column">The column you wish to compare a date against.</param>
        /// <param name="date">The date to theoretically filter the results at.</param>
        public SqlSelect FilterAfter(string column, DateTime? date, bool inclusive)
        {
            if (!String.IsNullOrEmpty(column) && date != null)
                FilterAfter(column, date.Value, inclusive);

            return this;
        }

        /// <summary>
        /// Adds an 'WHERE [(FIELD)] '(INCLUSIVE_)OPERATOR' [DATE]'
        /// </summary>
        /// <param name="column">The column you wish to compare a date against.</param>
        /// <param name="date">The date to theoretically filter the results at.</param>
        public SqlSelect FilterAfter(string column, DateTime date)
        {
            return FilterAfter(column, date, true);
        }

        /// <summary>
        /// Adds an 'WHERE [(FIELD)] '(INCLUSIVE_)OPERATOR' [DATE]'
        /// </summary>
        /// <param name="column">The column you wish to compare a date against.</param>
        /// <param name="date">The date to theoretically filter the results at.</param>
        public SqlSelect FilterAfter(string column, DateTime date, bool inclusive)
        {
            if (!String.IsNullOrEmpty(column))
                Conditions.Add("{0} {1} '{2}'", column, inclusive ? ">=" : ">", date.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture));

            return this;
        }

        /// <summary>
        /// Adds an 'WHERE [(FIELD)] '(INCLUSIVE_)OPERATOR' [DATE]'
        /// </summary>
        /// <param name="column">The column you wish to compare a date against.</param>
        /// <param name="date">The date to theoretically filter the results at.</param>
        public SqlSelect FilterBefore(string column, DateTime? date)
        {
            if (!String.IsNullOrEmpty(column) && date != null)
                FilterBefore(column, date.Value);

            return this;
        }

        /// <summary>
        /// Adds an 'WHERE [(FIELD)] '(INCLUSIVE_)OPERATOR' [DATE]'
        /// </summary>
        /// <param name="column">The column you wish to compare a date against.</param>
        /// <param name="date">The date to theoretically filter the results at.</param>
        public SqlSelect FilterBefore(string column, DateTime? date, bool inclusive)
        {
            if (!String.IsNullOrEmpty(column) && date != null)
                FilterBefore(column, date.Value, inclusive);

            return this;
        }

        /// <summary>
        /// Adds an 'WHERE [(FIELD)] '(INCLUSIVE_)OPERATOR' [DATE]'
        /// </summary>
        /// <param name="column">The column you wish to compare a date against.</param>
        /// <param name="date">The date to theoretically filter the results at.</param>
        public SqlSelect FilterBefore(string column, DateTime date)
        {
            return FilterBefore(column, date, true);
        }

        /// <summary>
        /// Adds an 'WHERE [(FIELD)] '(INCLUSIVE_)OPERATOR' [DATE]'
        /// </summary>
        /// <param name="column">The column you wish to compare a date against.</param>
        /// <param name="date">The date to theoretically filter the results at.</param>
        public SqlSelect FilterBefore(string column, DateTime date, bool inclusive)
        {
            if (!String.IsNullOrEmpty(column))
                Conditions.Add("{0} {1} '{2}'", column, inclusive ? "<=" : "<", date.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture));

            return this;
        }

		public SqlSelect ApplyBoolean(string column, bool? value)
		{
			if (String.IsNullOrEmpty(column) == false && value != null)
				Conditions.Add("{0} = {1}", column, value.Value ? "1" : "0");

			return this;
		}

		public SqlSelect ApplyBoolean(string column, bool value)
		{
			if (String.IsNullOrEmpty(column) == false)
				Conditions.Add("{0} = {1}", column, value ? "1" : "0");

			return this;
		}

		public SqlSelect GreaterThan(string column, int value)
		{
			return GreaterThan(column, value, false);
		}

		public SqlSelect GreaterThan(string column, int value, bool orEqual)
		{
			if (String.IsNullOrEmpty(column) == false)
				Conditions.Add("{0} {1} {2}", column, orEqual ? ">=" : ">", value);

			return this;
		}

		public SqlSelect LessThan(string column, int value)
		{
			return LessThan(column, value, false);
		}

		public SqlSelect LessThan(string column, int value, bool orEqual)
		{
			if (String.IsNullOrEmpty(column) == false)
				Conditions.Add("{0} {1} {2}", column, orEqual ? "<=" : "<", value);

			return this;
		}

		public SqlSelect IsEqualTo(string column, int value)
		{
			if (String.IsNullOrEmpty(column) == false)
				Conditions.Add("{0} = {1}", column, value);

			return this;
		}

		public SqlSelect IsEqualTo(string column, int value, int emptyValue)
		{
			if (String.IsNullOrEmpty(column) == false && value != emptyValue)
				Conditions.Add("{0} = {1}", column, value);

			return this;
		}

		public SqlSelect GreaterThan(string column, int? value)
		{
			return GreaterThan(column, value, false);
		}

		public SqlSelect GreaterThan(string column, int? value, bool orEqual)
		{
			if (String.IsNullOrEmpty(column) == false && value != null)
				Conditions.Add("{0} {1} {2}", column, orEqual ? ">=" : ">", value.Value);

			return this;
		}

		public SqlSelect LessThan(string column, int? value)
		{
			return LessThan(column, value, false);
		}

		public SqlSelect LessThan(string column, int? value, bool orEqual)
		{
			if (String.IsNullOrEmpty(column) == false && value != null)
				Conditions.Add("{0} {1} {2}", column, orEqual ? "<=" : "<", value);

			return this;
		}

		public SqlSelect IsEqualTo(string column, int? value)
		{
			if (String.IsNullOrEmpty(column) == false && value != null)
				Conditions.Add("{0} = {1}", column, value.Value);

			return this;
		}

		public SqlSelect GreaterThan(string column, long value)
		{
			return GreaterThan(column, value, false);
		}

		public SqlSelect GreaterThan(string column, long value, bool orEqual)
		{
			if (String.IsNullOrEmpty(column) == false)
				Conditions.Add("{0} {1} {2}", column, orEqual ? ">=" : ">", value);

			return this;
		}

		public SqlSelect LessThan(string column, long value)
		{
			return LessThan(column, value, false);
		}

		public SqlSelect LessThan(string column, long value, bool orEqual)
		{
			if (String.IsNullOrEmpty(column) == false)
				Conditions.Add("{0} {1} {2}", column, orEqual ? "<=" : "<", value);

			return this;
		}

		public SqlSelect IsEqualTo(string column, long value)
		{
			if (String.IsNullOrEmpty(column) == false)
				Conditions.Add("{0} = {1}", column, value);

			return this;
		}

		public SqlSelect GreaterThan(string column, long? value)
		{
			return GreaterThan(column, value, false);
		}

		public SqlSelect GreaterThan(string column, long? value, bool orEqual)
		{
			if (String.IsNullOrEmpty(column) == false && value != null)
				Conditions.Add("{0} {1} {2}", column, orEqual ? ">=" : ">", value.Value);

			return this;
		}

		public SqlSelect LessThan(string column, long? value)
		{
			return LessThan(column, value, false);
		}

		public SqlSelect LessThan(string column, long? value, bool orEqual)
		{
			if (String.IsNullOrEmpty(column) == false && value != null)
				Conditions.Add("{0} {1} {2}", column, orEqual ? "<=" : "<", value.Value);

			return this;
		}

		public SqlSelect IsEqualTo(string column, long? value)
		{
			if (String.IsNullOrEmpty(column) == false && value != null)
				Conditions.Add("{0} = {1}", column, value.Value);

			return this;
		}

		/// <summary>
		/// The cast may or may not work as the valueType is evaluated at run-time only
		/// </summary>
		public SqlSelect IsEqualTo<T>(string column, T? value)
			where T : struct
		{
			if (string.IsNullOrEmpty(column) == false && value != null)
				Conditions.Add("{0} = {1}", column, Convert.ToInt32(value.Value));

			return this;
		}

		public SqlSelect HasFlags<T>(string column, T? flags)
			where T : struct
		{
			if (flags != null)
				Conditions.Add("(({0} & {1}) = {1})", column, Convert.ToInt32(flags.Value));

			return this;
		}

		public SqlSelect HasFlags(string column, int? flags)
		{
			if (flags != null)
				Conditions.Add("(({0} & {1}) = {1})", column, flags.Value);

			return this;
		}

		public SqlSelect HasFlags(string column, short? flags)
		{
			if (flags != null)
				Conditions.Add("(({0} & {1}) = {1})", column, flags.Value);

			return this;
		}

		public SqlSelect HasFlags(string column, byte? flags)
		{
			if (flags != null)
				Conditions.Add("(({0} & {1}) = {1})", column, flags.Value);

			return this;
		}

		public SqlSelect IsEqualTo(string column, Guid value)
		{
			if (String.IsNullOrEmpty(column) == false && value != Guid.Empty)
				Conditions.Add("{0} = '{1}'", column, value);

			return this;
		}
		
		/// <summary>
		/// Test the null input of any parameter to modify Conditions more easily
		/// </summary>
		public SqlSelect ApplyClause(string format, params object[] args)
		{
			var	cont = true;

			foreach (var obj in args)
			{
				if (obj == null)
				{
					cont = false;
					break;
				}

				if (string.IsNullOrEmpty(obj.ToString()))
				{
					cont = false;
					break;
				}
			}

			if (cont)
				Conditions.Add(format, args);

			return this;
		}

		#endregion
    }

	// ========================================
	// { Container for 'AND' join sql clauses }
	// ========================================

	public class SqlConditions : List<string>
	{
        public void Add(string format, params object[] args) {
            base.Add(string.Format(format, args));
        }
	}

	// ========================================
	// { Emitters for Sql SELECT fields including MIN )(MAX), etc }
	// ========================================

	public class SqlColumns : HashSet<string>
	{
		public void Add(params string[] names)
		{
			if (names != null && names.Length > 0)
			{
				for (int i = 0; i < names.Length; i++)
					base.Add(names[i].Trim());
			}
		}

		public void Add(string columns)
		{
			if (!String.IsNullOrEmpty(columns))
			{
				var names = columns.Split(new char[] { ',' });

				Add(names);
			}
		}
	}

	// ========================================
	// { 'Security' Features }
	// ========================================

	public class SqlSyntax
	{
		public static bool ContainsSql(string token)
		{
			return token.IndexOf("INSERT", StringComparison.InvariantCultureIgnoreCase) >= 0
				|| token.IndexOf("UPDATE", StringComparison.InvariantCultureIgnoreCase) >= 0
				|| token.IndexOf("DELETE", StringComparison.InvariantCultureIgnoreCase) >= 0
				|| token.IndexOf("CREATE", StringComparison.InvariantCultureIgnoreCase) >= 0
				|| token.IndexOf("TRUNCATE", StringComparison.InvariantCultureIgnoreCase) >= 0
				|| token.IndexOf("SELECT", StringComparison.InvariantCultureIgnoreCase) >= 0;
		}
	}
}
