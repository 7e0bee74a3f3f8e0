using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.Common.Plugin.v1.Notifications
{
    /// <summary>
    /// Who gets which notification mails of the SMTP edition's notification manager: one Notification row per
    /// address and user group, its notification types (the notification type flags) combined in notificationType.
    /// </summary>
    [Serializable]
    public class NotificationList : DataSet
    {
        public NotificationList()
        {
            DataSetName = "NotificationList";
            Tables.Add(new NotificationDataTable());
        }

        protected NotificationList(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public NotificationDataTable Notification
        {
            get { return (NotificationDataTable)Tables["Notification"]; }
        }

        [Serializable]
        public sealed class NotificationDataTable : DataTable
        {
            public NotificationDataTable()
                : base("Notification")
            {
                Columns.Add("notificationID", typeof(Guid));
                Columns.Add("emailAddress", typeof(string));
                Columns.Add("notificationType", typeof(ushort));
                Columns.Add("usergroupID", typeof(Guid));
            }

            public NotificationRow AddNotificationRow(Guid notificationID, string emailAddress, ushort notificationType, Guid usergroupID)
            {
                NotificationRow row = (NotificationRow)NewRow();
                row.ItemArray = new object[] { notificationID, emailAddress, notificationType, usergroupID };
                Rows.Add(row);
                return row;
            }

            protected override Type GetRowType()
            {
                return typeof(NotificationRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new NotificationRow(builder);
            }
        }

        public sealed class NotificationRow : DataRow
        {
            internal NotificationRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public Guid notificationID { get { return (Guid)this["notificationID"]; } set { this["notificationID"] = value; } }
            public string emailAddress { get { return (string)this["emailAddress"]; } set { this["emailAddress"] = value; } }
            public ushort notificationType { get { return (ushort)this["notificationType"]; } set { this["notificationType"] = value; } }
            public Guid usergroupID { get { return (Guid)this["usergroupID"]; } set { this["usergroupID"] = value; } }
            // the name the SMTP site's notification grid gives the notification's ID
            public Guid uniqueID { get { return notificationID; } }
        }
    }
}
