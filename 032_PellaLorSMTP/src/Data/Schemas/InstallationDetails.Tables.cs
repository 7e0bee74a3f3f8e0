using System;
using System.Data;

namespace PellaLor.SMTP.Data.Schemas
{
    /// <summary>
    /// The other half of the installation details the service hands the administration site
    /// (SMTPServerAdministrationInterface.GetInstallationDetails): the installation (versions, user directory, licence
    /// state, paths) and the plug-ins it runs (policy actions, filters, plug-in services, mail sinks) with the files
    /// and type names of their administration, one table each, filled in the order of their Add methods.
    /// </summary>
    public partial class InstallationDetails
    {
        // the names the site's mailboxes page reads the installation's columns by
        public const string COLUMN_VIRUSFIGHTER_VERSION = "VIRUSfighterVersion";
        public const string COLUMN_USERDIRECTORYTYPE = "UserDirectoryType";

        public InstallationDetails()
        {
            DataSetName = "InstallationDetails";
            Tables.Add(new InstallationDataTable());
            Tables.Add(new PolicyActionsDataTable());
            Tables.Add(new FiltersDataTable());
            Tables.Add(new PluginServiceDataTable());
            Tables.Add(new PluginMailSinkDataTable());
            Tables.Add(new UserDirectoryDataTable());
        }

        public InstallationDataTable Installation
        {
            get { return (InstallationDataTable)Tables["Installation"]; }
        }

        public PolicyActionsDataTable PolicyActions
        {
            get { return (PolicyActionsDataTable)Tables["PolicyActions"]; }
        }

        public FiltersDataTable Filters
        {
            get { return (FiltersDataTable)Tables["Filters"]; }
        }

        public PluginServiceDataTable PluginService
        {
            get { return (PluginServiceDataTable)Tables["PluginService"]; }
        }

        public PluginMailSinkDataTable PluginMailSink
        {
            get { return (PluginMailSinkDataTable)Tables["PluginMailSink"]; }
        }

        public UserDirectoryDataTable UserDirectory
        {
            get { return (UserDirectoryDataTable)Tables["UserDirectory"]; }
        }

        [Serializable]
        public sealed class InstallationDataTable : DataTable
        {
            public InstallationDataTable()
                : base("Installation")
            {
                Columns.Add("InstallationID", typeof(string));
                Columns.Add("ProductVersion", typeof(string));
                Columns.Add("CoreVersion", typeof(string));
                Columns.Add("VIRUSfighterVersion", typeof(string));
                Columns.Add("VIRUSfighterDefinitionVersion", typeof(string));
                Columns.Add("VIRUSfighterDefinitionDate", typeof(DateTime));
                Columns.Add("UserDirectoryType", typeof(byte));
                Columns.Add("Is64Bit", typeof(bool));
                Columns.Add("IsTrial", typeof(bool));
                // the name the site's pages (SMTPBasePage) read the blocked installation by
                Columns.Add("InstallationBlocked", typeof(bool));
                Columns.Add("IsPro", typeof(bool));
                Columns.Add("InstallationPath", typeof(string));
                Columns.Add("PlatformName", typeof(string));
                Columns.Add("FrameworkVersion", typeof(string));
                Columns.Add("LoginType", typeof(byte));
                Columns.Add("ToolkitUserID", typeof(string));
            }

            public InstallationRow this[int index]
            {
                get { return (InstallationRow)Rows[index]; }
            }

            public InstallationRow AddInstallationRow(string installationID, string productVersion, string coreVersion, string vIRUSfighterVersion, string vIRUSfighterDefinitionVersion, DateTime vIRUSfighterDefinitionDate, byte userDirectoryType, bool is64Bit, bool isTrial, bool isBlocked, bool isPro, string installationPath, string platformName, string frameworkVersion, byte loginType, string toolkitUserID)
            {
                InstallationRow row = (InstallationRow)NewRow();
                row.ItemArray = new object[] { installationID, productVersion, coreVersion, vIRUSfighterVersion, vIRUSfighterDefinitionVersion, vIRUSfighterDefinitionDate, userDirectoryType, is64Bit, isTrial, isBlocked, isPro, installationPath, platformName, frameworkVersion, loginType, toolkitUserID };
                Rows.Add(row);
                return row;
            }

            protected override Type GetRowType()
            {
                return typeof(InstallationRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new InstallationRow(builder);
            }
        }

        public sealed class InstallationRow : DataRow
        {
            internal InstallationRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public string InstallationID { get { return this["InstallationID"] as string; } set { this["InstallationID"] = value; } }
            public string ProductVersion { get { return this["ProductVersion"] as string; } set { this["ProductVersion"] = value; } }
            public string CoreVersion { get { return this["CoreVersion"] as string; } set { this["CoreVersion"] = value; } }
            public string VIRUSfighterVersion { get { return this["VIRUSfighterVersion"] as string; } set { this["VIRUSfighterVersion"] = value; } }
            public string VIRUSfighterDefinitionVersion { get { return this["VIRUSfighterDefinitionVersion"] as string; } set { this["VIRUSfighterDefinitionVersion"] = value; } }
            public DateTime VIRUSfighterDefinitionDate { get { return (DateTime)this["VIRUSfighterDefinitionDate"]; } set { this["VIRUSfighterDefinitionDate"] = value; } }
            public byte UserDirectoryType { get { return (byte)this["UserDirectoryType"]; } set { this["UserDirectoryType"] = value; } }
            public bool Is64Bit { get { return (bool)this["Is64Bit"]; } set { this["Is64Bit"] = value; } }
            public bool IsTrial { get { return (bool)this["IsTrial"]; } set { this["IsTrial"] = value; } }
            public bool IsBlocked { get { return (bool)this["InstallationBlocked"]; } set { this["InstallationBlocked"] = value; } }
            public bool IsPro { get { return (bool)this["IsPro"]; } set { this["IsPro"] = value; } }
            public string InstallationPath { get { return this["InstallationPath"] as string; } set { this["InstallationPath"] = value; } }
            public string PlatformName { get { return this["PlatformName"] as string; } set { this["PlatformName"] = value; } }
            public string FrameworkVersion { get { return this["FrameworkVersion"] as string; } set { this["FrameworkVersion"] = value; } }
            public byte LoginType { get { return (byte)this["LoginType"]; } set { this["LoginType"] = value; } }
            public string ToolkitUserID { get { return this["ToolkitUserID"] as string; } set { this["ToolkitUserID"] = value; } }
        }

        [Serializable]
        public sealed class PolicyActionsDataTable : DataTable
        {
            public PolicyActionsDataTable()
                : base("PolicyActions")
            {
                Columns.Add("PolicyActionName", typeof(string));
                Columns.Add("PolicyActionVersion", typeof(string));
                Columns.Add("PolicyActionDescription", typeof(string));
                Columns.Add("PolicyActionGUID", typeof(Guid));
                Columns.Add("PolicyActionFilename", typeof(string));
                Columns.Add("PolicyActionAdminTypeName", typeof(string));
                Columns.Add("PolicyActionDefaultOrder", typeof(int));
                Columns.Add("IsSystemPlugin", typeof(bool));
            }

            public PolicyActionsRow this[int index]
            {
                get { return (PolicyActionsRow)Rows[index]; }
            }

            public PolicyActionsRow AddPolicyActionsRow(string policyActionName, string policyActionVersion, string policyActionDescription, Guid policyActionGUID, string policyActionFilename, string policyActionAdminTypeName, int policyActionDefaultOrder, bool isSystemPlugin)
            {
                PolicyActionsRow row = (PolicyActionsRow)NewRow();
                row.ItemArray = new object[] { policyActionName, policyActionVersion, policyActionDescription, policyActionGUID, policyActionFilename, policyActionAdminTypeName, policyActionDefaultOrder, isSystemPlugin };
                Rows.Add(row);
                return row;
            }

            protected override Type GetRowType()
            {
                return typeof(PolicyActionsRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new PolicyActionsRow(builder);
            }
        }

        public sealed class PolicyActionsRow : DataRow
        {
            internal PolicyActionsRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public string PolicyActionName { get { return this["PolicyActionName"] as string; } set { this["PolicyActionName"] = value; } }
            public string PolicyActionVersion { get { return this["PolicyActionVersion"] as string; } set { this["PolicyActionVersion"] = value; } }
            public string PolicyActionDescription { get { return this["PolicyActionDescription"] as string; } set { this["PolicyActionDescription"] = value; } }
            public Guid PolicyActionGUID { get { return (Guid)this["PolicyActionGUID"]; } set { this["PolicyActionGUID"] = value; } }
            public string PolicyActionFilename { get { return this["PolicyActionFilename"] as string; } set { this["PolicyActionFilename"] = value; } }
            public string PolicyActionAdminTypeName { get { return this["PolicyActionAdminTypeName"] as string; } set { this["PolicyActionAdminTypeName"] = value; } }
            public int PolicyActionDefaultOrder { get { return (int)this["PolicyActionDefaultOrder"]; } set { this["PolicyActionDefaultOrder"] = value; } }
            public bool IsSystemPlugin { get { return (bool)this["IsSystemPlugin"]; } set { this["IsSystemPlugin"] = value; } }
        }

        [Serializable]
        public sealed class FiltersDataTable : DataTable
        {
            public FiltersDataTable()
                : base("Filters")
            {
                Columns.Add("FilterName", typeof(string));
                Columns.Add("FilterVersion", typeof(string));
                Columns.Add("FilterDescription", typeof(string));
                Columns.Add("FilterGUID", typeof(Guid));
                Columns.Add("FilterFilename", typeof(string));
                Columns.Add("FilterAdminTypeName", typeof(string));
                Columns.Add("FilterHide", typeof(bool));
                Columns.Add("FilterDefaultOrder", typeof(int));
                Columns.Add("FilterSettings", typeof(object));
                Columns.Add("IsSystemPlugin", typeof(bool));
            }

            public FiltersRow this[int index]
            {
                get { return (FiltersRow)Rows[index]; }
            }

            public FiltersRow AddFiltersRow(string filterName, string filterVersion, string filterDescription, Guid filterGUID, string filterFilename, string filterAdminTypeName, bool filterHide, int filterDefaultOrder, object filterSettings, bool isSystemPlugin)
            {
                FiltersRow row = (FiltersRow)NewRow();
                row.ItemArray = new object[] { filterName, filterVersion, filterDescription, filterGUID, filterFilename, filterAdminTypeName, filterHide, filterDefaultOrder, filterSettings, isSystemPlugin };
                Rows.Add(row);
                return row;
            }

            protected override Type GetRowType()
            {
                return typeof(FiltersRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new FiltersRow(builder);
            }
        }

        public sealed class FiltersRow : DataRow
        {
            internal FiltersRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public string FilterName { get { return this["FilterName"] as string; } set { this["FilterName"] = value; } }
            public string FilterVersion { get { return this["FilterVersion"] as string; } set { this["FilterVersion"] = value; } }
            public string FilterDescription { get { return this["FilterDescription"] as string; } set { this["FilterDescription"] = value; } }
            public Guid FilterGUID { get { return (Guid)this["FilterGUID"]; } set { this["FilterGUID"] = value; } }
            public string FilterFilename { get { return this["FilterFilename"] as string; } set { this["FilterFilename"] = value; } }
            public string FilterAdminTypeName { get { return this["FilterAdminTypeName"] as string; } set { this["FilterAdminTypeName"] = value; } }
            public bool FilterHide { get { return (bool)this["FilterHide"]; } set { this["FilterHide"] = value; } }
            public int FilterDefaultOrder { get { return (int)this["FilterDefaultOrder"]; } set { this["FilterDefaultOrder"] = value; } }
            public object FilterSettings { get { return this["FilterSettings"]; } set { this["FilterSettings"] = value; } }
            public bool IsSystemPlugin { get { return (bool)this["IsSystemPlugin"]; } set { this["IsSystemPlugin"] = value; } }
        }

        [Serializable]
        public sealed class PluginServiceDataTable : DataTable
        {
            // the number of rows, as the site's plug-in page counts the services
            public int Count { get { return Rows.Count; } }

            public PluginServiceDataTable()
                : base("PluginService")
            {
                Columns.Add("PluginName", typeof(string));
                Columns.Add("PluginVersion", typeof(string));
                Columns.Add("PluginDescription", typeof(string));
                Columns.Add("PluginModuleGUID", typeof(Guid));
                Columns.Add("IsStarted", typeof(bool));
                Columns.Add("PluginFilename", typeof(string));
                Columns.Add("PluginAdminTypeName", typeof(string));
                Columns.Add("PluginOrder", typeof(byte));
                Columns.Add("IsCertified", typeof(bool));
                Columns.Add("IsSystemPlugin", typeof(bool));
                Columns.Add("VisibleTo", typeof(byte));
            }

            public PluginServiceRow this[int index]
            {
                get { return (PluginServiceRow)Rows[index]; }
            }

            public PluginServiceRow AddPluginServiceRow(string pluginName, string pluginVersion, string pluginDescription, Guid pluginModuleGUID, bool isStarted, string pluginFilename, string pluginAdminTypeName, byte pluginOrder, bool isCertified, bool isSystemPlugin, byte visibleTo)
            {
                PluginServiceRow row = (PluginServiceRow)NewRow();
                row.ItemArray = new object[] { pluginName, pluginVersion, pluginDescription, pluginModuleGUID, isStarted, pluginFilename, pluginAdminTypeName, pluginOrder, isCertified, isSystemPlugin, visibleTo };
                Rows.Add(row);
                return row;
            }

            protected override Type GetRowType()
            {
                return typeof(PluginServiceRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new PluginServiceRow(builder);
            }
        }

        public sealed class PluginServiceRow : DataRow
        {
            internal PluginServiceRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public string PluginName { get { return this["PluginName"] as string; } set { this["PluginName"] = value; } }
            public string PluginVersion { get { return this["PluginVersion"] as string; } set { this["PluginVersion"] = value; } }
            public string PluginDescription { get { return this["PluginDescription"] as string; } set { this["PluginDescription"] = value; } }
            public Guid PluginModuleGUID { get { return (Guid)this["PluginModuleGUID"]; } set { this["PluginModuleGUID"] = value; } }
            public bool IsStarted { get { return (bool)this["IsStarted"]; } set { this["IsStarted"] = value; } }
            public string PluginFilename { get { return this["PluginFilename"] as string; } set { this["PluginFilename"] = value; } }
            public string PluginAdminTypeName { get { return this["PluginAdminTypeName"] as string; } set { this["PluginAdminTypeName"] = value; } }
            public byte PluginOrder { get { return (byte)this["PluginOrder"]; } set { this["PluginOrder"] = value; } }
            public bool IsCertified { get { return (bool)this["IsCertified"]; } set { this["IsCertified"] = value; } }
            public bool IsSystemPlugin { get { return (bool)this["IsSystemPlugin"]; } set { this["IsSystemPlugin"] = value; } }
            public byte VisibleTo { get { return (byte)this["VisibleTo"]; } set { this["VisibleTo"] = value; } }
        }

        [Serializable]
        public sealed class PluginMailSinkDataTable : DataTable
        {
            public PluginMailSinkDataTable()
                : base("PluginMailSink")
            {
                Columns.Add("PluginName", typeof(string));
                Columns.Add("PluginVersion", typeof(string));
                Columns.Add("PluginDescription", typeof(string));
                Columns.Add("PluginModuleGUID", typeof(Guid));
                Columns.Add("PluginFilename", typeof(string));
                Columns.Add("PluginAdminTypeName", typeof(string));
                Columns.Add("PluginOrder", typeof(byte));
                Columns.Add("IsCertified", typeof(bool));
                Columns.Add("IsSystemPlugin", typeof(bool));
            }

            public PluginMailSinkRow this[int index]
            {
                get { return (PluginMailSinkRow)Rows[index]; }
            }

            public PluginMailSinkRow AddPluginMailSinkRow(string pluginName, string pluginVersion, string pluginDescription, Guid pluginModuleGUID, string pluginFilename, string pluginAdminTypeName, byte pluginOrder, bool isCertified, bool isSystemPlugin)
            {
                PluginMailSinkRow row = (PluginMailSinkRow)NewRow();
                row.ItemArray = new object[] { pluginName, pluginVersion, pluginDescription, pluginModuleGUID, pluginFilename, pluginAdminTypeName, pluginOrder, isCertified, isSystemPlugin };
                Rows.Add(row);
                return row;
            }

            protected override Type GetRowType()
            {
                return typeof(PluginMailSinkRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new PluginMailSinkRow(builder);
            }
        }

        public sealed class PluginMailSinkRow : DataRow
        {
            internal PluginMailSinkRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public string PluginName { get { return this["PluginName"] as string; } set { this["PluginName"] = value; } }
            public string PluginVersion { get { return this["PluginVersion"] as string; } set { this["PluginVersion"] = value; } }
            public string PluginDescription { get { return this["PluginDescription"] as string; } set { this["PluginDescription"] = value; } }
            public Guid PluginModuleGUID { get { return (Guid)this["PluginModuleGUID"]; } set { this["PluginModuleGUID"] = value; } }
            public string PluginFilename { get { return this["PluginFilename"] as string; } set { this["PluginFilename"] = value; } }
            public string PluginAdminTypeName { get { return this["PluginAdminTypeName"] as string; } set { this["PluginAdminTypeName"] = value; } }
            public byte PluginOrder { get { return (byte)this["PluginOrder"]; } set { this["PluginOrder"] = value; } }
            public bool IsCertified { get { return (bool)this["IsCertified"]; } set { this["IsCertified"] = value; } }
            public bool IsSystemPlugin { get { return (bool)this["IsSystemPlugin"]; } set { this["IsSystemPlugin"] = value; } }
        }

        [Serializable]
        public sealed class UserDirectoryDataTable : DataTable
        {
            public UserDirectoryDataTable()
                : base("UserDirectory")
            {
                Columns.Add("UserDirectoryType", typeof(byte));
                Columns.Add("UserDirectoryName", typeof(string));
            }

            public UserDirectoryRow this[int index]
            {
                get { return (UserDirectoryRow)Rows[index]; }
            }

            public UserDirectoryRow AddUserDirectoryRow(byte userDirectoryType, string userDirectoryName)
            {
                UserDirectoryRow row = (UserDirectoryRow)NewRow();
                row.ItemArray = new object[] { userDirectoryType, userDirectoryName };
                Rows.Add(row);
                return row;
            }

            protected override Type GetRowType()
            {
                return typeof(UserDirectoryRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new UserDirectoryRow(builder);
            }
        }

        public sealed class UserDirectoryRow : DataRow
        {
            internal UserDirectoryRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public byte UserDirectoryType { get { return (byte)this["UserDirectoryType"]; } set { this["UserDirectoryType"] = value; } }
            public string UserDirectoryName { get { return this["UserDirectoryName"] as string; } set { this["UserDirectoryName"] = value; } }
        }

    }
}
