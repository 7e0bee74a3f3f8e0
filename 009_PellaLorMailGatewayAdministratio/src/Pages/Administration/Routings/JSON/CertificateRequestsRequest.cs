/*
 * Defines a data-grid request type that adds no members to DataGridDataRequest. Its parameterless
 * constructor only calls the base.
 */
using AS = PellaLor.Common.IO.Serialization.JSON.JsonAttributeSerializer;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.IO;
using PellaLor.Common.Web.Controls.Datagrid.JSON;

namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.JSON
{
	/// <summary>
	/// Being sealed, this type can only be used as DataGridDataRequest supplies it.
	/// </summary>
	public sealed class CertificateRequestsRequest : DataGridDataRequest
	{
        public CertificateRequestsRequest(): base() {}
	}
}
