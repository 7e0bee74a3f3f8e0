/*
 * Supplies the URL rewrite configuration to the enterprise rewrite base class by asking the
 * current admin interaction client for it. The constructor adds nothing to the base.
 */
using PellaLor.Common.Plugin.v1.Server.Web.HttpHandler;
using PellaLor.Common.Web.Controls.Administration;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Administration.Controls.HttpModule;


namespace PellaLor.Exchange.Administration.Controls.HttpModule
{
	public sealed class ExchangeUrlRewrite : EnterpriseUrlRewrite
	{
		public ExchangeUrlRewrite() : base() { }

		protected override UrlRewriteConfigList GetUrlRewriteConfigTypes()
		{
			return (ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current as IAdminInteraction).GetUrlRewriteConfigTypes();
		}
	}
}
