/*
 * Wraps a SqlClient SqlParameter in a DbParameter subclass whose provider kind is chosen at
 * construction. Each public constructor takes either a provider kind or a SqlServerConnection,
 * whose kind it copies, and builds a SqlParameter from the same arguments. Any kind other than
 * SqlServer throws NotSupportedException. Every property and ResetDbType then switches on that
 * kind and reads or writes the inner parameter, so the wrapper stores no parameter values of its
 * own. Code in the same assembly reaches the inner object through WrappedParameter.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace PellaLor.Common.Data.SqlServer
{
    /// <summary>
    /// Class to represent parameter of command or stored procedure.
    /// </summary>
    public sealed class SqlServerParameter : DbParameter
    {
        #region Constructors

        private SqlServerParameter()
        {
                
        }

        /// <summary>
        /// Create new parameter of given provider.
        /// </summary>
        /// <param name="sqlServerType">Type of provider.</param>
        /// <example>
        /// <code lang="cs">
        /// SqlServerParameter parameter;
        /// parameter = new SqlServerParameter(SqlServerTypeEnum.SqlServer); // OK
        /// </code>
        /// <code lang="cs">
        /// SqlServerParameter parameter;
        /// parameter = new SqlServerParameter(); // wrong
        /// // should be:
        /// parameter = new SqlServerParameter(SqlServerTypeEnum.SqlServer); // OK
        /// </code>
        /// </example>
        public SqlServerParameter(SqlServerTypeEnum sqlServerType)
        {
            // The kind is stored before the switch, but an unsupported kind throws, so no instance
            // is ever returned with a missing inner parameter.
            this._sqlServerType = sqlServerType;
            switch (sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    // Creates a SqlParameter with no name and no value, so callers set
                    // ParameterName and Value afterwards through the wrapper properties.
                    this._sqlParam = new SqlParameter();
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
        
        /// <summary>
        /// Create new parameter of given connection.
        /// </summary>
        /// <param name="connection">Connection to match.</param>
        public SqlServerParameter(SqlServerConnection connection)
            : this(connection.SqlServerType)
        {
        }

        /// <summary>
        /// SqlClient infers the type from the runtime type of value, for example Int32 maps to int.
        /// A literal 0 as the second argument binds to the SqlDbType overload below instead,
        /// because constant 0 converts implicitly to any enum type. Pass a typed or boxed value to
        /// reach this constructor.
        /// </summary>
        public SqlServerParameter(string name, object value, SqlServerTypeEnum sqlServerType)
        {
            _sqlServerType = sqlServerType;
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    _sqlParam = new SqlParameter(name, value);
                    break;
                default:
                    throw new NotSupportedException();
            }

        }

        /// <summary>
        /// The connection argument is read before the chained constructor runs, so a null
        /// connection throws NullReferenceException at this point. The same applies to every
        /// connection-based overload.
        /// </summary>
        public SqlServerParameter(string name, object value, SqlServerConnection connection)
            : this(name, value, connection.SqlServerType)
        {

        }

        /// <summary>
        /// Fixes the SQL type and leaves Value unset. Size defaults from the type until it is set.
        /// </summary>
        public SqlServerParameter(string name, SqlDbType dataType, SqlServerTypeEnum sqlServerType)
        {
            _sqlServerType = sqlServerType;
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    _sqlParam = new SqlParameter(name, dataType);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        public SqlServerParameter(string name, SqlDbType dataType, SqlServerConnection connection)
            : this(name, dataType, connection.SqlServerType)
        {
            
        }

        /// <summary>
        /// Sets the size as well. For string types it is the maximum number of characters, for
        /// binary types the maximum number of bytes, and -1 is the usual size for the max variants.
        /// </summary>
        public SqlServerParameter(string name, SqlDbType dataType, int size, SqlServerTypeEnum sqlServerType)
        {
            _sqlServerType = sqlServerType;
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    _sqlParam = new SqlParameter(name, dataType, size);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        public SqlServerParameter(string name, SqlDbType dataType, int size, SqlServerConnection connection)
            : this(name, dataType, size, connection.SqlServerType)
        {
            
        }

        /// <summary>
        /// Adds sourceColumn, which names the DataTable column that a data adapter reads this
        /// parameter's value from.
        /// </summary>
        public SqlServerParameter(string name, SqlDbType dataType, int size, string sourceColumn, SqlServerTypeEnum sqlServerType)
        {
            _sqlServerType = sqlServerType;
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    _sqlParam = new SqlParameter(name, dataType, size, sourceColumn);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        public SqlServerParameter(string name, SqlDbType dataType, int size, string sourceColumn, SqlServerConnection connection)
            : this(name, dataType, size, sourceColumn, connection.SqlServerType)
        {
        }

        /// <summary>
        /// Sets every SqlParameter attribute in one call. Precision and scale matter only for
        /// decimal types, and sourceVersion chooses between the original and current row values
        /// during adapter updates.
        /// </summary>
        public SqlServerParameter(string name, SqlDbType dbType, int size, ParameterDirection direction, bool isNullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value, SqlServerTypeEnum sqlServerType)
        {
            _sqlServerType = sqlServerType;
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    _sqlParam = new SqlParameter(name, dbType, size, direction, isNullable, precision, scale, sourceColumn, sourceVersion, value);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        public SqlServerParameter(string name, SqlDbType dbType, int size, ParameterDirection direction, bool isNullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value, SqlServerConnection connection)
            : this(name, dbType, size, direction, isNullable, precision, scale, sourceColumn, sourceVersion, value, connection.SqlServerType)
        {
        }

        #endregion

        #region Wrapped attributes

        /// <summary>
        /// Returns the inner SqlParameter itself, typed as DbParameter, so changes made through it
        /// show up in the wrapper properties as well. SqlParameterCollection accepts only
        /// SqlParameter objects, so adding this wrapper to a command's parameters means adding this
        /// inner object instead.
        /// </summary>
        internal DbParameter WrappedParameter
        {
            get
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlParam;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        #endregion

        #region DbParameter overrides

        /// <summary>
        /// Wrapper for <see cref="P:System.Data.SqlClient.SqlParameter.Precision"/>.
        /// </summary>
        public byte Precision
        {
            // Gives the total number of digits for decimal values. For example, precision 10 with
            // scale 2 allows values up to 99999999.99.
            get
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlParam.Precision;
                    default:
                        throw new NotSupportedException();
                }
            }
            set
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        _sqlParam.Precision = value;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Wrapper for <see cref="P:System.Data.SqlClient.SqlParameter.Scale"/>.
        /// </summary>
        public byte Scale
        {
            // Gives the number of digits after the decimal point, and counts within Precision.
            // Scale 2 stores 3.14159 as 3.14 once it is sent.
            get
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlParam.Scale;
                    default:
                        throw new NotSupportedException();
                }
            }
            set
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        _sqlParam.Scale = value;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Wrapper for <see cref="P:System.Data.SqlClient.SqlParameter.Size"/>.
        /// </summary>
        public override int Size
        {
            // Returns the size given at construction or set since. If none was set, SqlClient may
            // infer it from Value.
            get
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlParam.Size;
                    default:
                        throw new NotSupportedException();
                }
            }
            set
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        _sqlParam.Size = value;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Wrapper for <see cref="P:System.Data.SqlClient.SqlParameter.SourceColumnNullMapping"/>
        /// </summary>
        public override bool SourceColumnNullMapping
        {
            // Used by data adapters when a parameter compares against a nullable source column
            // during generated updates.
            get
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlParam.SourceColumnNullMapping;
                    default:
                        throw new NotSupportedException();
                }
            }
            set
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        _sqlParam.SourceColumnNullMapping = value;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Wrapper for <see cref="P:System.Data.SqlClient.SqlParameter.SqlDbType"/>
        /// </summary>
        public SqlDbType SqlDbType
        {
            // SqlParameter keeps this value and DbType in step, so setting either one changes what
            // the other reads back.
            get
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlParam.SqlDbType;
                    default:
                        throw new NotSupportedException();
                }
            }
            set
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        _sqlParam.SqlDbType = value;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Wrapper for <see cref="P:System.Data.SqlClient.SqlParameter.DbType"/>
        /// </summary>
        public override DbType DbType
        {
            // Setting a DbType that has no SQL Server equivalent throws from SqlClient.
            get
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlParam.DbType;
                    default:
                        throw new NotSupportedException();
                }
            }
            set
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        _sqlParam.DbType = value;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Wrapper for <see cref="P:System.Data.SqlClient.SqlParameter.Direction"/>
        /// </summary>
        public override ParameterDirection Direction
        {
            // For Output, InputOutput and ReturnValue, the server's value appears in Value after
            // the command runs. When the command returns a reader, the value appears only after
            // that reader is closed.
            get
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlParam.Direction;
                    default:
                        throw new NotSupportedException();
                }
            }
            set
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        _sqlParam.Direction = value;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Wrapper for <see cref="P:System.Data.SqlClient.SqlParameter.IsNullable"/>
        /// </summary>
        public override bool IsNullable
        {
            // Forwards the flag as it is. Whether a SQL NULL is sent still depends on Value.
            get
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlParam.IsNullable;
                    default:
                        throw new NotSupportedException();
                }
            }
            set
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        _sqlParam.IsNullable = value;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Wrapper for <see cref="P:System.Data.SqlClient.SqlParameter.ParameterName"/>
        /// </summary>
        public override string ParameterName
        {
            // Written with the leading at sign, for example @id, so that it matches the
            // placeholder in the command text.
            get
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlParam.ParameterName;
                    default:
                        throw new NotSupportedException();
                }
            }
            set
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        _sqlParam.ParameterName = value;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Wrapper for <see cref="P:System.Data.SqlClient.SqlParameter.SourceColumn"/>
        /// </summary>
        public override string SourceColumn
        {
            // Gives the DataTable column a data adapter copies into Value for each row it updates.
            get
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlParam.SourceColumn;
                    default:
                        throw new NotSupportedException();
                }
            }
            set
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        _sqlParam.SourceColumn = value;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Wrapper for <see cref="P:System.Data.SqlClient.SqlParameter.SourceVersion"/>
        /// </summary>
        public override DataRowVersion SourceVersion
        {
            // Chooses whether an adapter reads the original or the current version of the source
            // row. Original versions are typically used in WHERE clauses for concurrency checks.
            get
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlParam.SourceVersion;
                    default:
                        throw new NotSupportedException();
                }
            }
            set
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        _sqlParam.SourceVersion = value;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Wrapper for <see cref="P:System.Data.SqlClient.SqlParameter.Value"/>
        /// </summary>
        public override object Value
        {
            // To send SQL NULL, set DBNull.Value. A null reference means no value was supplied,
            // and SqlClient then reports an input parameter as missing.
            get
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlParam.Value;
                    default:
                        throw new NotSupportedException();
                }
            }
            set
            {
                switch (_sqlServerType)
                {
                    case SqlServerTypeEnum.SqlServer:
                        _sqlParam.Value = value;
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
        }
        
        /// <summary>
        /// Wrapper for <see cref="M:System.Data.SqlClient.SqlParameter.ResetDbType()"/>
        /// </summary>
        public override void ResetDbType()
        {
            // Clears an explicitly set type, so that SqlClient infers SqlDbType and DbType from
            // Value again.
            switch (_sqlServerType)
            {
                case SqlServerTypeEnum.SqlServer:
                    _sqlParam.ResetDbType();
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        #endregion

        #region Private attributes

        /// <summary>
        /// Readonly and assigned only by the public constructors, so the kind cannot change after
        /// construction.
        /// </summary>
        private readonly SqlServerTypeEnum _sqlServerType;
        /// <summary>
        /// The wrapped parameter, created once per instance. Every property reads from it or writes
        /// to it directly.
        /// </summary>
        private readonly SqlParameter _sqlParam;

        #endregion
    }
}
