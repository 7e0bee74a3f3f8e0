/*
 * Binds the enterprise logging web-method handler to MailGatewayDiagnosticsSettings; the class
 * adds no members, so all request handling is inherited.
 */
namespace PellaLor.MailGateway.Administration.Pages.Administration.Logging
{
    using PellaLor.Enterprise.Administration.Pages.Administration.Logging;
    using PellaLor.Enterprise.Diagnostics;
    using PellaLor.MailGateway.Diagnostics;

    internal sealed class MailGatewayLoggingWebMethodHandler : EnterpriseLoggingWebMethodHandler<MailGatewayDiagnosticsSettings>
    {
        internal MailGatewayLoggingWebMethodHandler()
            : base()
        {
        }
    }
}
