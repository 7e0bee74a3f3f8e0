/*
 * Gives the enterprise administration code the mail gateway's interaction object, taken from the
 * IPC client interaction factory for MailGatewayClientAdministrationInterface. The bootstrapper
 * registers one instance as the EnterpriseAdministrationFactory singleton.
 */
using PellaLor.Common.Datatypes;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Administration.Controls;


namespace PellaLor.MailGateway.Administration
{
  public sealed class MailGatewayAdministrationFactory : EnterpriseAdministrationFactory
  {
    internal MailGatewayAdministrationFactory()
    {
    }

    protected override IEnterpriseAdminInteraction InteractionObject
    {
      get
      {
        return IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, Client.MailGatewayClientAdministrationInterface>.Current;
      }
    }

    protected override IEnterpriseAdminInteraction RecreateInteractionObjectInternal()
    {
      // Releases the factory's held object before reading InteractionObject again, so the returned
      // interaction is whatever Current yields after the release.
      IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, Client.MailGatewayClientAdministrationInterface>.ReleaseObject();
      return this.InteractionObject;
    }
  }
}
