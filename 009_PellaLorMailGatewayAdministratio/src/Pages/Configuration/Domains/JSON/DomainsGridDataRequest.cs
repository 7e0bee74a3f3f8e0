/*
 * Domains datagrid request; it adds no members to its base type.
 */
#region

using PellaLor.Common.Web.Controls.Datagrid.JSON;

#endregion

namespace PellaLor.MailGateway.Administration.Pages.Configuration.Domains.JSON
{
    public sealed class DomainsGridDataRequest : DataGridDataRequest
    {
    }
}
