// Stand-in for TinyCsvParser's parser: splits the file with CsvHelper (quotes taken as plain text)
// and maps each row through a CsvMapping. Written from this tree's callers.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using CsvHelper.Configuration;
using TinyCsvParser.Mapping;

namespace TinyCsvParser
{
    public class CsvParserOptions
    {
        public CsvParserOptions(bool skipHeader, char fieldsSeparator)
        {
            SkipHeader = skipHeader;
            FieldsSeparator = fieldsSeparator;
        }

        public bool SkipHeader { get; }
        public char FieldsSeparator { get; }
    }

    public class CsvParser<TEntity> where TEntity : class, new()
    {
        private readonly CsvParserOptions options;
        private readonly CsvMapping<TEntity> mapping;

        public CsvParser(CsvParserOptions options, CsvMapping<TEntity> mapping)
        {
            this.options = options;
            this.mapping = mapping;
        }

        /// <summary>
        /// Reads lazily, in order, on one thread, where TinyCsvParser returns a ParallelQuery.
        /// </summary>
        public IEnumerable<CsvMappingResult<TEntity>> ReadFromFile(string fileName, Encoding encoding)
        {
            var config = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                Delimiter = options.FieldsSeparator.ToString(),
                HasHeaderRecord = false,
                Mode = CsvHelper.CsvMode.NoEscape,
            };
            using (var reader = new StreamReader(fileName, encoding))
            using (var parser = new CsvHelper.CsvParser(reader, config))
            {
                int row = 0;
                while (parser.Read())
                {
                    if (row++ == 0 && options.SkipHeader) continue;
                    yield return mapping.Map(parser.Record, row - 1);
                }
            }
        }
    }
}
