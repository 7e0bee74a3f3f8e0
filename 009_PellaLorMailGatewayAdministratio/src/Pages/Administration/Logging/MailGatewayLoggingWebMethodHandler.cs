namespace PellaLor.MailGateway.Administration.Pages.Administration.Logging
{
    using PellaLor.Common.Diagnostics.Client.v1.Log;
    using PellaLor.Common.Diagnostics.Client.v1.Log.Destination;
    using PellaLor.Common.Exceptions;
    using PellaLor.Common.Exceptions.Web;
    using PellaLor.Common.Exceptions.Web.DAL.DAT;
    using PellaLor.Common.Session.Administration;
    using PellaLor.Common.Web.DatabaseAccess.DAT;
    using PellaLor.Enterprise.Administration.Pages.Administration.Logging;
    using PellaLor.Enterprise.Diagnostics;
    using PellaLor.MailGateway.Diagnostics;

    /// <summary>
    /// All save and load behaviour comes from the enterprise base; the type argument ties it to the
    /// gateway's diagnostics settings.
    /// </summary>
    internal sealed class MailGatewayLoggingWebMethodHandler : EnterpriseLoggingWebMethodHandler<MailGatewayDiagnosticsSettings>
    {
        internal MailGatewayLoggingWebMethodHandler()
            : base()
        {
        }
    }
}
