using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.Common.Data.Schemas
{
    /// <summary>
    /// The mails each filter processed, blocked and ignored (and the users blocked and unblocked) per period (the SMTP
    /// edition's historical statistics), one StatisticsData row per time stamp, filter and user group: the table the
    /// statistics list controls read (TimeStamp, Processed, Blocked, Ignored, UsergroupID).
    /// </summary>
    [Serializable]
    public class PeriodStatistics : DataSet
    {
        public PeriodStatistics()
        {
            DataSetName = "PeriodStatistics";
            Tables.Add(new StatisticsDataDataTable());
        }

        protected PeriodStatistics(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public StatisticsDataDataTable StatisticsData
        {
            get { return (StatisticsDataDataTable)Tables["StatisticsData"]; }
        }

        [Serializable]
        public sealed class StatisticsDataDataTable : DataTable
        {
            public StatisticsDataDataTable()
                : base("StatisticsData")
            {
                Columns.Add("TimeStamp", typeof(DateTime));
                Columns.Add("FilterGUID", typeof(Guid));
                Columns.Add("Processed", typeof(ulong));
                Columns.Add("Blocked", typeof(ulong));
                Columns.Add("Ignored", typeof(ulong));
                Columns.Add("UserBlocked", typeof(ulong));
                Columns.Add("UserUnblocked", typeof(ulong));
                Columns.Add("UsergroupID", typeof(Guid));
            }

            public StatisticsDataRow AddStatisticsDataRow(DateTime timeStamp, Guid filterGUID, ulong processed, ulong blocked, ulong ignored, ulong userBlocked, ulong userUnblocked, Guid usergroupID)
            {
                StatisticsDataRow row = (StatisticsDataRow)NewRow();
                row.ItemArray = new object[] { timeStamp, filterGUID, processed, blocked, ignored, userBlocked, userUnblocked, usergroupID };
                Rows.Add(row);
                return row;
            }

            protected override Type GetRowType()
            {
                return typeof(StatisticsDataRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new StatisticsDataRow(builder);
            }
        }

        public sealed class StatisticsDataRow : DataRow
        {
            internal StatisticsDataRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public DateTime TimeStamp { get { return (DateTime)this["TimeStamp"]; } set { this["TimeStamp"] = value; } }
            public Guid FilterGUID { get { return (Guid)this["FilterGUID"]; } set { this["FilterGUID"] = value; } }
            public ulong Processed { get { return (ulong)this["Processed"]; } set { this["Processed"] = value; } }
            public ulong Blocked { get { return (ulong)this["Blocked"]; } set { this["Blocked"] = value; } }
            public ulong Ignored { get { return (ulong)this["Ignored"]; } set { this["Ignored"] = value; } }
            public ulong UserBlocked { get { return (ulong)this["UserBlocked"]; } set { this["UserBlocked"] = value; } }
            public ulong UserUnblocked { get { return (ulong)this["UserUnblocked"]; } set { this["UserUnblocked"] = value; } }
            public Guid UsergroupID { get { return (Guid)this["UsergroupID"]; } set { this["UsergroupID"] = value; } }
        }
    }
}
