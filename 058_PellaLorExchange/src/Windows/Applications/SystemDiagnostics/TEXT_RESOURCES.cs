namespace PellaLor.Exchange.Windows.Applications.SystemDiagnostics
{
    /// <summary>
    /// The names under which the system diagnostics' window asks for its texts (ids of SystemDiagnosticsTextResources).
    /// </summary>
    internal static class TEXT_RESOURCES
    {
        internal const int DIALOG_TITLE = SystemDiagnosticsTextResources.TEXT_ID_SYSTEM_DIAGNOSTICS_TEST;
        internal const int TEXT_WIZARD_INIT_DESCRIPTION = SystemDiagnosticsTextResources.TEXT_ID_PAGE0_DESCRIPTION;
        internal const int TEXT_BUTTON_FINISH = SystemDiagnosticsTextResources.TEXT_ID_BUTTON_FINISH;
    }
}
