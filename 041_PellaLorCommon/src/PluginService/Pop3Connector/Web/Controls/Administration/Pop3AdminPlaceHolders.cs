namespace PellaLor.Common.PluginService.Pop3Connector.Web.Controls.Administration
{
    /// <summary>
    /// The pages of the POP3 connector's administration by the names its placeholders give them: the
    /// page it goes back to once the advanced settings are saved or cancelled is the mailbox list it
    /// opens on.
    /// </summary>
    internal static class Pop3AdminPlaceHolders
    {
        internal const int DefaultSettings = Pop3ConnectorAdministration.TabID_MailboxList;
    }
}
