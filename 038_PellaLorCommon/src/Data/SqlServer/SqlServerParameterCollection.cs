using System;
using System.Data.Common;

namespace PellaLor.Common.Data.SqlServer {
    /// <summary>
    /// The SqlServerParameterCollection class provides a common interface
    /// to parameter collections must implement.
    /// </summary>
    public sealed class SqlServerParameterCollection : DbParameterCollection {
        /// <summary>
        /// Only value the internal constructor assigns, so every member below takes the SqlServer
        /// branch; any other value would make every member throw NotSupportedException.
        /// </summary>
        private readonly SqlServerTypeEnum _sqlServerType;
        private readonly System.Data.SqlClient.SqlParameterCollection _sqlParamCollection;

        /// <summary>
        /// Declaring this stops the compiler from adding a public parameterless constructor, so
        /// outside code cannot build an instance with no inner collection.
        /// </summary>
        private SqlServerParameterCollection() {
        }

        internal SqlServerParameterCollection(
            System.Data.SqlClient.SqlParameterCollection paramCollection) {
            _sqlParamCollection = paramCollection;
            _sqlServerType = SqlServerTypeEnum.SqlServer;
        }

        /// <summary>
        /// The inner collection stores the wrapped SqlParameter, not this wrapper. Unlike
        /// Add(object), this returns the wrapper passed in rather than an index.
        /// </summary>
        public SqlServerParameter Add(SqlServerParameter value) {
            switch (_sqlServerType) {
                case SqlServerTypeEnum.SqlServer:
                    _sqlParamCollection.Add(
                        value.WrappedParameter
                        as System.Data.SqlClient.SqlParameter);
                    return value;
                default:
                    throw new NotSupportedException();
            }
        }



        #region Overrides
        /// <summary>
        /// Adds a System.Data.SqlClient.SqlParameter to the System.Data.SqlClient.SqlParameterCollection.
        /// </summary>
        /// <returns>The index of the new System.Data.Common.DbParameter object.</returns>
        public override int Add(object value) {
            // Anything that is not a SqlServerParameter throws NotSupportedException, including a
            // bare SqlParameter and null.
            if (value is SqlServerParameter) {
                switch (_sqlServerType) {
                    case SqlServerTypeEnum.SqlServer:
                        // The index comes from the inner collection, so it matches the positions
                        // used by the index-based members below.
                        return _sqlParamCollection.Add(
                            ((SqlServerParameter) value).WrappedParameter);
                    default:
                        throw new NotSupportedException();
                }
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Adds an array of parameters to the SqlServerParameterCollection
        /// </summary>
        public override void
        AddRange(Array values) {
            switch (_sqlServerType) {
                case SqlServerTypeEnum.SqlServer:
                    // Elements go to the inner collection as they are, without unwrapping, so each
                    // must already be a SqlParameter rather than a SqlServerParameter.
                    _sqlParamCollection.AddRange(values);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Removes all System.Data.SqlClient.SqlParameter values from the System.Data.SqlClient.SqlParameterCollection.
        /// </summary>
        public override void
        Clear() {
            switch (_sqlServerType) {
                case SqlServerTypeEnum.SqlServer:
                    _sqlParamCollection.Clear();
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets a value indicating whether a System.Data.SqlClient.SqlParameter with the specified
        /// name exists in the collection.
        /// </summary>
        public override bool
        Contains(string value) {
            switch (_sqlServerType) {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlParamCollection.Contains(value);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets a value that indicates whether a System.Data.SqlClient.SqlParameter exists in
        /// the collection.
        /// </summary>
        public override bool
        Contains(object value) {
            switch (_sqlServerType) {
                case SqlServerTypeEnum.SqlServer:
                    // The inner collection holds SqlParameter objects, so the value to look for is
                    // the wrapped parameter, not its SqlServerParameter wrapper.
                    return _sqlParamCollection.Contains(value);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Copies an array of items to the collection starting at the specified index.
        /// </summary>
        public override void
        CopyTo(Array array, int index) {
            switch (_sqlServerType) {
                case SqlServerTypeEnum.SqlServer:
                    _sqlParamCollection.CopyTo(array, index);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the number of System.Data.SqlClient.SqlParameters in the System.Data.SqlClient.SqlParameterCollection.
        /// </summary>
        public override int
        Count {
            get {
                switch (_sqlServerType) {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlParamCollection.Count;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the System.Data.SqlClient.SqlParameterCollection.
        /// </summary>
        public override System.Collections.IEnumerator
        GetEnumerator() {
            switch (_sqlServerType) {
                case SqlServerTypeEnum.SqlServer:
                    // Yields the stored SqlParameter objects, not SqlServerParameter wrappers.
                    return _sqlParamCollection.GetEnumerator();
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the System.Data.SqlClient.SqlParameter with the specified name.
        /// </summary>
        protected override System.Data.Common.DbParameter
        GetParameter(string parameterName) {
            switch (_sqlServerType) {
                case SqlServerTypeEnum.SqlServer:
                    // The SqlParameterCollection indexer throws IndexOutOfRangeException for an
                    // unknown name; use IndexOf(string) to test first.
                    return _sqlParamCollection[parameterName];
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the System.Data.SqlClient.SqlParameter at the specified index.
        /// </summary>
        protected override DbParameter
        GetParameter(int index) {
            switch (_sqlServerType) {
                case SqlServerTypeEnum.SqlServer:
                    return _sqlParamCollection[index];
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the location of the System.Data.SqlClient.SqlParameter in the collection with a specific
        /// parameter name.
        /// </summary>
        public override int
        IndexOf(string parameterName) {
            switch (_sqlServerType) {
                case SqlServerTypeEnum.SqlServer:
                    // Returns -1 when no parameter has this name.
                    return _sqlParamCollection.IndexOf(parameterName);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the location of a System.Data.SqlClient.SqlParameter in the collection.
        /// </summary>
        public override int
        IndexOf(object value) {
            switch (_sqlServerType) {
                case SqlServerTypeEnum.SqlServer:
                    // Expects a SqlParameter, as with Contains(object).
                    return _sqlParamCollection.IndexOf(value);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Inserts a System.Data.SqlClient.SqlParameter into the collection at the specified index.
        /// </summary>
        public override void
        Insert(int index, object value) {
            switch (_sqlServerType) {
                case SqlServerTypeEnum.SqlServer:
                    // The value goes in unwrapped, so it must be a SqlParameter; every later
                    // parameter's index shifts up by one.
                    _sqlParamCollection.Insert(index, value);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the System.Data.SqlClient.SqlParameterCollection has
        /// a fixed size.
        /// </summary>
        public override bool
        IsFixedSize {
            get {
                switch (_sqlServerType) {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlParamCollection.IsFixedSize;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the System.Data.SqlClient.SqlParameterCollection is
        /// read-only.
        /// </summary>
        public override bool
        IsReadOnly {
            get {
                switch (_sqlServerType) {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlParamCollection.IsReadOnly;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the System.Data.SqlClient.SqlParameterCollection is
        /// synchronized.
        /// </summary>
        public override bool
        IsSynchronized {
            get {
                switch (_sqlServerType) {
                    case SqlServerTypeEnum.SqlServer:
                        return _sqlParamCollection.IsSynchronized;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Removes the specified System.Data.SqlClient.SqlParameter from the collection.
        /// </summary>
        public override void
        Remove(object value) {
            switch (_sqlServerType) {
                case SqlServerTypeEnum.SqlServer:
                    // Expects the stored SqlParameter, not its wrapper.
                    _sqlParamCollection.Remove(value);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Removes the System.Data.SqlClient.SqlParameter from the collection at the specified
        /// parameter name.
        /// </summary>
        public override void
        RemoveAt(string parameterName) {
            switch (_sqlServerType) {
                case SqlServerTypeEnum.SqlServer:
                    _sqlParamCollection.RemoveAt(parameterName);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Removes the System.Data.SqlClient.SqlParameter from the collection at the specified
        /// index.
        /// </summary>
        public override void
        RemoveAt(int index) {
            switch (_sqlServerType) {
                case SqlServerTypeEnum.SqlServer:
                    _sqlParamCollection.RemoveAt(index);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Sets the System.Data.SqlClient.SqlParameter object with the specified name to a
        /// specific value.
        /// </summary>
        protected override void
        SetParameter(string parameterName, System.Data.Common.DbParameter value) {
            switch (_sqlServerType) {
                case SqlServerTypeEnum.SqlServer:
                    // The value must be a SqlParameter to be stored under this name.
                    _sqlParamCollection[parameterName] =
                        value as System.Data.SqlClient.SqlParameter;
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Sets the System.Data.SqlClient.SqlParameter object at the specified index to a
        /// new value.
        /// </summary>
        protected override void
        SetParameter(int index, System.Data.Common.DbParameter value) {
            switch (_sqlServerType) {
                case SqlServerTypeEnum.SqlServer:
                    // The cast throws InvalidCastException for a DbParameter that is not a
                    // SqlParameter.
                    _sqlParamCollection[index] =
                        (System.Data.SqlClient.SqlParameter) value;
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the System.Data.SqlClient.SqlParameterCollection.
        /// </summary>
        public override object
        SyncRoot {
            get {
                switch (_sqlServerType) {
                    case SqlServerTypeEnum.SqlServer:
                        // Locking on this locks the inner collection's root, which is shared with
                        // any other holder of that inner collection.
                        return _sqlParamCollection.SyncRoot;
                    default:
                        throw new NotSupportedException();
                }
            }
        }
        #endregion
    }
}
