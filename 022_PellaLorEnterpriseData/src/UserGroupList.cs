using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.Enterprise.Data
{
  /// <summary>
  /// The user groups of the older Enterprise line as the data providers store them (the UserGroup table of sem.dat): one
  /// UserGroup row per group with its ID, name, the domains and groups (';'-separated) whose mailboxes belong to it, and
  /// its suspended and deleted flags (0 or 1). The providers fill it in this column order and write it back by position.
  /// </summary>
  [Serializable]
  public class UserGroupList : DataSet
  {
    public UserGroupList()
    {
      DataSetName = "UserGroupList";
      Tables.Add(new UserGroupDataTable());
    }

    protected UserGroupList(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    public UserGroupDataTable UserGroup
    {
      get { return (UserGroupDataTable)Tables["UserGroup"]; }
    }

    [Serializable]
    public sealed class UserGroupDataTable : DataTable, System.Collections.IEnumerable
    {
      public UserGroupDataTable()
        : base("UserGroup")
      {
        Columns.Add("userGroupID", typeof(int));
        Columns.Add("name", typeof(string));
        Columns.Add("domains", typeof(string));
        Columns.Add("groups", typeof(string));
        Columns.Add("suspended", typeof(int));
        Columns.Add("deleted", typeof(int));
      }

      public UserGroupRow AddUserGroupRow(int userGroupID, string name, string domains, string groups, int suspended, int deleted)
      {
        UserGroupRow row = (UserGroupRow)NewRow();
        row.ItemArray = new object[] { userGroupID, name, domains, groups, suspended, deleted };
        Rows.Add(row);
        return row;
      }

      public System.Collections.IEnumerator GetEnumerator()
      {
        return Rows.GetEnumerator();
      }

      // the rows that match a filter, as the table's typed rows (the enterprise administration's user group dialog)
      public new UserGroupRow[] Select(string filterExpression)
      {
        DataRow[] rows = base.Select(filterExpression);
        UserGroupRow[] typed = new UserGroupRow[rows.Length];
        Array.Copy(rows, typed, rows.Length);
        return typed;
      }

      protected override Type GetRowType()
      {
        return typeof(UserGroupRow);
      }

      protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
      {
        return new UserGroupRow(builder);
      }
    }

    public sealed class UserGroupRow : DataRow
    {
      internal UserGroupRow(DataRowBuilder builder)
        : base(builder)
      {
      }

      public int userGroupID { get { return (int)this["userGroupID"]; } set { this["userGroupID"] = value; } }
      public string name { get { return (string)this["name"]; } set { this["name"] = value; } }
      public string domains { get { return (string)this["domains"]; } set { this["domains"] = value; } }
      public string groups { get { return (string)this["groups"]; } set { this["groups"] = value; } }
      public int suspended { get { return (int)this["suspended"]; } set { this["suspended"] = value; } }
      public int deleted { get { return (int)this["deleted"]; } set { this["deleted"] = value; } }
    }
  }
}
