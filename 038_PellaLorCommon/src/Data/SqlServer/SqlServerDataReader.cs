/*
 * Wraps a SqlClient SqlDataReader in a DbDataReader subclass, and records the provider kind
 * alongside it. Instances come from the internal constructor or from the implicit conversion from
 * SqlDataReader, and the reverse implicit conversion hands the inner reader back. Every override
 * and each SqlTypes getter switches on the stored kind: for SqlServer it forwards to the inner
 * reader, and for any other kind it throws NotSupportedException. The two private fields are all
 * the shared state: the inner reader is set at construction and cleared by Dispose, and the kind
 * is set once at construction. Callers keep the usual reader order: call Read, or NextResult
 * followed by Read, before any getter, and finish with Close or Dispose.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace PellaLor.Common.Data.SqlServer
{
    /// <summary>
    /// <see cref="T:System.Data.Common.DbDataReader"/> extended with more features.
    /// </summary>
    public sealed class SqlServerDataReader : System.Data.Common.DbDataReader
    {
        #region Constructors and destructor

        /// <summary>
        /// Called only from the conversion from SqlDataReader, which fills in both fields right
        /// after construction.
        /// </summary>
        private SqlServerDataReader()
        {
            _sqlDataReader = null;
        }
        /// <summary>
        /// Wraps a reader that has already been opened and marks it as SqlServer. Disposing the
        /// wrapper also disposes the reader passed in here, so callers should not keep using that
        /// reader after the wrapper is disposed.
        /// </summary>
        internal SqlServerDataReader(SqlDataReader reader)
        {
            _sqlDataReader = null;
            _sqlDataReader = reader;
            _sqlServerType = SqlServerTypeEnum.SqlServer;
        }

        #endregion

        /// <summary>
        /// Gets the type of provider used for communication with SQL Server.
        /// </summary>
        public SqlServerTypeEnum SqlServerType
        {
            // Set at construction and changed by no member afterwards, so it decides which branch
            // every forwarding member takes for the whole life of the wrapper.
            get
            {
                return _sqlServerType;
            }
        }

        /// <summary>
        /// Converts <see cref="T:SQLServerDataReader"/> to <see cref="T:System.Data.SqlClient.SqlDataReader"/> when converting automatically is not possible.
        /// </summary>
        /// <example>
        /// <code lang="cs">
        /// SqlServerDataReader reader = readerIn;
        /// System.Data.SqlClient.SqlDataReader readerOut = reader; // OK
        /// </code>
        /// <code lang="cs">
        /// System.Data.SqlClient.SqlDataReader readerOut = (System.Data.SqlClient.SqlDataReader)readerIn; // wrong
        /// // should be:
        /// System.Data.SqlClient.SqlDataReader readerOut = readerIn; // OK
        /// </code>
        /// <code lang="cs">
        /// System.Data.SqlClient.SqlDataReader readerOut = readerIn.ConvertTo... // good but wrong
        /// // should be:
        /// System.Data.SqlClient.SqlDataReader readerOut = readerIn; // OK
        /// </code>
        /// </example>
        /// <param name="reader">Object to convert.</param>
        public static implicit operator SqlDataReader(SqlServerDataReader reader)
        {
            // Reading SqlServerType on a null wrapper throws NullReferenceException here, so a
            // null wrapper does not convert to a null reader.
            if (reader.SqlServerType == SqlServerTypeEnum.SqlServer)
            {
                return reader._sqlDataReader;
            }

            // Reached for any provider kind other than SqlServer, since the only inner reader this
            // class holds is a SqlDataReader.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Converts <see cref="T:System.Data.SqlClient.SqlDataReader"/> to <see cref="T:SQLServerDataReader"/> when converting automatically is not possible.
        /// </summary>
        /// <example>
        /// <code lang="cs">
        /// SqlDataReader readerIn;
        /// SqlServerDataReader reader = readerIn; // OK
        /// </code>
        /// <code lang="cs">
        /// SqlDataReader readerIn;
        /// SqlServerDataReader reader = (SqlServerDataReader)readerIn; // wrong
        /// // should be:
        /// SqlServerDataReader reader = readerIn; // OK
        /// </code>
        /// <code lang="cs">
        /// SqlDataReader readerIn;
        /// SqlServerDataReader reader = readerIn.ConvertTo...; // good but wrong
        /// // should be:
        /// SqlServerDataReader reader = readerIn; // OK
        /// </code>
        /// </example>
        /// <param name="reader">Object to convert.</param>
        public static implicit operator SqlServerDataReader(SqlDataReader reader)
        {
            // A null SqlDataReader is still wrapped. The result is a non-null wrapper whose
            // forwarding members dereference the null field and whose Dispose returns at once.
            SqlServerDataReader sqlReader = new SqlServerDataReader();
            sqlReader._sqlDataReader = reader;
            sqlReader._sqlServerType = SqlServerTypeEnum.SqlServer;
            return sqlReader;
        }

        #region DbDataReader overrides

        /// <summary>
        /// Wrapper for
        /// <see cref="P:System.Data.Common.DbDataReader.Close">DbDataReader.Close()</see>.
        /// </summary>
        public override void Close()
        {
            // Closes the inner reader but keeps the field. Because of that, IsClosed and
            // RecordsAffected can still be read after Close, and only Dispose clears the field.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    _sqlDataReader.Close();
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="P:System.Data.Common.DbDataReader.Depth">DbDataReader.Depth</see>.
        /// </summary>
        public override int Depth
        {
            // Returns the nesting depth that SqlClient reports for the current row, which is 0 for
            // an ordinary result set.
            get
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlDataReader.Depth;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="P:System.Data.Common.DbDataReader.FieldCount">DbDataReader.FieldCount</see>.
        /// </summary>
        public override int FieldCount
        {
            // Counts the columns of the current result set only, so the value can change after
            // NextResult. For example, a batch that returns three columns and then one column
            // reports 3 and then 1.
            get
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlDataReader.FieldCount;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetBoolean(System.Int32)">DbDataReader.GetBoolean(int)</see>.
        /// </summary>
        public override bool GetBoolean(int ordinal)
        {
            // Like every typed getter in this class, it needs a current row from a Read call that
            // returned true, and SqlClient throws when the column holds SQL NULL. Check IsDBNull
            // first for nullable columns.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetBoolean(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetByte(System.Int32)">DbDataReader.GetByte(int)</see>.
        /// </summary>
        public override byte GetByte(int ordinal)
        {
            // Reads a tinyint column. SqlClient does not convert between types, so a column of
            // another SQL type throws InvalidCastException.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetByte(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetBytes(System.Int32,System.Int64,System.Byte[],System.Int32,System.Int32)">DbDataReader.GetBytes(int, long, byte[], int, int)</see>.
        /// </summary>
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            // Copies at most length bytes, starting at dataOffset inside the field, into buffer at
            // bufferOffset, and returns how many bytes were copied. For example, reading a 10-byte
            // field from offset 8 with length 4 returns 2. Passing a null buffer returns the full
            // length of the field instead, so callers can size the array first.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetChar(System.Int32)">DbDataReader.GetChar(int)</see>.
        /// </summary>
        public override char GetChar(int ordinal)
        {
            // Reads one character from a text column at the current row.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetChar(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetChars(System.Int32,System.Int64,System.Char[],System.Int32,System.Int32)">DbDataReader.GetChars(int, long, char[], int, int)</see>.
        /// </summary>
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            // Follows the same chunking rules as GetBytes, but counts characters. To read a long
            // text column in a loop, add each returned count to dataOffset until the call returns
            // 0.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetDataTypeName(System.Int32)">DbDataReader.GetDataTypeName(int)</see>.
        /// </summary>
        public override string GetDataTypeName(int ordinal)
        {
            // Returns the server-side type name, such as int or nvarchar. GetFieldType returns the
            // .NET type instead.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetDataTypeName(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetDateTime(System.Int32)">DbDataReader.GetDateTime(int)</see>.
        /// </summary>
        public override DateTime GetDateTime(int ordinal)
        {
            // Reads a date or time column at the current row, subject to the same DBNull rule as
            // the other typed getters.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetDateTime(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetDecimal(System.Int32)">DbDataReader.GetDecimal(int)</see>.
        /// </summary>
        public override decimal GetDecimal(int ordinal)
        {
            // Reads a decimal or money column as a .NET decimal.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetDecimal(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetDouble(System.Int32)">DbDataReader.GetDouble(int)</see>.
        /// </summary>
        public override double GetDouble(int ordinal)
        {
            // Expects a float column. SqlClient does not widen a real column to double, so read
            // real columns with GetFloat.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetDouble(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetEnumerator">DbDataReader.GetEnumerator()</see>.
        /// </summary>
        public override System.Collections.IEnumerator GetEnumerator()
        {
            // Enumerates the inner reader itself, so iterating moves through the same rows that
            // Read moves through. Mixing foreach with calls to Read therefore skips records.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetEnumerator();
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetFieldType(System.Int32)">DbDataReader.GetFieldType(int)</see>.
        /// </summary>
        public override Type GetFieldType(int ordinal)
        {
            // Returns the .NET type that GetValue would box for this column, for example Int32 for
            // an int column.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetFieldType(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetFloat(System.Int32)">DbDataReader.GetFloat(int)</see>.
        /// </summary>
        public override float GetFloat(int ordinal)
        {
            // Reads a real column as a .NET float.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetFloat(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetGuid(System.Int32)">DbDataReader.GetGuid(int)</see>.
        /// </summary>
        public override Guid GetGuid(int ordinal)
        {
            // Reads a uniqueidentifier column.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetGuid(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetInt16(System.Int32)">DbDataReader.GetInt16(int)</see>.
        /// </summary>
        public override Int16 GetInt16(int ordinal)
        {
            // Reads a smallint column. GetInt32 and GetInt64 below do the same for int and bigint
            // columns, and none of the three converts between sizes.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetInt16(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetInt32(System.Int32)">DbDataReader.GetInt32(int)</see>.
        /// </summary>
        public override Int32 GetInt32(int ordinal)
        {
            // Reads an int column. A smallint or bigint column throws InvalidCastException in
            // SqlClient.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetInt32(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetInt64(System.Int32)">DbDataReader.GetInt64(int)</see>.
        /// </summary>
        public override Int64 GetInt64(int ordinal)
        {
            // Reads a bigint column. GetUInt64 below also gets its value through this override.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetInt64(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetInt64(System.Int32)">DbDataReader.GetInt64(int)</see>.
        /// </summary>
        public UInt64 GetUInt64(int ordinal)
        {
            // Reinterprets the signed value instead of checking its range. In the default
            // unchecked context a stored -1 comes back as 18446744073709551615, while 42 stays 42.
            // Under checked arithmetic a negative value throws OverflowException instead. A null
            // column throws inside GetInt64 before the cast is reached.
            return (UInt64)GetInt64(ordinal);
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetName(System.Int32)">DbDataReader.GetName(int)</see>.
        /// </summary>
        public override string GetName(int ordinal)
        {
            // Takes a zero-based ordinal. An ordinal outside 0 to FieldCount - 1 throws
            // IndexOutOfRangeException from SqlClient.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetName(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetOrdinal(System.String)">DbDataReader.GetOrdinal()</see>.
        /// </summary>
        public override int GetOrdinal(string name)
        {
            // SqlClient searches the current result set for the name, first case-sensitively and
            // then case-insensitively, and throws IndexOutOfRangeException for an unknown name.
            // Resolving ordinals once, before the Read loop, avoids repeating this lookup for
            // every row.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetOrdinal(name);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetSchemaTable">DbDataReader.GetSchemaTable()</see>.
        /// </summary>
        public override DataTable GetSchemaTable()
        {
            // Returns one DataRow per column of the current result set, describing properties such
            // as the column's name, size, type and key flags.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetSchemaTable();
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetString(System.Int32)">DbDataReader.GetString(int)</see>.
        /// </summary>
        public override string GetString(int ordinal)
        {
            // Reads a char, varchar, nchar, nvarchar or text column. SQL NULL throws here rather
            // than returning null.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetString(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetValue(System.Int32)">DbDataReader.GetValue(int)</see>.
        /// </summary>
        public override object GetValue(int ordinal)
        {
            // Returns DBNull.Value, not null, for SQL NULL. Otherwise it returns the value boxed
            // as the type GetFieldType reports.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetValue(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetValues(System.Object[])">DbDataReader.GetValues(object[])</see>.
        /// </summary>
        public override int GetValues(object[] values)
        {
            // Copies the current row into values, filling as many slots as the smaller of
            // values.Length and FieldCount, and returns that count. For example, a 3-slot array
            // over a 5-column row receives the first three columns and the call returns 3.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetValues(values);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="P:System.Data.Common.DbDataReader.HasRows">DbDataReader.HasRows</see>.
        /// </summary>
        public override bool HasRows
        {
            // Tells whether the current result set has at least one row without consuming that
            // row, so it can be checked before the first Read.
            get
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlDataReader.HasRows;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="P:System.Data.Common.DbDataReader.IsClosed">DbDataReader.IsClosed</see>.
        /// </summary>
        public override bool IsClosed
        {
            // Becomes true after Close. Reading it after Dispose dereferences the cleared field.
            get
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlDataReader.IsClosed;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.IsDBNull(System.Int32)">DbDataReader.IsDBNull(int)</see>.
        /// </summary>
        public override bool IsDBNull(int ordinal)
        {
            // Check this before calling a typed getter on a nullable column, because those getters
            // throw on SQL NULL.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.IsDBNull(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.NextResult">DbDataReader.NextResult()</see>.
        /// </summary>
        public override bool NextResult()
        {
            // Moves to the next result set of a batch and returns false when there are no more.
            // The reader then sits before the first row of the new set, so Read is still needed.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.NextResult();
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.Read">DbDataReader.Read()</see>.
        /// </summary>
        public override bool Read()
        {
            // Returns false once the rows of the current result set are used up. Getters are valid
            // only after a call that returned true.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.Read();
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="P:System.Data.Common.DbDataReader.RecordsAffected">DbDataReader.RecordsAffected</see>.
        /// </summary>
        public override int RecordsAffected
        {
            // Returns -1 for a SELECT. For INSERT, UPDATE or DELETE statements it returns the
            // total number of rows changed, and that total is final only after the reader is
            // closed.
            get
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlDataReader.RecordsAffected;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="P:System.Data.Common.DbDataReader.Item(System.String)">DbDataReader.Item[string]</see>.
        /// </summary>
        public override object this[string name]
        {
            // Resolves the name the way GetOrdinal does and then returns the value the way
            // GetValue does, so SQL NULL comes back as DBNull.Value.
            get
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlDataReader[name];
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="P:System.Data.Common.DbDataReader.Item(System.Int32)">DbDataReader.Item[int]</see>.
        /// </summary>
        public override object this[int ordinal]
        {
            // Equivalent to GetValue(ordinal), including DBNull.Value for SQL NULL.
            get
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlDataReader[ordinal];
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetProviderSpecificFieldType(System.Int32)">DbDataReader.GetProviderSpecificFieldType(int)</see>.
        /// </summary>
        public override Type GetProviderSpecificFieldType(int ordinal)
        {
            // Returns the System.Data.SqlTypes type for the column, for example SqlInt32 for an
            // int column.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetProviderSpecificFieldType(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetProviderSpecificValue(System.Int32)">DbDataReader.GetProviderSpecificValue(int)</see>.
        /// </summary>
        public override object GetProviderSpecificValue(int ordinal)
        {
            // Returns a SqlTypes value whose IsNull flag marks SQL NULL, instead of returning
            // DBNull.Value.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetProviderSpecificValue(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.Common.DbDataReader.GetProviderSpecificValues(System.Object[])">DbDataReader.GetProviderSpecificValues(object[])</see>.
        /// </summary>
        public override int GetProviderSpecificValues(object[] values)
        {
            // Fills values with SqlTypes objects using the same count rule as GetValues, and
            // returns how many slots were filled.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetProviderSpecificValues(values);
                default:
                    throw new NotSupportedException();
            }
        }

        #endregion

        #region Additional methods

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.SqlClient.SqlDataReader.GetSqlBinary(System.Int32)">SqlDataReader.GetSqlBinary(int)</see>.
        /// </summary>
        [Obsolete("Use methods from PellaLor.Common.Data.DataAccess instead.")]
        public SqlBinary GetSqlBinary(int ordinal)
        {
            // The SqlTypes getters in this region return a value whose IsNull is set for SQL NULL
            // instead of throwing, so callers need no IsDBNull check. The Obsolete attribute only
            // makes callers compile with a warning, and the forwarding itself still works.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetSqlBinary(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.SqlClient.SqlDataReader.GetSqlBoolean(System.Int32)">SqlDataReader.GetSqlBoolean(int)</see>.
        /// </summary>
        [Obsolete("Use methods from PellaLor.Common.Data.DataAccess instead.")]
        public SqlBoolean GetSqlBoolean(int ordinal)
        {
            // Returns SqlBoolean.Null for a null bit column, which is different from a false
            // value.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetSqlBoolean(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.SqlClient.SqlDataReader.GetSqlByte(System.Int32)">SqlDataReader.GetSqlByte(int)</see>.
        /// </summary>
        [Obsolete("Use methods from PellaLor.Common.Data.DataAccess instead.")]
        public SqlByte GetSqlByte(int ordinal)
        {
            // Reads a tinyint column as SqlByte.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetSqlByte(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.SqlClient.SqlDataReader.GetSqlDateTime(System.Int32)">SqlDataReader.GetSqlDateTime(int)</see>.
        /// </summary>
        [Obsolete("Use methods from PellaLor.Common.Data.DataAccess instead.")]
        public SqlDateTime GetSqlDateTime(int ordinal)
        {
            // Reads the column as SqlDateTime, whose range is narrower than that of
            // System.DateTime.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetSqlDateTime(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.SqlClient.SqlDataReader.GetSqlDecimal(System.Int32)">SqlDataReader.GetSqlDecimal(int)</see>.
        /// </summary>
        [Obsolete("Use methods from PellaLor.Common.Data.DataAccess instead.")]
        public SqlDecimal GetSqlDecimal(int ordinal)
        {
            // Reads the column as SqlDecimal, which keeps the precision and scale that come from
            // the server.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetSqlDecimal(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.SqlClient.SqlDataReader.GetSqlDouble(System.Int32)">SqlDataReader.GetSqlDouble(int)</see>.
        /// </summary>
        [Obsolete("Use methods from PellaLor.Common.Data.DataAccess instead.")]
        public SqlDouble GetSqlDouble(int ordinal)
        {
            // Reads a float column as SqlDouble.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetSqlDouble(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Forwards like the other SqlTypes getters, for uniqueidentifier columns. As with those
        /// getters, the Obsolete attribute raises a warning at each call site.
        /// </summary>
        [Obsolete("Use methods from PellaLor.Common.Data.DataAccess instead.")]
        public SqlGuid GetSqlGuid(int ordinal)
        {
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetSqlGuid(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.SqlClient.SqlDataReader.GetSqlInt16(System.Int32)">SqlDataReader.GetSqlInt16(int)</see>.
        /// </summary>
        [Obsolete("Use methods from PellaLor.Common.Data.DataAccess instead.")]
        public SqlInt16 GetSqlInt16(int ordinal)
        {
            // Reads a smallint column as SqlInt16.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetSqlInt16(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.SqlClient.SqlDataReader.GetSqlInt32(System.Int32)">SqlDataReader.GetSqlInt32(int)</see>.
        /// </summary>
        [Obsolete("Use methods from PellaLor.Common.Data.DataAccess instead.")]
        public SqlInt32 GetSqlInt32(int ordinal)
        {
            // Reads an int column as SqlInt32.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetSqlInt32(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.SqlClient.SqlDataReader.GetSqlInt64(System.Int32)">SqlDataReader.GetSqlInt64(int)</see>.
        /// </summary>
        [Obsolete("Use methods from PellaLor.Common.Data.DataAccess instead.")]
        public SqlInt64 GetSqlInt64(int ordinal)
        {
            // Reads a bigint column as SqlInt64.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetSqlInt64(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.SqlClient.SqlDataReader.GetSqlMoney(System.Int32)">SqlDataReader.GetSqlMoney(int)</see>.
        /// </summary>
        [Obsolete("Use methods from PellaLor.Common.Data.DataAccess instead.")]
        public SqlMoney GetSqlMoney(int ordinal)
        {
            // Reads a money or smallmoney column as SqlMoney.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetSqlMoney(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.SqlClient.SqlDataReader.GetSqlSingle(System.Int32)">SqlDataReader.GetSqlSingle(int)</see>.
        /// </summary>
        [Obsolete("Use methods from PellaLor.Common.Data.DataAccess instead.")]
        public SqlSingle GetSqlSingle(int ordinal)
        {
            // Reads a real column as SqlSingle.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetSqlSingle(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wrapper for
        /// <see cref="M:System.Data.SqlClient.SqlDataReader.GetSqlString(System.Int32)">SqlDataReader.GetSqlString(int)</see>.
        /// </summary>
        [Obsolete("Use methods from PellaLor.Common.Data.DataAccess instead.")]
        public SqlString GetSqlString(int ordinal)
        {
            // Reads a text column as SqlString, which also carries the collation information from
            // the server.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlDataReader.GetSqlString(ordinal);
                default:
                    throw new NotSupportedException();
            }
        }

        #endregion

        #region IDisposable overrides

        /// <summary>
        /// Called through DbDataReader.Dispose(). It disposes the inner reader whatever the
        /// disposing flag holds, and then clears the field, so forwarding members used after
        /// Dispose dereference null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // dispose managed resources
            if (_sqlDataReader == null)
                return;
            base.Dispose(disposing); // disposes managed resources
            // The first null check makes a second Dispose call do nothing. After the field is cleared,
            // the implicit conversion to SqlDataReader returns null.
            if (_sqlDataReader != null)
            {
                _sqlDataReader.Dispose();
                _sqlDataReader = null;
            }
        }

        #endregion

        #region Private attributes

        /// <summary>
        /// The wrapped reader. Both constructors and the conversion set it, and only Dispose clears
        /// it back to null.
        /// </summary>
        private SqlDataReader _sqlDataReader;
        /// <summary>
        /// Selects the branch in every forwarding member. Only the SqlServer value has a branch,
        /// and every other value throws.
        /// </summary>
        private SqlServerTypeEnum _sqlServerType;

        #endregion
    }
}
