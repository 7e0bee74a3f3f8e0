using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace PellaLor.Common.Data
{
    /// <summary>
    /// The structure (DBStructure.xml) and the initial data (DBData.xml) of a database, read from
    /// the embedded resources of an assembly. A data provider creates its missing tables from the
    /// structure and runs the data queries once after it created them.
    /// </summary>
    /// <remarks>
    /// DBStructure.xml:
    /// <code>
    /// &lt;DBStructure&gt;
    ///   &lt;TableSchema name="Configuration" initSQL="optional SQL"&gt;
    ///     &lt;column name="regkey" type="TEXT NOT NULL" /&gt;
    ///     &lt;index name="IX_Configuration"&gt;&lt;idxcolumn name="regkey" /&gt;&lt;/index&gt;
    ///   &lt;/TableSchema&gt;
    /// &lt;/DBStructure&gt;
    /// </code>
    /// DBData.xml: <c>&lt;DBData&gt;&lt;query order="1" sql="INSERT ..." /&gt;&lt;/DBData&gt;</c>,
    /// run in the order given.
    /// </remarks>
    public sealed class DatabaseResource
    {
        private readonly List<DatabaseTableSchema> _tables = new List<DatabaseTableSchema>();
        private readonly List<string> _queries = new List<string>();

        /// <summary>
        /// Reads the structure and data resources of the assembly.
        /// </summary>
        /// <param name="structureResource">The name of the embedded structure resource.</param>
        /// <param name="dataResource">The name of the embedded data resource; it may be missing.</param>
        /// <param name="assembly">The assembly that embeds them.</param>
        public DatabaseResource(string structureResource, string dataResource, Assembly assembly)
        {
            XmlDocument structure = LoadResource(assembly, structureResource);
            if (structure == null)
                throw new FileNotFoundException("Database structure resource not found", structureResource);

            foreach (XmlElement tableElement in structure.DocumentElement.SelectNodes("TableSchema"))
            {
                DatabaseTableSchema table = new DatabaseTableSchema(tableElement.GetAttribute("name"),
                    tableElement.HasAttribute("initSQL") ? tableElement.GetAttribute("initSQL") : null);
                foreach (XmlElement columnElement in tableElement.SelectNodes("column"))
                    table.Columns.Add(new KeyValuePair<string, string>(columnElement.GetAttribute("name"), columnElement.GetAttribute("type")));
                foreach (XmlElement indexElement in tableElement.SelectNodes("index"))
                {
                    List<string> indexColumns = new List<string>();
                    foreach (XmlElement indexColumnElement in indexElement.SelectNodes("idxcolumn"))
                        indexColumns.Add(indexColumnElement.GetAttribute("name"));
                    table.Indexes.Add(new KeyValuePair<string, string[]>(indexElement.GetAttribute("name"), indexColumns.ToArray()));
                }
                _tables.Add(table);
            }

            XmlDocument data = LoadResource(assembly, dataResource);
            if (data != null)
            {
                List<KeyValuePair<int, string>> queries = new List<KeyValuePair<int, string>>();
                foreach (XmlElement queryElement in data.DocumentElement.SelectNodes("query"))
                    queries.Add(new KeyValuePair<int, string>(Convert.ToInt32(queryElement.GetAttribute("order")), queryElement.GetAttribute("sql")));
                // OrderBy is stable, so queries of the same order keep their file order.
                foreach (KeyValuePair<int, string> query in queries.OrderBy(q => q.Key))
                    _queries.Add(query.Value);
            }
        }

        /// <summary>
        /// The tables of the structure.
        /// </summary>
        public List<DatabaseTableSchema> Tables
        {
            get { return _tables; }
        }

        /// <summary>
        /// The data queries, in the order they run.
        /// </summary>
        public List<string> Queries
        {
            get { return _queries; }
        }

        private static XmlDocument LoadResource(Assembly assembly, string resourceName)
        {
            if (resourceName == null)
                return null;
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    return null;
                XmlDocument document = new XmlDocument();
                // The embedded XML pulls in no external entities.
                document.XmlResolver = null;
                document.Load(stream);
                return document;
            }
        }
    }
}
