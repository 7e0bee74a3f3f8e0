using System;
using System.Data;

namespace PellaLor.Common.PluginService.Pop3Connector.Data.Schemas
{
	/// <summary>
	/// The numbers of messages collected and deleted, per day, hour and mailbox.
	/// </summary>
	[Serializable]
	public sealed class StatisticsData : DataSet
	{
		private readonly StatisticsDataTable _statistics;

		public StatisticsData()
		{
			DataSetName = "StatisticsData";
			_statistics = new StatisticsDataTable();
			Tables.Add(_statistics);
		}

		public StatisticsDataTable Statistics
		{
			get { return _statistics; }
		}

		#region StatisticsDataTable
		public sealed class StatisticsDataTable : DataTable
		{
			public StatisticsDataTable() : base("Statistics")
			{
				Columns.Add("timeStamp", typeof(DateTime));
				Columns.Add("hour", typeof(byte));
				Columns.Add("uniqueID", typeof(string));
				Columns.Add("downloaded", typeof(int));
				Columns.Add("deleted", typeof(int));
			}

			public StatisticsRow AddStatisticsRow(DateTime timeStamp, byte hour, string uniqueID, int downloaded, int deleted)
			{
				StatisticsRow row = (StatisticsRow) NewRow();
				row.ItemArray = new object[] { timeStamp, hour, uniqueID, downloaded, deleted };
				Rows.Add(row);
				return row;
			}

			protected override Type GetRowType()
			{
				return typeof(StatisticsRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new StatisticsRow(builder);
			}

			protected override DataTable CreateInstance()
			{
				return new StatisticsDataTable();
			}
		}
		#endregion

		#region StatisticsRow
		public sealed class StatisticsRow : DataRow
		{
			internal StatisticsRow(DataRowBuilder builder) : base(builder)
			{
			}

			/// <summary>
			/// The day (midnight) the counts belong to.
			/// </summary>
			public DateTime timeStamp
			{
				get { return (DateTime) this["timeStamp"]; }
				set { this["timeStamp"] = value; }
			}

			public byte hour
			{
				get { return (byte) this["hour"]; }
				set { this["hour"] = value; }
			}

			public string uniqueID
			{
				get { return (string) this["uniqueID"]; }
				set { this["uniqueID"] = value; }
			}

			public int downloaded
			{
				get { return (int) this["downloaded"]; }
				set { this["downloaded"] = value; }
			}

			public int deleted
			{
				get { return (int) this["deleted"]; }
				set { this["deleted"] = value; }
			}
		}
		#endregion
	}
}
