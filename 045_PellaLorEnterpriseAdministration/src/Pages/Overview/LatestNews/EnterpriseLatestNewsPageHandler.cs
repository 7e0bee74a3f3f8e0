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

    protected override HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext)
    {
      handlerContext.AppendHtml(GetHtmlTemplate(handlerContext));
      handlerContext.AppendCustomJavaScript(GetCustomJavaScript(handlerContext));

      return HttpErrorCodeEnum.OK;
    }
  }
}
