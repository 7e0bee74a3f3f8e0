using System;
using System.Data;

namespace PellaLor.Common.PluginService.Pop3Connector.Data.Schemas
{
	/// <summary>
	/// The unique ids (UIDL) of the messages already collected from a mailbox, with the time each
	/// was collected.
	/// </summary>
	[Serializable]
	public sealed class UIDLList : DataSet
	{
		private readonly UIDLDataTable _uidl;

		public UIDLList()
		{
			DataSetName = "UIDLList";
			_uidl = new UIDLDataTable();
			Tables.Add(_uidl);
		}

		/// <summary>
		/// The collected messages.
		/// </summary>
		public UIDLDataTable UIDL
		{
			get { return _uidl; }
		}

		#region UIDLDataTable
		public sealed class UIDLDataTable : DataTable
		{
			public UIDLDataTable() : base("UIDL")
			{
				Columns.Add("uniqueID", typeof(Guid));
				Columns.Add("uidl", typeof(string));
				Columns.Add("createTime", typeof(DateTime));
			}

			public UIDLRow AddUIDLRow(Guid uniqueID, string uidl, DateTime createTime)
			{
				UIDLRow row = (UIDLRow) NewRow();
				row.ItemArray = new object[] { uniqueID, uidl, createTime };
				Rows.Add(row);
				return row;
			}

			protected override Type GetRowType()
			{
				return typeof(UIDLRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new UIDLRow(builder);
			}

			protected override DataTable CreateInstance()
			{
				return new UIDLDataTable();
			}
		}
		#endregion

		#region UIDLRow
		public sealed class UIDLRow : DataRow
		{
			internal UIDLRow(DataRowBuilder builder) : base(builder)
			{
			}

			/// <summary>
			/// The mailbox (User.uniqueID) the message was collected from.
			/// </summary>
			public Guid uniqueID
			{
				get { return (Guid) this["uniqueID"]; }
				set { this["uniqueID"] = value; }
			}

			public string uidl
			{
				get { return (string) this["uidl"]; }
				set { this["uidl"] = value; }
			}

			public DateTime createTime
			{
				get { return (DateTime) this["createTime"]; }
				set { this["createTime"] = value; }
			}
		}
		#endregion
	}
}
