using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.Enterprise.Data.SQLite
{
  /// <summary>
  /// The scripts that bring sem.dat's data up to a version, as the provider reads them from its DBData.xml: one query
  /// row per script with the version it brings the database to, its order within that version and its SQL.
  /// </summary>
  [Serializable]
  public class DBData : DataSet
  {
    public DBData()
    {
      DataSetName = "DBData";
      DataTable query = new DataTable("query");
      query.Columns.Add("version", typeof(string)).ColumnMapping = MappingType.Attribute;
      query.Columns.Add("order", typeof(int)).ColumnMapping = MappingType.Attribute;
      query.Columns.Add("sql", typeof(string)).ColumnMapping = MappingType.SimpleContent;
      Tables.Add(query);
    }

    protected DBData(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    public DataTable query
    {
      get { return Tables["query"]; }
    }
  }
}
