/*
 * Holds a single command string, sysdiagtest, for the website system diagnostics test handler.
 */
using System;

namespace PellaLor.Enterprise.Windows.Applications.SystemDiagnostics.Web.Controls.HttpHandler
{
    public static class WebsiteSystemDiagnosticsTestHttpHandler
    {
        public const String COMMAND_WEBSITE_SYSTEM_DIAGNOSTICS_TEST = "sysdiagtest";
    }
}
