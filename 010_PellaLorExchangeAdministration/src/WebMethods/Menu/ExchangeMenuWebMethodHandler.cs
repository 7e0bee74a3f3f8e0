/*
 * Hands a new ExchangeMenuDefinitionTextResources to the enterprise menu handler's constructor, so
 * the menu uses the Exchange menu texts; the class adds no members.
 */
using System.Web;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.WebMethods.Menu;
using PellaLor.Exchange.Diagnostics;
using PellaLor.Exchange.Resources.Text;

namespace PellaLor.Exchange.Administration.WebMethods.Menu
{
    public sealed class ExchangeMenuWebMethodHandler : EnterpriseMenuWebMethodHandler
    {
        public ExchangeMenuWebMethodHandler() : base(new ExchangeMenuDefinitionTextResources())
        {
        }
    }
}
