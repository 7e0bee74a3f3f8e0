using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.Enterprise.Data
{
  /// <summary>
  /// The Active Directory groups the engine's administration hands the administration site (IAdminInteraction's
  /// GetActiveDirectoryGroups/SetActiveDirectoryGroups): a data set of the tables the engine fills.
  /// </summary>
  [Serializable]
  public class ADGroupList : DataSet
  {
    public ADGroupList()
    {
      DataSetName = "ADGroupList";
      Tables.Add(new GroupDataTable());
    }

    // the Group table that the older administration site reads (the enterprise web controls' SecurePage, AdministrationSecurity):
    // one row per Active Directory group, the groups whose members may administer the installation
    public GroupDataTable Group
    {
      get { return (GroupDataTable)Tables["Group"]; }
    }

    [Serializable]
    public class GroupDataTable : DataTable
    {
      public GroupDataTable() : base("Group")
      {
        Columns.Add("UID", typeof(string));
        Columns.Add("Name", typeof(string));
        Columns.Add("AdministrationAccess", typeof(bool));
        Columns.Add("AllwaysAllow", typeof(bool));
      }

      protected GroupDataTable(SerializationInfo info, StreamingContext context) : base(info, context)
      {
      }

      protected override Type GetRowType()
      {
        return typeof(GroupRow);
      }

      protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
      {
        return new GroupRow(builder);
      }
    }

    public class GroupRow : DataRow
    {
      internal GroupRow(DataRowBuilder builder) : base(builder)
      {
      }

      public string UID { get { return (string)this["UID"]; } set { this["UID"] = value; } }
      public string Name { get { return (string)this["Name"]; } set { this["Name"] = value; } }
      public bool AdministrationAccess { get { return (bool)this["AdministrationAccess"]; } set { this["AdministrationAccess"] = value; } }
      public bool AllwaysAllow { get { return (bool)this["AllwaysAllow"]; } set { this["AllwaysAllow"] = value; } }
    }

    /// <summary>Read back into the typed table, whose rows the site casts to GroupRow (the data set travels as its diffgram).</summary>
    protected ADGroupList(SerializationInfo info, StreamingContext context)
      : this()
    {
      ReadXml(new System.IO.StringReader((string)info.GetValue("XmlDiffGram", typeof(string))), XmlReadMode.DiffGram);
    }
  }
}
