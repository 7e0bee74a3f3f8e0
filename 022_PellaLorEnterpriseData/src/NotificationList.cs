using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.Enterprise.Data
{
  /// <summary>
  /// The notification settings the engine's administration hands the administration site (IAdminInteraction's
  /// GetNotificationSettings/SetNotificationSettings): a data set of the tables the engine fills.
  /// </summary>
  [Serializable]
  public class NotificationList : DataSet
  {
    public NotificationList()
    {
      DataSetName = "NotificationList";
      Tables.Add(new NotificationEntityDataTable());
    }

    // the NotificationEntity table that the older administration site's notification grid (its
    // DataGridNotifications) shows and hands back: per address of a user group, the notices it receives
    public NotificationEntityDataTable NotificationEntity
    {
      get { return (NotificationEntityDataTable)Tables["NotificationEntity"]; }
    }

    [Serializable]
    public class NotificationEntityDataTable : DataTable
    {
      public NotificationEntityDataTable() : base("NotificationEntity")
      {
        Columns.Add("email", typeof(string));
        Columns.Add("statDaily", typeof(bool));
        Columns.Add("statWeekly", typeof(bool));
        Columns.Add("statMonthly", typeof(bool));
        Columns.Add("updateAvailable", typeof(bool));
        Columns.Add("exceptionInfo", typeof(bool));
        Columns.Add("newsInfo", typeof(bool));
        Columns.Add("userGroupID", typeof(int));
      }

      protected NotificationEntityDataTable(SerializationInfo info, StreamingContext context) : base(info, context)
      {
      }

      public NotificationEntityRow AddNotificationEntityRow(string email, bool statDaily, bool statWeekly, bool statMonthly,
        bool updateAvailable, bool exceptionInfo, bool newsInfo, int userGroupID)
      {
        return (NotificationEntityRow)Rows.Add(email, statDaily, statWeekly, statMonthly, updateAvailable, exceptionInfo, newsInfo, userGroupID);
      }

      protected override Type GetRowType()
      {
        return typeof(NotificationEntityRow);
      }

      protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
      {
        return new NotificationEntityRow(builder);
      }
    }

    public class NotificationEntityRow : DataRow
    {
      internal NotificationEntityRow(DataRowBuilder builder) : base(builder)
      {
      }

      public int userGroupID { get { return (int)this["userGroupID"]; } }
    }

    protected NotificationList(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
}
