using PellaLor.Enterprise.Administration.Controls;


namespace PellaLor.MailGateway.Administration.Controls
{
  /// <summary>
  /// Contains methods for getting user control content.
  /// </summary>
  public sealed class MailGatewayControlManager : EnterpriseControlManager
  {
  }
}
