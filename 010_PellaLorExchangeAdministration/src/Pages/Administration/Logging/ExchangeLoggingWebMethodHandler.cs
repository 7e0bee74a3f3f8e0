/*
 * Binds the enterprise logging web-method handler to DiagnosticsSettings, adding no
 * Exchange-specific behaviour.
 */
namespace PellaLor.Exchange.Administration.Pages.Administration.Logging
{
  using PellaLor.Common.Diagnostics;
  using PellaLor.Enterprise.Administration.Pages.Administration.Logging;

  internal sealed class ExchangeLoggingWebMethodHandler : EnterpriseLoggingWebMethodHandler<DiagnosticsSettings>
  {
    internal ExchangeLoggingWebMethodHandler() { }
  }
}
