/*
 * Declares one legacy rewrite pattern and maps it, as index 0, to the site root "/"; any other
 * index yields an empty string.
 */
using PellaLor.Common.Web.Controls.ClientCookieData;
using PellaLor.Common.Web.Plugins.UrlRewrite;

namespace PellaLor.Enterprise.Administration.HttpModules
{
    public sealed class EnterpriseLegacyPagesUrlRewrite : IPluginUrlRewriteConfig
    {
        public string[] UrlRewriteList
        {
            get { return new[] { "SecureLogin.aspx.*" }; }
        }

        public string RewriteUrl(ClientCookieDataManager clientDataManager, int rewriteIndex, params string[] parameters)
        {
            if (rewriteIndex == 0) return "/";

            return string.Empty;
        }
    }
}
