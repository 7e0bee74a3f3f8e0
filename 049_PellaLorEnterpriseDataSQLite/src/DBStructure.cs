using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.Enterprise.Data.SQLite
{
  /// <summary>
  /// The structure sem.dat must have, as the provider reads it from its DBStructure.xml: one TableSchema row per table
  /// (its name and the SQL that fills a new one), with its columns (name and type) and its indexes and their columns,
  /// nested in the XML as the rows are in the relations.
  /// </summary>
  [Serializable]
  public class DBStructure : DataSet
  {
    public DBStructure()
    {
      DataSetName = "DBStructure";
      TableSchemaDataTable tables = new TableSchemaDataTable();
      columnDataTable columns = new columnDataTable();
      indexDataTable indexes = new indexDataTable();
      idxcolumnDataTable indexColumns = new idxcolumnDataTable();
      Tables.Add(tables);
      Tables.Add(columns);
      Tables.Add(indexes);
      Tables.Add(indexColumns);
      Relations.Add(new DataRelation("TableSchema_column", tables.Columns["TableSchema_Id"], columns.Columns["TableSchema_Id"]) { Nested = true });
      Relations.Add(new DataRelation("TableSchema_index", tables.Columns["TableSchema_Id"], indexes.Columns["TableSchema_Id"]) { Nested = true });
      Relations.Add(new DataRelation("index_idxcolumn", indexes.Columns["index_Id"], indexColumns.Columns["index_Id"]) { Nested = true });
    }

    protected DBStructure(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    public TableSchemaDataTable TableSchema
    {
      get { return (TableSchemaDataTable)Tables["TableSchema"]; }
    }

    /// <summary>A column named in the XML as an attribute of its element.</summary>
    private static void AddAttribute(DataTable table, string name, Type type)
    {
      table.Columns.Add(name, type).ColumnMapping = MappingType.Attribute;
    }

    /// <summary>The key of a row, which only the relations use.</summary>
    private static void AddKey(DataTable table, string name, bool autoIncrement)
    {
      DataColumn column = table.Columns.Add(name, typeof(int));
      column.ColumnMapping = MappingType.Hidden;
      column.AutoIncrement = autoIncrement;
    }

    [Serializable]
    public sealed class TableSchemaDataTable : DataTable, System.Collections.IEnumerable
    {
      public TableSchemaDataTable()
        : base("TableSchema")
      {
        AddKey(this, "TableSchema_Id", true);
        AddAttribute(this, "name", typeof(string));
        AddAttribute(this, "initSQL", typeof(string));
        PrimaryKey = new DataColumn[] { Columns["TableSchema_Id"] };
      }

      public System.Collections.IEnumerator GetEnumerator()
      {
        return Rows.GetEnumerator();
      }

      protected override Type GetRowType()
      {
        return typeof(TableSchemaRow);
      }

      protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
      {
        return new TableSchemaRow(builder);
      }
    }

    public sealed class TableSchemaRow : DataRow
    {
      internal TableSchemaRow(DataRowBuilder builder)
        : base(builder)
      {
      }

      public string name { get { return (string)this["name"]; } set { this["name"] = value; } }
      public string initSQL { get { return (string)this["initSQL"]; } set { this["initSQL"] = value; } }

      public bool IsinitSQLNull()
      {
        return IsNull("initSQL");
      }

      public columnRow[] GetcolumnRows()
      {
        return (columnRow[])GetChildRows("TableSchema_column");
      }

      public indexRow[] GetindexRows()
      {
        return (indexRow[])GetChildRows("TableSchema_index");
      }
    }

    [Serializable]
    public sealed class columnDataTable : DataTable
    {
      public columnDataTable()
        : base("column")
      {
        AddAttribute(this, "name", typeof(string));
        AddAttribute(this, "type", typeof(string));
        AddKey(this, "TableSchema_Id", false);
      }

      protected override Type GetRowType()
      {
        return typeof(columnRow);
      }

      protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
      {
        return new columnRow(builder);
      }
    }

    public sealed class columnRow : DataRow
    {
      internal columnRow(DataRowBuilder builder)
        : base(builder)
      {
      }

      public string name { get { return (string)this["name"]; } set { this["name"] = value; } }
      public string type { get { return (string)this["type"]; } set { this["type"] = value; } }
    }

    [Serializable]
    public sealed class indexDataTable : DataTable
    {
      public indexDataTable()
        : base("index")
      {
        AddKey(this, "index_Id", true);
        AddAttribute(this, "name", typeof(string));
        AddKey(this, "TableSchema_Id", false);
        PrimaryKey = new DataColumn[] { Columns["index_Id"] };
      }

      protected override Type GetRowType()
      {
        return typeof(indexRow);
      }

      protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
      {
        return new indexRow(builder);
      }
    }

    public sealed class indexRow : DataRow
    {
      internal indexRow(DataRowBuilder builder)
        : base(builder)
      {
      }

      public string name { get { return (string)this["name"]; } set { this["name"] = value; } }

      public idxcolumnRow[] GetidxcolumnRows()
      {
        return (idxcolumnRow[])GetChildRows("index_idxcolumn");
      }
    }

    [Serializable]
    public sealed class idxcolumnDataTable : DataTable
    {
      public idxcolumnDataTable()
        : base("idxcolumn")
      {
        AddAttribute(this, "name", typeof(string));
        AddKey(this, "index_Id", false);
      }

      protected override Type GetRowType()
      {
        return typeof(idxcolumnRow);
      }

      protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
      {
        return new idxcolumnRow(builder);
      }
    }

    public sealed class idxcolumnRow : DataRow
    {
      internal idxcolumnRow(DataRowBuilder builder)
        : base(builder)
      {
      }

      public string name { get { return (string)this["name"]; } set { this["name"] = value; } }
    }
  }
}
