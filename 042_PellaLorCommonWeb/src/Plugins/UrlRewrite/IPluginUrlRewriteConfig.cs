/*
 * Exposes a list of rewrite URLs and builds a rewritten URL from an index, cookie data and
 * parameters.
 */
using PellaLor.Common.Web.Controls.ClientCookieData;

namespace PellaLor.Common.Web.Plugins.UrlRewrite
{
	public interface IPluginUrlRewriteConfig
	{
		string[] UrlRewriteList { get; }

		string RewriteUrl(ClientCookieDataManager clientDataManager, int rewriteIndex, params string[] parameters);
	}
}
