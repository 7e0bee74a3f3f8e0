using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.MailGateway.Diagnostics;


namespace PellaLor.MailGateway.Administration.Bootstrapping
{
  internal sealed class MailGatewayAdministrationBootstrapper : IBootstrapper
  {
    public void RunBootstrapper()
    {
      // Registered under the base type, so lookups of EnterpriseAdministrationFactory get this
      // factory.
      ObjectContainer.RegisterSingleton<EnterpriseAdministrationFactory>(new MailGatewayAdministrationFactory());
      // The site's exception log: the gateway's, as its engine registers it (the site runs in an application
      // domain of its own, where nothing else creates one, and every published error needs it).
      ObjectContainer.RegisterSingleton<ExceptionLog>(MailGatewayExceptionLog.CreateLogger());
    }
  }
}
