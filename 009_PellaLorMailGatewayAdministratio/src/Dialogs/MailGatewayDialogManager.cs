using PellaLor.Enterprise.Administration.Dialogs;


namespace PellaLor.MailGateway.Administration.Dialogs
{
  /// <summary>
  /// Contains methods for getting dialog content.
  /// </summary>
  public sealed class MailGatewayDialogManager : EnterpriseDialogManager
  {
  }
}
