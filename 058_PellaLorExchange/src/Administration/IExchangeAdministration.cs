namespace PellaLor.Exchange.Administration
{
    /// <summary>
    /// The Exchange edition's administration server object, registered for the IPC calls of the site, the agents
    /// and the event sinks: the client side (ExchangeClientAdministrationInterface) reaches it as IExchangeAdminInteraction.
    /// </summary>
    public interface IExchangeAdministration : IExchangeAdminInteraction, PellaLor.Enterprise.Administration.IEnterpriseAdministration
    {
    }
}
