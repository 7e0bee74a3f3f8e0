/*
 * Registers an ExchangeAdministrationFactory as the singleton EnterpriseAdministrationFactory in
 * ObjectContainer whenever RunBootstrapper is called.
 */
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Enterprise.Administration.Controls;

namespace PellaLor.Exchange.Administration.Controls.Bootstrapping
{
    internal sealed class ExchangeAdministrationBootstrapper : IBootstrapper
    {
        public void RunBootstrapper()
        {
            ObjectContainer.RegisterSingleton<EnterpriseAdministrationFactory>(new ExchangeAdministrationFactory());
        }
    }
}
