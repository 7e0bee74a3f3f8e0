using PellaLor.Enterprise.Administration.WebMethods.Menu;
using PellaLor.MailGateway.Administration.Resources.Text;

namespace PellaLor.MailGateway.Administration.WebMethods.Menu
{
    /// <summary>
    /// This class defines the menu for the administration console.
    /// </summary>
    public sealed class MailGatewayMenuWebMethodHandler : EnterpriseMenuWebMethodHandler
    {
        /// <summary>
        /// The menu definition text section supplies the menu labels and section name to the base
        /// handler.
        /// </summary>
        public MailGatewayMenuWebMethodHandler() : base(new MailGatewayMenuDefinitionTextResources()) { }
    }
}
