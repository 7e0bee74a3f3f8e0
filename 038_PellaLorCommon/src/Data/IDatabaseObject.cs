using System;
using System.Collections.Generic;

namespace PellaLor.Common.Data
{
    /// <summary>
    /// A database of the product (a data provider) that the database conversion can find,
    /// and whose content it can copy to the same logical database of another database type.
    /// </summary>
    public interface IDatabaseObject : IDisposable
    {
        /// <summary>
        /// Determines whether the database is used by the installed product.
        /// </summary>
        bool IsSupportedBySolution { get; }

        /// <summary>
        /// The name of the database that is the same for every database type, such as "Quarantine".
        /// </summary>
        string DatabaseLogicalName { get; }

        /// <summary>
        /// The database system the provider stores its data in.
        /// </summary>
        DatabaseTypeEnum DatabaseType { get; }

        /// <summary>
        /// Copies the content of this database to the destination database.
        /// </summary>
        /// <param name="destinationDb">The database to copy the content to.</param>
        /// <returns>True if the copy completed without errors.</returns>
        bool ConvertTo(IDatabaseObject destinationDb);

        /// <summary>
        /// Fills a table with records read from a source database.
        /// </summary>
        /// <param name="sourceDbType">The database type of the source database.</param>
        /// <param name="tableName">The logical name of the table to fill.</param>
        /// <param name="columnNames">The names of the columns, in the order of the values of each row.</param>
        /// <param name="rows">The rows to write.</param>
        /// <param name="iterationStatus">How many times the table has been filled in this conversion.</param>
        /// <returns>True if all rows were written.</returns>
        bool SetRecords(DatabaseTypeEnum sourceDbType, string tableName, List<string> columnNames, List<object[]> rows, DatabaseConversionIterationEnum iterationStatus);
    }
}
