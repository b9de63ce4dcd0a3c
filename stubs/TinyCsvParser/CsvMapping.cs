// Stand-in for TinyCsvParser's column mapping: maps columns by position onto properties, converting
// each field with the invariant culture. Written from this tree's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;

namespace TinyCsvParser.Mapping
{
    public class CsvMapping<TEntity> where TEntity : class, new()
    {
        private readonly List<KeyValuePair<int, PropertyInfo>> columns = new List<KeyValuePair<int, PropertyInfo>>();

        /// <summary>
        /// Returns nothing, so no custom converter can be chained, unlike TinyCsvParser, whose
        /// MapProperty returns the property mapping for WithCustomConverter.
        /// </summary>
        protected void MapProperty<TProperty>(int columnIndex, Expression<Func<TEntity, TProperty>> property)
        {
            var member = property.Body as MemberExpression;
            if (member == null || !(member.Member is PropertyInfo))
                throw new ArgumentException("The expression must name a property.", nameof(property));
            columns.Add(new KeyValuePair<int, PropertyInfo>(columnIndex, (PropertyInfo)member.Member));
        }

        /// <summary>Maps one row; a missing column or a field that does not convert gives an invalid result.</summary>
        public CsvMappingResult<TEntity> Map(string[] fields, int rowIndex)
        {
            var entity = new TEntity();
            foreach (var column in columns)
            {
                if (column.Key >= fields.Length)
                    return new CsvMappingResult<TEntity> { RowIndex = rowIndex, Error = $"Column {column.Key} is missing." };
                try
                {
                    column.Value.SetValue(entity, Convert(fields[column.Key], column.Value.PropertyType));
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                {
                    return new CsvMappingResult<TEntity> { RowIndex = rowIndex, Error = $"Column {column.Key}: {ex.Message}" };
                }
            }
            return new CsvMappingResult<TEntity> { RowIndex = rowIndex, Result = entity };
        }

        private static object Convert(string text, Type type)
        {
            if (type == typeof(string)) return text;
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null && string.IsNullOrWhiteSpace(text)) return null;
            return System.Convert.ChangeType(text, underlying ?? type, CultureInfo.InvariantCulture);
        }
    }

    public class CsvMappingResult<TEntity>
    {
        public int RowIndex { get; set; }
        public TEntity Result { get; set; }
        public string Error { get; set; }
        public bool IsValid => Error == null;
    }
}
