namespace PellaLor.Common.Plugin.v1.Client.Web.HttpHandler
{
    /// <summary>
    /// A URL rewrite configuration of the older administration: the URLs it takes (exact, or regular
    /// expressions whose groups become the parameters) and the URL each one is rewritten to. The rewrite
    /// index selects an entry in UrlRewriteList.
    /// </summary>
    public interface IUrlRewriteConfig
    {
        string[] UrlRewriteList { get; }

        string RewriteUrl(int rewriteIndex, params string[] parameters);
    }
}
