/*
 * Defines a data-grid request type that adds nothing to DataGridDataRequest. Its constructor only
 * calls the base.
 */
using AS = PellaLor.Common.IO.Serialization.JSON.JsonAttributeSerializer;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.IO;
using PellaLor.Common.Web.Controls.Datagrid.JSON;

namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.JSON
{
	public sealed class CertificatesRequest : DataGridDataRequest
	{
        public CertificatesRequest() : base() { }
	}
}
