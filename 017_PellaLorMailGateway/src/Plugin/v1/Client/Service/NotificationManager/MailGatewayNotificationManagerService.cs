using PellaLor.Common.Plugin.v1;
using PellaLor.Enterprise.Plugin.v1;
using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager;
using PellaLor.MailGateway.Data;
using PellaLor.MailGateway.UserDirectory;

namespace PellaLor.MailGateway.Plugin.v1.Client.Service.NotificationManager
{
  /// <summary>
  /// NotificationManager Service for Callouts
  /// </summary>
  /// <remarks>
  /// SPAMFace: Mail Server CutVersion NotificationManager Service for Callouts (Includes Message Legacy Support)
  /// </remarks>
  public sealed class MailGatewayNotificationManagerService : NotificationManagerService<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>
  {
    /// <summary>
    /// Gets the supported mail directions.
    /// </summary>
    /// <value>The supported mail directions.</value>
    protected override MailDirectionEnum[] SupportedMailDirections
    {
      get
      {
        // Directions come from the gateway configuration, not from the base class.
        return MailGatewayConfiguration.SupportedMailDirections; 
      }
    }

    /// <summary>
    /// Creates the default notification list.
    /// </summary>
    /// <returns></returns>
    protected override PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager.NotificationList CreateDefaultNotificationList()
    {
      // A legacy notification list is returned as is when one is stored. Only a null result falls
      // back to the default built by the base class.
      PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager.NotificationList list = 
        PellaLor.MailGateway.Data.MailGatewayDataManager.Current.GetLegacyNotificationList();
      
      if (list != null)
      {
        return list;
      }

      return base.CreateDefaultNotificationList();
    }
  }
}
