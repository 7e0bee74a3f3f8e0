using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.Common.Data.Schemas
{
    /// <summary>
    /// The configuration of a grid of servers (DistributedConfiguration.xml): the server that carries the messages of
    /// the grid (Server, one row: its ID, address, port, the transport handler's type name, whether the messages are
    /// compressed, whether it is enabled, its name) and the members of the grid (Client: ID, enabled, name).
    /// </summary>
    [Serializable]
    public class DistributedServerConfiguration : DataSet
    {
        public DistributedServerConfiguration()
        {
            DataSetName = "DistributedServerConfiguration";
            Tables.Add(new ServerDataTable());
            Tables.Add(new ClientDataTable());
        }

        protected DistributedServerConfiguration(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public ServerDataTable Server
        {
            get { return (ServerDataTable)Tables["Server"]; }
        }

        public ClientDataTable Client
        {
            get { return (ClientDataTable)Tables["Client"]; }
        }

        [Serializable]
        public sealed class ServerDataTable : DataTable
        {
            public ServerDataTable()
                : base("Server")
            {
                Columns.Add("serverID", typeof(Guid));
                Columns.Add("address", typeof(string));
                Columns.Add("port", typeof(int));
                Columns.Add("transportHandler", typeof(string));
                Columns.Add("compression", typeof(bool));
                Columns.Add("enabled", typeof(bool));
                Columns.Add("name", typeof(string));
            }

            public ServerRow AddServerRow(Guid serverID, string address, int port, string transportHandler, bool compression, bool enabled, string name)
            {
                ServerRow row = (ServerRow)NewRow();
                row.ItemArray = new object[] { serverID, address, port, transportHandler, compression, enabled, name };
                Rows.Add(row);
                return row;
            }

            protected override Type GetRowType()
            {
                return typeof(ServerRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ServerRow(builder);
            }
        }

        public sealed class ServerRow : DataRow
        {
            internal ServerRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public Guid serverID { get { return (Guid)this["serverID"]; } set { this["serverID"] = value; } }
            public string address { get { return (string)this["address"]; } set { this["address"] = value; } }
            public int port { get { return (int)this["port"]; } set { this["port"] = value; } }
            public string transportHandler { get { return (string)this["transportHandler"]; } set { this["transportHandler"] = value; } }
            public bool compression { get { return (bool)this["compression"]; } set { this["compression"] = value; } }
            public bool enabled { get { return (bool)this["enabled"]; } set { this["enabled"] = value; } }
            public string name { get { return (string)this["name"]; } set { this["name"] = value; } }
        }

        [Serializable]
        public sealed class ClientDataTable : DataTable
        {
            public ClientDataTable()
                : base("Client")
            {
                Columns.Add("clientID", typeof(Guid));
                Columns.Add("enabled", typeof(bool));
                Columns.Add("name", typeof(string));
            }

            public ClientRow AddClientRow(Guid clientID, bool enabled, string name)
            {
                ClientRow row = (ClientRow)NewRow();
                row.ItemArray = new object[] { clientID, enabled, name };
                Rows.Add(row);
                return row;
            }

            protected override Type GetRowType()
            {
                return typeof(ClientRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ClientRow(builder);
            }
        }

        public sealed class ClientRow : DataRow
        {
            internal ClientRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public Guid clientID { get { return (Guid)this["clientID"]; } set { this["clientID"] = value; } }
            public bool enabled { get { return (bool)this["enabled"]; } set { this["enabled"] = value; } }
            public string name { get { return (string)this["name"]; } set { this["name"] = value; } }
        }
    }
}
