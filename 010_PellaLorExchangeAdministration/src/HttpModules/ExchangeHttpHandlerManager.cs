/*
 * Binds the enterprise HTTP handler manager to the admin interaction interface and adds no
 * behaviour of its own.
 */
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Administration.HttpModules;
using PellaLor.Exchange.Administration.Pages.Configuration.Mailboxes;

namespace PellaLor.Exchange.Administration.HttpModules
{
    public sealed class ExchangeHttpHandlerManager : EnterpriseHttpHandlerManager<IEnterpriseAdminInteraction>
    {
        public ExchangeHttpHandlerManager()
        {
            
        }
    }
}
