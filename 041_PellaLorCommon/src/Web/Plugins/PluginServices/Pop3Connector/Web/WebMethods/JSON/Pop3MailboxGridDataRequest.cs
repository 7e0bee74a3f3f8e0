/*
 * Names the paging and sorting request for the POP3 mailbox grid, adding nothing to
 * DataGridDataRequest.
 */
using PellaLor.Common.Web.Controls.Datagrid.JSON;

namespace PellaLor.Common.Web.Plugins.PluginServices.Pop3Connector.Web.WebMethods.JSON
{
    public sealed class Pop3MailboxGridDataRequest : DataGridDataRequest
    {
        ///<summary>
        ///Constructors
        ///</summary>
        public Pop3MailboxGridDataRequest()
        {
        }
    }
}
