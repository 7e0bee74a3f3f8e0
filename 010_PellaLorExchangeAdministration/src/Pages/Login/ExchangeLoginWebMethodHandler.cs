/*
 * Login web methods use the enterprise login handler unchanged; this subclass adds only an
 * internal constructor.
 */
using PellaLor.Common.Net.Http;
using PellaLor.Common.Web;
using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.Exchange.Administration.Controls;

namespace PellaLor.Exchange.Administration.Pages.Login
{
    internal sealed class ExchangeLoginWebMethodHandler : PellaLor.Enterprise.Administration.Pages.Login.EnterpriseLoginWebMethodHandler
    {
        internal ExchangeLoginWebMethodHandler()
        {
        }
    }
}
