using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.Common.PluginService.Pop3Connector.Data.Schemas
{
	/// <summary>
	/// The POP3 mailboxes the connector collects from: one User row per mailbox, with its server,
	/// login, polling interval, deletion rule and the user (recipientID) the mails are handed to.
	/// </summary>
	[Serializable]
	public sealed class UserList : DataSet
	{
		private readonly UserDataTable _user;

		public UserList()
		{
			DataSetName = "UserList";
			_user = new UserDataTable();
			Tables.Add(_user);
		}

		// the list the connector's administration receives over IPC: its rows are read back into the typed table
		private UserList(SerializationInfo info, StreamingContext context)
			: this()
		{
			ReadXml(new System.IO.StringReader((string)info.GetValue("XmlDiffGram", typeof(string))), XmlReadMode.DiffGram);
		}

		/// <summary>
		/// The mailboxes.
		/// </summary>
		public UserDataTable User
		{
			get { return _user; }
		}

		#region UserDataTable
		/// <summary>
		/// The table of mailboxes, keyed by uniqueID.
		/// </summary>
		public sealed class UserDataTable : DataTable
		{
			public UserDataTable() : base("User")
			{
				DataColumn uniqueID = Columns.Add("uniqueID", typeof(Guid));
				Columns.Add("server", typeof(string));
				Columns.Add("port", typeof(UInt16));
				Columns.Add("username", typeof(string));
				Columns.Add("password", typeof(string));
				Columns.Add("useTLS", typeof(bool));
				Columns.Add("enabled", typeof(bool));
				Columns.Add("interval", typeof(UInt64));
				Columns.Add("lastRetrieval", typeof(DateTime));
				Columns.Add("deleteMessagesEnabled", typeof(bool));
				Columns.Add("deleteMessagesDays", typeof(SByte));
				Columns.Add("recipientID", typeof(Guid));
				Columns.Add("usergroupID", typeof(Guid));
				PrimaryKey = new DataColumn[] { uniqueID };
			}

			public UserRow AddUserRow(Guid uniqueID, string server, UInt16 port, string username, string password, bool useTLS, bool enabled,
				UInt64 interval, DateTime lastRetrieval, bool deleteMessagesEnabled, SByte deleteMessagesDays, Guid recipientID, Guid usergroupID)
			{
				UserRow row = (UserRow) NewRow();
				row.ItemArray = new object[] { uniqueID, server, port, username, password, useTLS, enabled, interval, lastRetrieval,
					deleteMessagesEnabled, deleteMessagesDays, recipientID, usergroupID };
				Rows.Add(row);
				return row;
			}

			/// <summary>
			/// Removes the mailbox from the table.
			/// </summary>
			public void RemoveUserRow(UserRow row)
			{
				Rows.Remove(row);
			}

			protected override Type GetRowType()
			{
				return typeof(UserRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new UserRow(builder);
			}

			protected override DataTable CreateInstance()
			{
				return new UserDataTable();
			}
		}
		#endregion

		#region UserRow
		/// <summary>
		/// One mailbox.
		/// </summary>
		public sealed class UserRow : DataRow
		{
			internal UserRow(DataRowBuilder builder) : base(builder)
			{
			}

			public Guid uniqueID
			{
				get { return (Guid) this["uniqueID"]; }
				set { this["uniqueID"] = value; }
			}

			public string server
			{
				get { return (string) this["server"]; }
				set { this["server"] = value; }
			}

			public UInt16 port
			{
				get { return (UInt16) this["port"]; }
				set { this["port"] = value; }
			}

			public string username
			{
				get { return (string) this["username"]; }
				set { this["username"] = value; }
			}

			public string password
			{
				get { return (string) this["password"]; }
				set { this["password"] = value; }
			}

			public bool useTLS
			{
				get { return (bool) this["useTLS"]; }
				set { this["useTLS"] = value; }
			}

			public bool enabled
			{
				get { return (bool) this["enabled"]; }
				set { this["enabled"] = value; }
			}

			/// <summary>
			/// Minutes between two collections of the mailbox.
			/// </summary>
			public UInt64 interval
			{
				get { return (UInt64) this["interval"]; }
				set { this["interval"] = value; }
			}

			public DateTime lastRetrieval
			{
				get { return (DateTime) this["lastRetrieval"]; }
				set { this["lastRetrieval"] = value; }
			}

			public bool deleteMessagesEnabled
			{
				get { return (bool) this["deleteMessagesEnabled"]; }
				set { this["deleteMessagesEnabled"] = value; }
			}

			public SByte deleteMessagesDays
			{
				get { return (SByte) this["deleteMessagesDays"]; }
				set { this["deleteMessagesDays"] = value; }
			}

			/// <summary>
			/// The plug-in user the collected mails are sent to.
			/// </summary>
			public Guid recipientID
			{
				get { return (Guid) this["recipientID"]; }
				set { this["recipientID"] = value; }
			}

			public Guid usergroupID
			{
				get { return (Guid) this["usergroupID"]; }
				set { this["usergroupID"] = value; }
			}
		}
		#endregion
	}
}
