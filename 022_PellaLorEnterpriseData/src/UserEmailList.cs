using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.Enterprise.Data
{
  /// <summary>
  /// The mails in a mailbox's PellaLor folder as the mail server connector lists them (GetPellaLorFolderEmailList): one
  /// Email row per mail with its permanent URL, attachment flag, sender, subject, received date and the owner's unique ID.
  /// </summary>
  [Serializable]
  public class UserEmailList : DataSet
  {
    public UserEmailList()
    {
      DataSetName = "UserEmailList";
      Tables.Add(new EmailDataTable());
    }

    protected UserEmailList(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    public EmailDataTable Email
    {
      get { return (EmailDataTable)Tables["Email"]; }
    }

    [Serializable]
    public sealed class EmailDataTable : DataTable
    {
      public EmailDataTable()
        : base("Email")
      {
        Columns.Add("PermanentURL", typeof(string));
        Columns.Add("HasAttachment", typeof(bool));
        Columns.Add("Sender", typeof(string));
        Columns.Add("Subject", typeof(string));
        Columns.Add("DateReceived", typeof(string));
        Columns.Add("UID", typeof(string));
      }

      public DataRow AddEmailRow(string permanentURL, bool hasAttachment, string sender, string subject, string dateReceived, string uid)
      {
        return Rows.Add(permanentURL, hasAttachment, sender, subject, dateReceived, uid);
      }
    }
  }
}
