using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration.Bootstrapping;
using PellaLor.Enterprise.Administration.Controls;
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
        }
    }
}
