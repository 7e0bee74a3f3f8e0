/*
 * Runs SQL through an ADO.NET provider looked up by its invariant name. Each method creates and
 * opens a new connection, begins a transaction, and runs one command, or one per parameter set in
 * Set. It commits only after the command succeeds, then returns mapped rows, a converted scalar, a
 * raw scalar, an affected-row count or nothing. All methods store their connection in the one
 * static field, and the using block disposes it when the call ends.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Collections;
using System.Data.SQLite;

namespace DalveNia
{
    public static class Connection
    {
        /// <summary>
        /// Holds only the connection of the call in progress. Each method overwrites it, and after
        /// a method returns it refers to a disposed connection.
        /// </summary>
        private static DbConnection databaseConnection;

        /// <summary>
        /// Builds one TDomain per row by calling, through Activator.CreateInstance, a TDomain
        /// constructor that takes the reader and reads the current row. A query with no rows yields
        /// an empty list. A missing constructor throws before the commit is reached.
        /// </summary>
        public static List<TDomain> Get<TDomain>(string providerInvariantName,
            string connectionString, string commandText)
            where TDomain : DomainBase
        {
            List<TDomain> domains = new List<TDomain>();
            DbProviderFactory factory;
            // DbProviderFactories.GetFactory throws if no provider is registered under this
            // invariant name, so nothing is opened.
            factory = DbProviderFactories.GetFactory(providerInvariantName);
            using (databaseConnection = factory.CreateConnection())
            {
                databaseConnection.ConnectionString = connectionString;
                databaseConnection.Open();
                // A command on a connection with a pending transaction must be enlisted in it,
                // which is why each command's Transaction property is set before it executes.
                using (DbTransaction transaction = databaseConnection.BeginTransaction())
                {
                    using (DbCommand command = databaseConnection.CreateCommand())
                    {
                        command.CommandText = commandText;
                        command.Transaction = transaction;
                        // The reader is closed by its using block before Commit runs, so the
                        // connection has no open reader when the transaction ends.
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                                domains.Add((TDomain)Activator.CreateInstance(typeof(TDomain), reader));
                        }
                    }
                    // Commit is reached only if everything above succeeded. If an exception skips
                    // it, disposing the uncommitted transaction rolls it back.
                    transaction.Commit();
                }
            }
            return domains;
        }

        /// <summary>
        /// Primitive T is unboxed directly, so the boxed type must match T exactly. For example,
        /// SQLite returns COUNT(*) as a long: Get&lt;long&gt; succeeds, while Get&lt;int&gt; throws
        /// InvalidCastException. A non-primitive struct such as decimal is instead built with a
        /// constructor whose single parameter accepts the returned value.
        /// </summary>
        public static T Get<T>(string providerInvariantName,
            string connectionString, string commandText, SQLiteParameter[] parameters)
            where T : struct
        {
            // If the query returns no row or a null value, the caller gets default(T).
            T result = new T();
            DbProviderFactory factory;
            factory = DbProviderFactories.GetFactory(providerInvariantName);

            using (databaseConnection = factory.CreateConnection())
            {
                databaseConnection.ConnectionString = connectionString;
                databaseConnection.Open();
                using (DbTransaction transaction = databaseConnection.BeginTransaction())
                {
                    using (DbCommand command = databaseConnection.CreateCommand())
                    {
                        command.Parameters.Clear();
                        // A null array is allowed; the command then runs without parameters.
                        if (parameters != null)
                            command.Parameters.AddRange(parameters);
                        command.CommandText = commandText;
                        command.Transaction = transaction;

                        // ExecuteScalar gives the first column of the first row. It returns null
                        // when there are no rows and DBNull.Value when that column is SQL NULL.
                        object returnedObj = command.ExecuteScalar();
                        if (returnedObj != null && returnedObj != DBNull.Value)
                        {
                            Type type = typeof(T);
                            if (type.IsPrimitive)
                                result = (T)returnedObj;
                            else
                                result = (T)Activator.CreateInstance(type, returnedObj);
                        }
                    }
                    transaction.Commit();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns ExecuteScalar's value unconverted, so callers must tell apart null (no row) from
        /// DBNull.Value (a NULL column) themselves.
        /// </summary>
        public static object GetObject(string providerInvariantName,
            string connectionString, string commandText, SQLiteParameter[] parameters)
        {
            object result = null;
            DbProviderFactory factory;
            factory = DbProviderFactories.GetFactory(providerInvariantName);

            using (databaseConnection = factory.CreateConnection())
            {
                databaseConnection.ConnectionString = connectionString;
                databaseConnection.Open();
                using (DbTransaction transaction = databaseConnection.BeginTransaction())
                {
                    using (DbCommand command = databaseConnection.CreateCommand())
                    {
                        command.Parameters.Clear();
                        if (parameters != null)
                            command.Parameters.AddRange(parameters);
                        command.CommandText = commandText;
                        command.Transaction = transaction;

                        result = command.ExecuteScalar();
                    }
                    transaction.Commit();
                }
            }
            return result;
        }

        /// <summary>
        /// Takes no parameters. The scalar is parsed from its text, so a long 42 becomes "42" and
        /// then 42. A value of 3.5 makes int.Parse throw FormatException, and a value beyond the
        /// int range throws OverflowException.
        /// </summary>
        public static int Get(string providerInvariantName,
            string connectionString, string commandText)
        {
            // If the query returns no row or a null value, the caller gets 1 rather than 0. Any other scalar is
            // turned into text and then parsed as an int.
            int result = 1;
            DbProviderFactory factory;
            factory = DbProviderFactories.GetFactory(providerInvariantName);

            using (databaseConnection = factory.CreateConnection())
            {
                databaseConnection.ConnectionString = connectionString;
                databaseConnection.Open();
                using (DbTransaction transaction = databaseConnection.BeginTransaction())
                {
                    using (DbCommand command = databaseConnection.CreateCommand())
                    {
                        command.Parameters.Clear();
                        command.CommandText = commandText;
                        command.Transaction = transaction;

                        object returnedObj = command.ExecuteScalar();
                        if (returnedObj != null && returnedObj != DBNull.Value)
                            result = int.Parse(returnedObj.ToString());
                    }
                    transaction.Commit();
                }
            }
            return result;
        }

        /// <summary>
        /// Runs a statement that returns no rows and reports ExecuteNonQuery's count of affected
        /// rows from the provider.
        /// </summary>
        internal static int Clear(string providerInvariantName,
            string connectionString, string commandText)
        {
            int result;
            DbProviderFactory factory;
            factory = DbProviderFactories.GetFactory(providerInvariantName);

            using (databaseConnection = factory.CreateConnection())
            {
                databaseConnection.ConnectionString = connectionString;
                databaseConnection.Open();
                using (DbTransaction transaction = databaseConnection.BeginTransaction())
                {
                    using (DbCommand command = databaseConnection.CreateCommand())
                    {
                        command.CommandText = commandText;
                        command.Transaction = transaction;

                        result = command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
            return result;
        }

        /// <summary>
        /// Executes the same command text once per parameter array, all inside one transaction.
        /// Either every execution commits, or, if any throws, none do. An empty sequence just
        /// commits an empty transaction.
        /// </summary>
        internal static void Set(string providerInvariantName,
            string connectionString, string commandText,
            IEnumerable<SQLiteParameter[]> parameters)
        {
            DbProviderFactory factory;
            factory = DbProviderFactories.GetFactory(providerInvariantName);

            using (databaseConnection = factory.CreateConnection())
            {
                databaseConnection.ConnectionString = connectionString;
                databaseConnection.Open();
                using (DbTransaction transaction = databaseConnection.BeginTransaction())
                {
                    using (DbCommand command = databaseConnection.CreateCommand())
                    {
                        command.CommandText = commandText;

                        foreach (SQLiteParameter[] value in parameters)
                        {
                            // Clearing before each AddRange stops earlier sets from piling up on
                            // the reused command. Without it, the second pass would carry both its
                            // own parameters and the first pass's.
                            command.Parameters.Clear();
                            command.Parameters.AddRange(value);
                            command.Transaction = transaction;

                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
        }
    }
}
