using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.Common.Data.Schemas
{
    /// <summary>
    /// The mailboxes that processed, blocked and ignored the most mails in a period (the SMTP edition's historical
    /// statistics): row i of Mailbox holds the i-th mailbox of each of the three rankings (its ID, user name and total).
    /// </summary>
    [Serializable]
    public class TopMailboxStatistics : DataSet
    {
        public TopMailboxStatistics()
        {
            DataSetName = "TopMailboxStatistics";
            Tables.Add(new MailboxDataTable());
        }

        protected TopMailboxStatistics(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public MailboxDataTable Mailbox
        {
            get { return (MailboxDataTable)Tables["Mailbox"]; }
        }

        [Serializable]
        public sealed class MailboxDataTable : DataTable
        {
            public MailboxDataTable()
                : base("Mailbox")
            {
                foreach (string ranking in new string[] { "processing", "blocking", "ignoring" })
                {
                    Columns.Add(ranking + "UniqueID", typeof(Guid));
                    Columns.Add(ranking + "Username", typeof(string));
                    Columns.Add(ranking + "Total", typeof(ulong));
                }
            }

            public MailboxRow AddMailboxRow(Guid processingUniqueID, string processingUsername, ulong processingTotal,
                                            Guid blockingUniqueID, string blockingUsername, ulong blockingTotal,
                                            Guid ignoringUniqueID, string ignoringUsername, ulong ignoringTotal)
            {
                MailboxRow row = (MailboxRow)NewRow();
                row.ItemArray = new object[] { processingUniqueID, processingUsername, processingTotal, blockingUniqueID, blockingUsername, blockingTotal, ignoringUniqueID, ignoringUsername, ignoringTotal };
                Rows.Add(row);
                return row;
            }

            protected override Type GetRowType()
            {
                return typeof(MailboxRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new MailboxRow(builder);
            }
        }

        public sealed class MailboxRow : DataRow
        {
            internal MailboxRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public Guid processingUniqueID { get { return (Guid)this["processingUniqueID"]; } set { this["processingUniqueID"] = value; } }
            public string processingUsername { get { return (string)this["processingUsername"]; } set { this["processingUsername"] = value; } }
            public ulong processingTotal { get { return (ulong)this["processingTotal"]; } set { this["processingTotal"] = value; } }
            public Guid blockingUniqueID { get { return (Guid)this["blockingUniqueID"]; } set { this["blockingUniqueID"] = value; } }
            public string blockingUsername { get { return (string)this["blockingUsername"]; } set { this["blockingUsername"] = value; } }
            public ulong blockingTotal { get { return (ulong)this["blockingTotal"]; } set { this["blockingTotal"] = value; } }
            public Guid ignoringUniqueID { get { return (Guid)this["ignoringUniqueID"]; } set { this["ignoringUniqueID"] = value; } }
            public string ignoringUsername { get { return (string)this["ignoringUsername"]; } set { this["ignoringUsername"] = value; } }
            public ulong ignoringTotal { get { return (ulong)this["ignoringTotal"]; } set { this["ignoringTotal"] = value; } }
        }
    }
}
