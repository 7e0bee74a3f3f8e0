using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.Enterprise.Data
{
  /// <summary>
  /// The mailbox users of the engine's user directory as the administration lists them (Administration.GetUserList): one
  /// User row per included user with its unique ID, names, mailbox address, protection flags, SMTP addresses
  /// (';'-terminated), address-list visibility, user and mailbox types, user group and account state.
  /// </summary>
  [Serializable]
  public class UserList : DataSet
  {
    public UserList()
    {
      DataSetName = "UserList";
      Tables.Add(new UserDataTable());
    }

    protected UserList(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    public UserDataTable User
    {
      get { return (UserDataTable)Tables["User"]; }
    }

    [Serializable]
    public sealed class UserDataTable : DataTable
    {
      public UserDataTable()
        : base("User")
      {
        Columns.Add("UID", typeof(string));
        Columns.Add("Username", typeof(string));
        Columns.Add("Fullname", typeof(string));
        Columns.Add("Email", typeof(string));
        Columns.Add("FilterEnabled", typeof(bool));
        Columns.Add("ToolbarEnabled", typeof(bool));
        Columns.Add("AntivirusEnabled", typeof(bool));
        Columns.Add("SMTPAddresses", typeof(string));
        Columns.Add("HideFromAddressList", typeof(bool));
        Columns.Add("UserType", typeof(long));
        Columns.Add("MailboxType", typeof(long));
        Columns.Add("UserGroupID", typeof(long));
        Columns.Add("AccountDisabled", typeof(bool));
        // the names the enterprise administration's mailbox grid and user dialogs read the address-list visibility and the
        // mailbox address under
        Columns.Add("IsHidden", typeof(bool), "HideFromAddressList");
        Columns.Add("PrimaryEmail", typeof(string), "Email");
      }

      public UserRow AddUserRow(string uid, string username, string fullname, string email, bool filterEnabled, bool toolbarEnabled, bool antivirusEnabled, string smtpAddresses, bool hideFromAddressList, long userType, long mailboxType, long userGroupID, bool accountDisabled)
      {
        UserRow row = (UserRow)NewRow();
        row.ItemArray = new object[] { uid, username, fullname, email, filterEnabled, toolbarEnabled, antivirusEnabled, smtpAddresses, hideFromAddressList, userType, mailboxType, userGroupID, accountDisabled };
        Rows.Add(row);
        return row;
      }

      // the rows that match a filter, as the table's typed rows (the enterprise administration's user group dialog)
      public new UserRow[] Select(string filterExpression)
      {
        DataRow[] rows = base.Select(filterExpression);
        UserRow[] typed = new UserRow[rows.Length];
        Array.Copy(rows, typed, rows.Length);
        return typed;
      }

      protected override Type GetRowType()
      {
        return typeof(UserRow);
      }

      protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
      {
        return new UserRow(builder);
      }
    }

    public sealed class UserRow : DataRow
    {
      internal UserRow(DataRowBuilder builder)
        : base(builder)
      {
      }

      public string UID { get { return (string)this["UID"]; } set { this["UID"] = value; } }
      public string Username { get { return (string)this["Username"]; } set { this["Username"] = value; } }
      public string Fullname { get { return (string)this["Fullname"]; } set { this["Fullname"] = value; } }
      public string Email { get { return (string)this["Email"]; } set { this["Email"] = value; } }
      public bool FilterEnabled { get { return (bool)this["FilterEnabled"]; } set { this["FilterEnabled"] = value; } }
      public bool ToolbarEnabled { get { return (bool)this["ToolbarEnabled"]; } set { this["ToolbarEnabled"] = value; } }
      public bool AntivirusEnabled { get { return (bool)this["AntivirusEnabled"]; } set { this["AntivirusEnabled"] = value; } }
      public string SMTPAddresses { get { return (string)this["SMTPAddresses"]; } set { this["SMTPAddresses"] = value; } }
      public bool HideFromAddressList { get { return (bool)this["HideFromAddressList"]; } set { this["HideFromAddressList"] = value; } }
      public long UserType { get { return (long)this["UserType"]; } set { this["UserType"] = value; } }
      public long MailboxType { get { return (long)this["MailboxType"]; } set { this["MailboxType"] = value; } }
      public long UserGroupID { get { return (long)this["UserGroupID"]; } set { this["UserGroupID"] = value; } }
      public bool AccountDisabled { get { return (bool)this["AccountDisabled"]; } set { this["AccountDisabled"] = value; } }
    }
  }
}
