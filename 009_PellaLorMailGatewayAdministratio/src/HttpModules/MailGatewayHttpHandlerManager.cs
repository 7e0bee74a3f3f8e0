using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Administration.HttpModules;


namespace PellaLor.MailGateway.Administration.HttpModules
{
  /// <summary>
  /// Contains methods for getting http handler content.
  /// </summary>
  public sealed class MailGatewayHttpHandlerManager : EnterpriseHttpHandlerManager<IEnterpriseAdminInteraction>
  {
  }
}
