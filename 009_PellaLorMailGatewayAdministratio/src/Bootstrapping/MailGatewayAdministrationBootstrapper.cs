using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Enterprise.Administration.Controls;


namespace PellaLor.MailGateway.Administration.Bootstrapping
{
  internal sealed class MailGatewayAdministrationBootstrapper : IBootstrapper
  {
    public void RunBootstrapper()
    {
      // Registered under the base type, so lookups of EnterpriseAdministrationFactory get this
      // factory.
      ObjectContainer.RegisterSingleton<EnterpriseAdministrationFactory>(new MailGatewayAdministrationFactory());
    }
  }
}
