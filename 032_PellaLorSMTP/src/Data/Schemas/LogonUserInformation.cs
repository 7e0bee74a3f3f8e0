using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.SMTP.Data.Schemas
{
    /// <summary>
    /// A login of the SMTP edition's administration: the site hands the service one LogonInfo row (the user name and
    /// password, encrypted with the service's public key when encrypted is set, and the user group), and the user
    /// directory answers with the signed-in user in one UserInfo row (ID, domain, user name, security type, user
    /// group, language).
    /// </summary>
    [Serializable]
    public class LogonUserInformation : DataSet
    {
        public LogonUserInformation()
        {
            DataSetName = "LogonUserInformation";
            Tables.Add(new LogonInfoDataTable());
            Tables.Add(new UserInfoDataTable());
        }

        protected LogonUserInformation(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public LogonInfoDataTable LogonInfo
        {
            get { return (LogonInfoDataTable)Tables["LogonInfo"]; }
        }

        public UserInfoDataTable UserInfo
        {
            get { return (UserInfoDataTable)Tables["UserInfo"]; }
        }

        [Serializable]
        public sealed class LogonInfoDataTable : DataTable
        {
            public LogonInfoDataTable()
                : base("LogonInfo")
            {
                Columns.Add("username", typeof(string));
                Columns.Add("password", typeof(string));
                Columns.Add("encrypted", typeof(bool));
                Columns.Add("usergroupID", typeof(Guid));
            }

            public LogonInfoRow AddLogonInfoRow(string username, string password, bool encrypted, Guid usergroupID)
            {
                LogonInfoRow row = (LogonInfoRow)NewRow();
                row.ItemArray = new object[] { username, password, encrypted, usergroupID };
                Rows.Add(row);
                return row;
            }

            protected override Type GetRowType()
            {
                return typeof(LogonInfoRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new LogonInfoRow(builder);
            }
        }

        public sealed class LogonInfoRow : DataRow
        {
            internal LogonInfoRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public string username { get { return (string)this["username"]; } set { this["username"] = value; } }
            public string password { get { return (string)this["password"]; } set { this["password"] = value; } }
            public bool encrypted { get { return (bool)this["encrypted"]; } set { this["encrypted"] = value; } }
            public Guid usergroupID { get { return (Guid)this["usergroupID"]; } set { this["usergroupID"] = value; } }
        }

        [Serializable]
        public sealed class UserInfoDataTable : DataTable
        {
            public UserInfoDataTable()
                : base("UserInfo")
            {
                Columns.Add("uniqueID", typeof(Guid));
                Columns.Add("domain", typeof(string));
                Columns.Add("username", typeof(string));
                Columns.Add("securityType", typeof(int));
                Columns.Add("usergroupID", typeof(Guid));
                Columns.Add("languageID", typeof(int));
            }

            public UserInfoRow AddUserInfoRow(Guid uniqueID, string domain, string username, int securityType, Guid usergroupID, int languageID)
            {
                UserInfoRow row = (UserInfoRow)NewRow();
                row.ItemArray = new object[] { uniqueID, domain, username, securityType, usergroupID, languageID };
                Rows.Add(row);
                return row;
            }

            protected override Type GetRowType()
            {
                return typeof(UserInfoRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new UserInfoRow(builder);
            }
        }

        public sealed class UserInfoRow : DataRow
        {
            internal UserInfoRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public Guid uniqueID { get { return (Guid)this["uniqueID"]; } set { this["uniqueID"] = value; } }
            public string domain { get { return this["domain"] as string; } set { this["domain"] = value; } }
            public string username { get { return (string)this["username"]; } set { this["username"] = value; } }
            public int securityType { get { return (int)this["securityType"]; } set { this["securityType"] = value; } }
            public Guid usergroupID { get { return (Guid)this["usergroupID"]; } set { this["usergroupID"] = value; } }
            public int languageID { get { return (int)this["languageID"]; } set { this["languageID"] = value; } }
        }
    }
}
