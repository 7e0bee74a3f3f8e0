using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration.Bootstrapping;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Exchange.Diagnostics;
using PellaLor.Exchange.Resources.Text;

namespace PellaLor.Exchange.Administration.Bootstrapping
{
    internal sealed class ExchangeAdministrationBootstrapper : IBootstrapper
    {
        public void RunBootstrapper()
        {
            // Registered under the base factory type, so code that resolves
            // EnterpriseAdministrationFactory receives the Exchange implementation.
            ObjectContainer.RegisterSingleton<EnterpriseAdministrationFactory>(
                new ExchangeAdministrationFactory());
            // The site's exception log: the edition's, as its engine registers it (the site runs in an
            // application domain of its own, where nothing else creates one, and every published error needs it).
            ObjectContainer.RegisterSingleton<ExceptionLog>(ExchangeExceptionLog.CreateLogger());
        }
    }
}
