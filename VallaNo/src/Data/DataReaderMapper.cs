/*
 * Lets callers read columns of an IDataReader by name instead of by position, while the reader's
 * cursor and lifetime calls pass straight through. Each name is turned into an ordinal once, on
 * first use, and kept in a FieldOrdinals list held by the mapper, so repeated reads of the same
 * column in later rows skip the reader's own name lookup. The typed getters come in three
 * families: plain ones that read the value as stored, ones that return a caller-supplied default
 * when the column is DBNull, and ones that return a nullable type with null for DBNull.
 */
namespace VallaNo.Data
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Runtime.Serialization;

    /// <summary>
    /// One cached pairing of a column name, as the caller spelled it, with the ordinal the reader
    /// returned for it.
    /// </summary>
    internal class FieldOrdinal
    {
        // Public Fields
        public string Field;
        public int Ordinal;

        // Constructors
        public FieldOrdinal(string field, int index)
        {
           Field = field;
           Ordinal = index;
        }
    }

    /// <summary>
    /// List of cached name-to-ordinal pairs backed by CollectionBase; lookups by name walk the list
    /// in order, so each lookup costs time in proportion to the number of distinct names cached.
    /// </summary>
    internal class FieldOrdinals : CollectionBase, ISerializable
    {
        // Constructor
        public FieldOrdinals()
        {
            ;
        }

        // Indexers
        public FieldOrdinal this[int index]
        {
            get
            {
                return (FieldOrdinal)List[index];
            }
        }

        /// <summary>
        /// Compares case-insensitively and returns the first match, so "CustomerId" finds an entry
        /// stored as "customerid"; a null Field is formatted to an empty string before comparing;
        /// returns null when nothing matches.
        /// </summary>
        public FieldOrdinal this[string field]
        {
            get
            {
                foreach (FieldOrdinal item in this)
                    if (string.Compare(string.Format("{0}", item.Field), field, true) == 0)
                        return item;
                return null;
            }
        }

        // Methods
        public bool Contains(string field)
        {
            // Goes through the name indexer, so it is a full linear scan when the name is absent.
            return (this[field] != null);
        }

        public void Add(FieldOrdinal item)
        {
            List.Add(item);
        }

        // ISerializable 
        public FieldOrdinals(SerializationInfo info, StreamingContext context)
        {
            // Restores the ArrayList that GetObjectData stored under the "InnerList" key; both
            // sides must use the same key for the round trip to work.
            InnerList.AddRange((ArrayList)info.GetValue("InnerList", typeof(System.Collections.ArrayList)));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("InnerList", InnerList);
        }
    }

    public class DataReaderMapper : IDisposable 
    {
        /// <summary>
        /// The wrapped reader; Close and Dispose forward to it, so disposing the mapper also
        /// disposes the reader.
        /// </summary>
        protected IDataReader _reader;
        /// <summary>
        /// Name-to-ordinal cache, filled only by GetOrdinal and shared by every getter on this
        /// mapper.
        /// </summary>
        internal FieldOrdinals m_Ordinals;

        public DataReaderMapper(IDataReader reader)
        {
            _reader = reader;
            m_Ordinals = new FieldOrdinals();
        }

        public int Depth { get { return _reader.Depth; } }

        public bool IsClosed { get { return _reader.IsClosed; } }
       
        public int RecordsAffected { get { return _reader.RecordsAffected; } }

        public void Close()
        {
            _reader.Close();
        }

        public DataTable GetSchemaTable()
        {
            return _reader.GetSchemaTable();
        }

        public bool NextResult()
        {
            return _reader.NextResult();
        }

        public bool Read()
        {
            return _reader.Read();
        }
       
        public void Dispose()
        {
            _reader.Dispose();
        }

        /// <summary>
        /// On a cache hit the list is scanned twice, once by Contains and once by the indexer; on a
        /// miss the reader resolves the name and the result is stored before returning.
        /// </summary>
        protected int GetOrdinal(string field)
        {
            if (m_Ordinals.Contains(field))
                return m_Ordinals[field].Ordinal;
            else
            {
                // Not in the collection, add it
                int i = _reader.GetOrdinal(field);
                // Only names the reader resolved get here, since a failing reader lookup throws
                // before this line and nothing is added.
                m_Ordinals.Add(new FieldOrdinal(field, i));
                return i;
            }
        }

        /// <summary>
        /// The plain getters do no DBNull check; what happens on a null column is left to the
        /// wrapped reader's typed getter.
        /// </summary>
        public bool GetBoolean(string field)
        {
            return _reader.GetBoolean(GetOrdinal(field));
        }

        public byte GetByte(string field)
        {
            return _reader.GetByte(GetOrdinal(field));
        }

        public long GetBytes(string field, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            return _reader.GetBytes(GetOrdinal(field), fieldOffset, buffer, bufferoffset, length);
        }

        public char GetChar(string field)
        {
            return _reader.GetChar(GetOrdinal(field));
        }

        public long GetChars(string field, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            return _reader.GetChars(GetOrdinal(field), fieldoffset, buffer, bufferoffset, length);
        }

        public IDataReader GetData(string field)
        {
            return _reader.GetData(GetOrdinal(field));
        }

        public string GetDataTypeName(string field)
        {
            return _reader.GetDataTypeName(GetOrdinal(field));
        }

        public DateTime GetDateTime(string field)
        {
            return _reader.GetDateTime(GetOrdinal(field));
        }

        public decimal GetDecimal(string field)
        {
            return _reader.GetDecimal(GetOrdinal(field));
        }

        public double GetDouble(string field)
        {
            return _reader.GetDouble(GetOrdinal(field));
        }

        public Type GetFieldType(string field)
        {
            return _reader.GetFieldType(GetOrdinal(field));
        }

        public float GetFloat(string field)
        {
            return _reader.GetFloat(GetOrdinal(field));
        }

        public Guid GetGuid(string field)
        {
            return _reader.GetGuid(GetOrdinal(field));
        }

        public Int16 GetInt16(string field)
        {
            return _reader.GetInt16(GetOrdinal(field));
        }

        public Int32 GetInt32(string field)
        {
            return _reader.GetInt32(GetOrdinal(field));
        }

        public Int64 GetInt64(string field)
        {
            return _reader.GetInt64(GetOrdinal(field));
        }

        public string GetName(string field)
        {
            return _reader.GetName(GetOrdinal(field));
        }

        public string GetString(string field)
        {
            return _reader.GetString(GetOrdinal(field));
        }

        public object GetValue(string field)
        {
            return _reader.GetValue(GetOrdinal(field));
        }

        /// <summary>
        /// Positional only: fills the caller's array from the current row without using the name
        /// cache.
        /// </summary>
        public int GetValues(object[] values)
        {
            return _reader.GetValues(values);
        }

        public bool IsDBNull(string field)
        {
            return _reader.IsDBNull(GetOrdinal(field));
        }

        public T GetEnum32<T>(string field, T defaultValue) where T : struct
        {
            int value = GetInt32(field, -1);

            return value == -1 ? defaultValue : (T)Enum.Parse(typeof(T), value.ToString());
        }

        /// <summary>
        /// Same -1 rule as GetEnum32, applied to a 16-bit column read through GetInt16 with a
        /// default.
        /// </summary>
        public T GetEnum16<T>(string field, T defaultValue) where T : struct
        {
            short value = GetInt16(field, -1);

            return value == -1 ? defaultValue : (T)Enum.Parse(typeof(T), value.ToString());
        }

        /// <summary>
        /// Checks DBNull directly instead of using a sentinel, so every byte value from 0 to 255 is
        /// parsed into the enum.
        /// </summary>
        public T GetEnum8<T>(string field, T defaultValue) where T : struct
        {
            if (IsDBNull(field))
                return defaultValue;

            byte value = GetByte(field);
            return (T)Enum.Parse(typeof(T), value.ToString());
        }

        /// <summary>
        /// The default-value overloads resolve the ordinal twice, once inside IsDBNull and once for
        /// the read; the second lookup is always a cache hit because IsDBNull has already stored
        /// the name.
        /// </summary>
        public bool GetBoolean(string field, bool defaultValue)
        {
            return IsDBNull(field) ? defaultValue : _reader.GetBoolean(GetOrdinal(field));
        }

        public byte GetByte(string field, byte defaultValue)
        {
            return IsDBNull(field) ? defaultValue : _reader.GetByte(GetOrdinal(field));
        }

        public char GetChar(string field, char defaultValue)
        {
            return IsDBNull(field) ? defaultValue : _reader.GetChar(GetOrdinal(field));
        }

        public DateTime GetDateTime(string field, DateTime defaultValue)
        {
            return IsDBNull(field) ? defaultValue : _reader.GetDateTime(GetOrdinal(field));
        }

        public decimal GetDecimal(string field, decimal defaultValue)
        {
            return IsDBNull(field) ? defaultValue : _reader.GetDecimal(GetOrdinal(field));
        }

        public double GetDouble(string field, double defaultValue)
        {
            return IsDBNull(field) ? defaultValue : _reader.GetDouble(GetOrdinal(field));
        }

        public float GetFloat(string field, float defaultValue)
        {
            return IsDBNull(field) ? defaultValue : _reader.GetFloat(GetOrdinal(field));
        }

        public Guid GetGuid(string field, Guid defaultValue)
        {
            return IsDBNull(field) ? defaultValue : _reader.GetGuid(GetOrdinal(field));
        }

        public Int16 GetInt16(string field, Int16 defaultValue)
        {
            return IsDBNull(field) ? defaultValue : _reader.GetInt16(GetOrdinal(field));
        }

        public Int32 GetInt32(string field, Int32 defaultValue)
        {
            return IsDBNull(field) ? defaultValue : _reader.GetInt32(GetOrdinal(field));
        }

        public Int64 GetInt64(string field, Int64 defaultValue)
        {
            return IsDBNull(field) ? defaultValue : _reader.GetInt64(GetOrdinal(field));
        }

        public string GetString(string field, string defaultValue)
        {
            // Passing null as defaultValue gives the same result as a nullable getter would for a
            // string column.
            return IsDBNull(field) ? defaultValue : _reader.GetString(GetOrdinal(field));
        }

        public object GetValue(string field, object defaultValue)
        {
            return IsDBNull(field) ? defaultValue : _reader.GetValue(GetOrdinal(field));
        }

        /// <summary>
        /// Nullable variants follow the same DBNull-then-read order as the default-value overloads
        /// but return null for DBNull, so callers can tell a missing value apart from any real
        /// value.
        /// </summary>
        public bool? GetBooleanNullable(string field)
        {
            return IsDBNull(field) ? (bool?)null : _reader.GetBoolean(GetOrdinal(field));
        }

        public byte? GetByteNullable(string field)
        {
            return IsDBNull(field) ? (byte?)null : _reader.GetByte(GetOrdinal(field));
        }

        public char? GetCharNullable(string field)
        {
            return IsDBNull(field) ? (char?)null : _reader.GetChar(GetOrdinal(field));
        }

        public DateTime? GetDateTimeNullable(string field)
        {
            return IsDBNull(field) ? (DateTime?)null : _reader.GetDateTime(GetOrdinal(field));
        }

        public decimal? GetDecimalNullable(string field)
        {
            return IsDBNull(field) ? (decimal?)null : _reader.GetDecimal(GetOrdinal(field));
        }

        public double? GetDoubleNullable(string field)
        {
            return IsDBNull(field) ? (double?)null : _reader.GetDouble(GetOrdinal(field));
        }

        public float? GetFloatNullable(string field)
        {
            return IsDBNull(field) ? (float?)null : _reader.GetFloat(GetOrdinal(field));
        }

        public Guid? GetGuidNullable(string field)
        {
            return IsDBNull(field) ? (Guid?)null : _reader.GetGuid(GetOrdinal(field));
        }

        public Int16? GetInt16Nullable(string field)
        {
            return IsDBNull(field) ? (Int16?)null : _reader.GetInt16(GetOrdinal(field));
        }

        public Int32? GetInt32Nullable(string field)
        {
            return IsDBNull(field) ? (Int32?)null : _reader.GetInt32(GetOrdinal(field));
        }

        public Int64? GetInt64Nullable(string field)
        {
            return IsDBNull(field) ? (Int64?)null : _reader.GetInt64(GetOrdinal(field));
        }
    }
}
