using System.Collections.Specialized;
using PellaLor.Common;
using PellaLor.Common.Net.Http;
using PellaLor.Enterprise.Administration.Resources.Text;

namespace PellaLor.Enterprise.Administration.Pages.Overview.LatestNews
{
  /// <summary>
  /// Latest news page handler
  /// </summary>
  internal sealed class EnterpriseLatestNewsPageHandler : EnterprisePageHandler
  {
    internal EnterpriseLatestNewsPageHandler() : base("latestnews")
    { }

    public override bool RequiresAuthentication
    {
      get { return false; }
    }

    protected override NameValueCollection InitializeI18(int languageID)
    {
      NameValueCollection nvc = new NameValueCollection();

      // The rssurl key is added only when a URL is configured; otherwise the client gets no such
      // key.
      if (!string.IsNullOrEmpty(WhitelabelConfiguration.LatestNewsRSSUrl))
        nvc.Add("rssurl", WhitelabelConfiguration.LatestNewsRSSUrl);

      return nvc;
    }

    protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
    {
      return string.Format(dialogTemplate, EnterpriseLatestNewsTextResources.GetText(languageID, 0)); // Latest news
    }

    /// <summary>
    /// Appends to a page the script that tells the client to check the latest news for its ticker
    /// (the "latestnews" web method): only for a signed-in user, and only when a news feed is
    /// configured, as the latest news page itself shows the feed only then.
    /// </summary>
    internal static void AppendNewsTickerJSCheckScript(EnterprisePageHandlerContext pageContext)
    {
      if (pageContext.IsAuthenticated && !string.IsNullOrEmpty(WhitelabelConfiguration.LatestNewsRSSUrl))
        pageContext.AppendCustomJavaScript("<script type=\"text/javascript\">if(window._sfdata)_sfdata.checkNewsTicker=true;</script>");
    }

    protected override HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext)
    {
      handlerContext.AppendHtml(GetHtmlTemplate(handlerContext));
      handlerContext.AppendCustomJavaScript(GetCustomJavaScript(handlerContext));

      return HttpErrorCodeEnum.OK;
    }
  }
}
