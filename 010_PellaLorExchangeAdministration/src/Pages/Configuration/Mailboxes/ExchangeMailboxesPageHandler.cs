/*
 * Renders the mailboxes configuration page. It combines the page template with a bottom section
 * that contains a refresh button only when the installation uses an LDAP user directory. The
 * template, the bottom block and the page's custom script are appended to the handler context in
 * that order. Browser caching uses an etag built from the handler name, an Active Directory flag
 * and the response language.
 */
namespace PellaLor.Exchange.Administration.Pages.Configuration.Mailboxes
{
  using System;

  using PellaLor.Common.Net.Http;
  using PellaLor.Common.Web;
  using PellaLor.Enterprise.Administration.Controls;
  using PellaLor.Enterprise.Administration.Pages;
  using PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes;
  using PellaLor.Enterprise.Administration.Resources.Text;
  using PellaLor.Enterprise.UserDirectory;
  using PellaLor.Exchange.Administration.Controls;

  internal sealed class ExchangeMailboxesPageHandler : EnterpriseMailboxesPageHandler
  {
    internal ExchangeMailboxesPageHandler() { }

    protected override HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext)
    {
      string html = GetHtmlTemplate(handlerContext);

      UserDirectoryTypeEnum userDirectoryType = EnterpriseCacheManager.GetInstallationDetails(true).UserDirectoryType;
      string responseString = string.Empty;

      // For every directory type other than LDAP, responseString stays empty, so the bottom
      // template is filled with nothing.
      switch (userDirectoryType)
      {
        case UserDirectoryTypeEnum.Ldap:
          // We only need to be able to refresh the users, if we use LDAP.
          responseString = string.Format(
            @"<div class='col-xs-12 text-right'><button class='btn btn-defaul' type='button' id='btnRefreshMailboxes'><span class='site-btn-icon site-icon site-icon-refresh' aria-hidden='true'></span>{0}</button></div>", 
            EnterpriseMailboxesTextResources.GetText(handlerContext.LanguageID, 12));
          break;

        default:
          break;
      }

      // The bottom section is appended before the custom script, so the markup is in place ahead
      // of the script.
      handlerContext.AppendHtml(FormatBottomTemplate(html, responseString));

      handlerContext.AppendCustomJavaScript(GetCustomJavaScript(handlerContext));
      return HttpErrorCodeEnum.OK;
    }

    /// <summary>
    /// Makes the base treat this page as having a bottom template, which ProcessRequestCallback
    /// fills.
    /// </summary>
    protected override Boolean IncludeBottomTemplate { get { return true; } }

    protected override void GetBrowserCacheValues(EnterprisePageHandlerContext handlerContext, out String etag, out Int32 secondsInCache)
    {
      UserDirectoryTypeEnum currentUserDirectoryType = EnterpriseCacheManager.GetInstallationDetails(true).UserDirectoryType;
      //
      // Set etag to match UserDirectory and response language,
      // if UserDirectory type or current response language changes sends a new response
      //
      etag = new EtagBuilder(Name)
        .Append(currentUserDirectoryType == UserDirectoryTypeEnum.ActiveDirectory)
        .Append(handlerContext.LanguageID)
        .ToString();

      secondsInCache = Int32.MinValue;
    }
  }
}
