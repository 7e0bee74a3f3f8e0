using System.Collections.Generic;

namespace PellaLor.Common.Data
{
    /// <summary>
    /// One table of a database structure resource: its columns with their SQL types, its indexes
    /// and the SQL that runs once after the table is created.
    /// </summary>
    public sealed class DatabaseTableSchema
    {
        private readonly string _name;
        private readonly string _initSql;
        private readonly List<KeyValuePair<string, string>> _columns = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string[]>> _indexes = new List<KeyValuePair<string, string[]>>();

        public DatabaseTableSchema(string name, string initSql)
        {
            _name = name;
            _initSql = initSql;
        }

        /// <summary>
        /// The name of the table.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// SQL that runs once after the table is created, or null.
        /// </summary>
        public string InitSql
        {
            get { return _initSql; }
        }

        /// <summary>
        /// The columns: name and SQL type (with its constraints), in table order.
        /// </summary>
        public List<KeyValuePair<string, string>> Columns
        {
            get { return _columns; }
        }

        /// <summary>
        /// The indexes: name and the names of the indexed columns.
        /// </summary>
        public List<KeyValuePair<string, string[]>> Indexes
        {
            get { return _indexes; }
        }

        /// <summary>
        /// The CREATE TABLE statement, followed by the CREATE INDEX statements.
        /// </summary>
        public string GetCreateSql()
        {
            List<string> columns = new List<string>(_columns.Count);
            foreach (KeyValuePair<string, string> column in _columns)
                columns.Add(column.Key + " " + column.Value);

            string sql = "CREATE TABLE " + _name + " (" + string.Join(", ", columns.ToArray()) + ");";
            foreach (KeyValuePair<string, string[]> index in _indexes)
                sql += " CREATE INDEX " + index.Key + " ON " + _name + " (" + string.Join(", ", index.Value) + ");";
            return sql;
        }
    }
}
