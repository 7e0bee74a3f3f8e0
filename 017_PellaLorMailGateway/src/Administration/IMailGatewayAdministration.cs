namespace PellaLor.MailGateway.Administration
{
    /// <summary>
    /// The gateway's administration server object, registered for the site's IPC calls: the client side
    /// (MailGatewayClientAdministrationInterface) reaches it as IMailGatewayAdminInteraction.
    /// </summary>
    public interface IMailGatewayAdministration : IMailGatewayAdminInteraction, PellaLor.Enterprise.Administration.IEnterpriseAdministration
    {
    }
}
