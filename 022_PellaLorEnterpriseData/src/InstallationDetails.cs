using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.Enterprise.Data
{
  /// <summary>
  /// The installation details the engine's administration hands the administration site, the base of
  /// InstallationDetailsEx (IAdminInteraction.GetInstallationDetails): a data set of the tables the engine fills.
  /// </summary>
  [Serializable]
  public class InstallationDetails : DataSet
  {
    public InstallationDetails()
    {
      DataSetName = "InstallationDetails";
      Tables.Add(new InstallationDataTable());
      Tables.Add(new RegistrationDataTable());
      Tables.Add(new ConsultantDataTable());
      // the service's plug-ins, its filters (with the file and type of their administration control) and its
      // mail-server integrations, which the details page and BasePage's integration warnings read
      AddTable("Product", "MailboxInterface", "MailboxInterfaceVersion", "UserDirectoryInterface", "UserDirectoryInterfaceVersion");
      AddTable("Filter", "FilterGUID", "FilterName", "FilterVersion", "FilterFilename", "FilterAdminTypeName").Columns.Add("FilterHide", typeof(bool));
      AddTable("Integration", "IntegrationName", "IntegrationMailBoxStatus", "IntegrationPublicFolderStatus", "IntegrationSMTPStatus");
    }

    private DataTable AddTable(string name, params string[] columns)
    {
      DataTable table = Tables.Add(name);
      foreach (string column in columns)
      {
        table.Columns.Add(column, typeof(string));
      }
      return table;
    }

    // the typed tables that the older administration site fills and reads (DataInterface, BasePage,
    // AdministrationDetails/Storage): the installation (the columns in the order DataInterface hands them; the last two
    // it sets to false and 0 and no page reads), its registration and its consultant (partner)
    public InstallationDataTable Installation { get { return (InstallationDataTable)Tables["Installation"]; } }
    public RegistrationDataTable Registration { get { return (RegistrationDataTable)Tables["Registration"]; } }
    public ConsultantDataTable Consultant { get { return (ConsultantDataTable)Tables["Consultant"]; } }

    [Serializable]
    public class InstallationDataTable : TypedTable<InstallationRow>
    {
      public InstallationDataTable() : base("Installation", new string[] { "Identity", "MachineKey", "EngineVersion", "Directory",
        "PlatformName", "PlatformVersion", "MailServerName", "MailServerVersion", "CoreVersion", "AdministrationVersion",
        "VIRUSfighterVersion", "VIRUSfighterDefinitions", "OWAToolbarVersion" })
      {
        Columns.Add("InstallationBlocked", typeof(bool));
        Columns.Add("IsTrial", typeof(bool));
        Columns.Add("MailboxCount", typeof(int));
      }

      protected InstallationDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

      public InstallationRow this[int index] { get { return (InstallationRow)Rows[index]; } }

      public InstallationRow AddInstallationRow(string identity, string machineKey, string engineVersion, string directory,
        string platformName, string platformVersion, string mailServerName, string mailServerVersion, string coreVersion,
        string administrationVersion, string virusfighterVersion, string virusfighterDefinitions, string owaToolbarVersion,
        bool installationBlocked, bool isTrial, int mailboxCount)
      {
        return (InstallationRow)Rows.Add(identity, machineKey, engineVersion, directory, platformName, platformVersion,
          mailServerName, mailServerVersion, coreVersion, administrationVersion, virusfighterVersion, virusfighterDefinitions,
          owaToolbarVersion, installationBlocked, isTrial, mailboxCount);
      }
    }

    public class InstallationRow : DataRow
    {
      internal InstallationRow(DataRowBuilder builder) : base(builder) { }

      public string Identity { get { return (string)this["Identity"]; } }
      public string Directory { get { return (string)this["Directory"]; } }
      public bool InstallationBlocked { get { return (bool)this["InstallationBlocked"]; } }
    }

    [Serializable]
    public class RegistrationDataTable : TypedTable<DataRow>
    {
      public RegistrationDataTable() : base("Registration", new string[] { "Company", "Contact", "Email", "CustomerID" }) { }

      protected RegistrationDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

      public DataRow AddRegistrationRow(string company, string contact, string email, string customerID)
      {
        return Rows.Add(company, contact, email, customerID);
      }
    }

    [Serializable]
    public class ConsultantDataTable : TypedTable<DataRow>
    {
      public ConsultantDataTable() : base("Consultant", new string[] { "Consultant", "ConsultantContact", "ConsultantEmail", "ConsultantID" }) { }

      protected ConsultantDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

      public DataRow AddConsultantRow(string consultant, string contact, string email, string consultantID)
      {
        return Rows.Add(consultant, contact, email, consultantID);
      }
    }

    /// <summary>
    /// A table of string columns whose rows are of type TRow.
    /// </summary>
    [Serializable]
    public abstract class TypedTable<TRow> : DataTable where TRow : DataRow
    {
      protected TypedTable(string name, string[] columns) : base(name)
      {
        foreach (string column in columns)
          Columns.Add(column, typeof(string));
      }

      protected TypedTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

      protected override Type GetRowType()
      {
        return typeof(TRow);
      }

      protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
      {
        return typeof(TRow) == typeof(DataRow) ? base.NewRowFromBuilder(builder) : (DataRow)Activator.CreateInstance(typeof(TRow),
          System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new object[] { builder }, null);
      }
    }

    protected InstallationDetails(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
}
