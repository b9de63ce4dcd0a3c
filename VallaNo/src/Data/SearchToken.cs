/*
 * Turns a free-text search string into SQL WHERE text. Parse splits the text into words and tags
 * each word with a boolean operator taken from its prefix. ApplyTo runs Parse and turns each word
 * into CHARINDEX tests through FormatToken. It puts And and Not words in a temporary SqlSelect's
 * Conditions and Or words in its OrConditions, then adds the combined text to the caller's select
 * as one condition.
 */
using System;
using System.Collections.Generic;

namespace VallaNo.Data
{
	public class SearchToken
	{
		static char[]
			SEPS = {' ',',',';',':','|'};

		#region >--------------- (Public) Constructor/Initializer/Destructor ---------------<

		public SearchToken()
		{

		}

		public SearchToken(string word, SearchBooleans op)
		{
			Word = word;

			BooleanOperator = op;
		}	

		#endregion
		#region >--------------------------------------- Properties ---------------------------------------<

		public string		Word { get; set; }
		public SearchBooleans	BooleanOperator { get; set; }

		#endregion
		#region |--------------------------------------- Methods ---------------------------------------|

		public static List<SearchToken> Parse(string filter)
		{
			List<SearchToken>	list = new List<SearchToken>();

			if (string.IsNullOrEmpty(filter) == false)
			{
				string[] tokens = filter.Split(SEPS, StringSplitOptions.RemoveEmptyEntries);

				foreach (var token in tokens)
				{
					// Words containing INSERT, UPDATE, DELETE, CREATE, TRUNCATE or SELECT in any
					// letter case are dropped, so "updated" is dropped as well.
					if (SqlSyntax.ContainsSql(token) == false)
					{
						if (token.StartsWith("+"))
						{
							// A bare "+" or "-" is dropped rather than becoming an empty word.
							if (token.Length > 1)
								list.Add(new SearchToken(token.Substring(1, token.Length - 1), SearchBooleans.And));
						}
						else if (token.StartsWith("-"))
						{
							if (token.Length > 1)
								list.Add(new SearchToken(token.Substring(1, token.Length - 1), SearchBooleans.Not));
						}
						else
						{
							list.Add(new SearchToken(token, SearchBooleans.Or));
						}
					}
				}
			}

			return list;
		}
		
		public static void	ApplyTo(
			SqlSelect	select,
			string		query,
			params string[]	fieldNames
		)
		{
			if (string.IsNullOrEmpty(query))
				return;

			var	list = Parse(query);

			// Split into token types
			var	select_by_op = new SqlSelect();

			foreach (var token in list)
			{
				if (token.BooleanOperator == SearchBooleans.And)
				{
					select_by_op.Conditions.Add(FormatToken(token, fieldNames));
				}
				else if (token.BooleanOperator == SearchBooleans.Not)
				{
					select_by_op.Conditions.Add(FormatToken(token, fieldNames));
				}
				else if (token.BooleanOperator == SearchBooleans.Or)
				{
					select_by_op.OrConditions.Add(FormatToken(token, fieldNames));
				}
			}

			// The text is built without WHERE so it can sit among the caller's conditions. If
			// every word was dropped, the text is empty and nothing is added.
			var	condition = select_by_op.FormatConditions(false);

			if (string.IsNullOrEmpty(condition) == false)
				select.Conditions.Add(condition);
		}

		private static string	FormatToken(SearchToken token, params string[] fieldNames)
		{
			var	tests = new List<string>();
			var	concat = " OR ";
			// Single quotes are doubled because the word is placed inside a quoted SQL literal.
			var	word = token.Word.Replace("'", "''");

			// Example: the word "red" with fields Name and Notes. And or Or gives CHARINDEX('red',
			// Name) > 0 OR CHARINDEX('red', Notes) > 0, which matches in any field. Not gives = 0
			// tests joined by AND, so the word must be absent from every field.
			if (token.BooleanOperator == SearchBooleans.And
				|| token.BooleanOperator == SearchBooleans.Or)
			{
				foreach (var name in fieldNames)
					tests.Add(string.Format("CHARINDEX('{0}', {1}) > 0", word, name));
			}
			else if (token.BooleanOperator == SearchBooleans.Not)
			{
				concat = " AND ";

				foreach (var name in fieldNames)
					tests.Add(string.Format("CHARINDEX('{0}', {1}) = 0", word, name));
			}

			return string.Join(concat, tests);
		}

		#endregion
	}
}
