/*
 * Adds warning pop-ups to an enterprise page before it renders, for solution administrators only:
 * one when the cached installation details list Exchange server version updates, and one when the
 * cached Windows update entry list is not empty. Both checks use the same throttle, with one
 * cookie per check counting the loads on which the pop-up was offered. The pop-up appears on up to
 * three loads and is then held back until that cookie expires, five minutes after its last write.
 * Pages derived from ExchangeBasePage can switch either check off.
 */
namespace PellaLor.Exchange.Administration.Controls
{
    using PellaLor.Common.Web.Controls;
    using PellaLor.Enterprise.Administration.Controls;
    using PellaLor.Enterprise.Platform.MicrosoftUpdate;
    using PellaLor.Enterprise.Plugin.v1.Client.Service.MicrosoftUpdateMonitor;
    using PellaLor.Exchange.Administration.Resources.Text;
    using PellaLor.Exchange.Data;
    using PellaLor.Exchange.Platform.Exchange.Server;
    using System;
    using System.Globalization;
    using System.Web;


    public sealed class ExchangeBasePagePreRenderChecker : IEnterpriseBasePagePreRenderChecker
    {

        public void PerformPreRenderChecks(EnterpriseBasePage page, PopUpBoxManager popUpManager)
        {
            // The version check runs first, so when both conditions hold the Exchange pop-up is
            // created before the Windows update one; each check keeps its own cookie, so the two
            // throttle independently.
            CheckForExchangeVersionUpdate(page, popUpManager);
            CheckForWindowsUpdateEntries(page, popUpManager);
        }

        private static void CheckForWindowsUpdateEntries(EnterpriseBasePage page, PopUpBoxManager popUpManager)
        {
            // Non-administrators never see this pop-up, and no cookie is read or written for them.
            if (EnterpriseSecurityManager.IsSolutionAdministrator)
            {
                // Only ExchangeBasePage pages can opt out, through the property or DisablePopUps;
                // any other EnterpriseBasePage skips both tests and always goes on to the
                // throttle.
                if (page is ExchangeBasePage)
                {
                    if (!(page as ExchangeBasePage).CheckForWindowsUpdateEntries || page.DisablePopUps)
                    {
                        return;
                    }
                }
                bool refresh = false;

                int refreshCount = 1;
                bool show = true;

                HttpCookie cookie = HttpContext.Current.Request.Cookies["SFCheckWindowsUpdateEntries"];
                if (cookie != null)
                {
                    // Trace: with no cookie, 1 is written; a cookie of 1 becomes 2 and one of 2
                    // becomes 3, each rewritten and shown; a cookie of 3 or more is left as is and
                    // the pop-up hidden.
                    if (int.TryParse(cookie.Value, out refreshCount))
                    {
                        if (refreshCount < 3)
                        {
                            refresh = true;
                            refreshCount++;
                        }
                        else
                        {
                            show = false;
                        }
                    }
                    else
                    {
                        // An unparsable value restarts the count at 1 rather than hiding the
                        // pop-up.
                        refresh = true;
                        refreshCount = 1;
                    }
                }
                else
                {
                    refresh = true;
                    refreshCount = 1;
                }

                if (refresh)
                {
                    cookie = new HttpCookie("SFCheckWindowsUpdateEntries", refreshCount.ToString(CultureInfo.InvariantCulture));
                    // Each write moves the expiry to five minutes from now, so the quiet period
                    // starts after the third showing; once the cookie is gone the count starts
                    // again from 1.
                    cookie.Expires = DateTime.Now.AddMinutes(5);
                    HttpContext.Current.Response.Cookies.Add(cookie);

                    show = true;
                }

                if (show)
                {
                    // A null or empty list creates no pop-up, but the cookie count has already
                    // been advanced on this load.
                    WindowsUpdateEntryList windowsUpdateEntryList = EnterpriseCacheManager.GetWindowsUpdateEntryList(true, page.LanguageID);
                    if (windowsUpdateEntryList != null)
                    {
                        if (windowsUpdateEntryList.Count != 0)
                        {
                            string popUpHead = WindowsUpdateMonitorServiceTextResource.GetText(page.LanguageID, 11);
                            string popUpText = WindowsUpdateMonitorServiceTextResource.GetText(page.LanguageID, 13);
                            string img = ASPNetHelper.GetSolutionWebImage("warningicon.png");
                            popUpManager.CreatePopUpBox("WindowsUpdateEntries", popUpHead, popUpText, img, true);
                        }
                    }
                }
            }
        }

        private static void CheckForExchangeVersionUpdate(EnterpriseBasePage page, PopUpBoxManager popUpManager)
        {
            if (EnterpriseSecurityManager.IsSolutionAdministrator)
            {
                if (page is ExchangeBasePage)
                {
                    if (!(page as ExchangeBasePage).CheckForExchangeVersionUpdate || page.DisablePopUps)
                    {
                        return;
                    }
                }
                bool refresh = false;

                int refreshCount = 1;
                bool show = true;

                // Same throttle as the Windows update check, under its own cookie name, so counts
                // for the two pop-ups never mix.
                HttpCookie cookie = HttpContext.Current.Request.Cookies["SFCheckExchangeVersionUpdate"];
                if (cookie != null)
                {
                    if (int.TryParse(cookie.Value, out refreshCount))
                    {
                        if (refreshCount < 3)
                        {
                            refresh = true;
                            refreshCount++;
                        }
                        else
                        {
                            show = false;
                        }
                    }
                    else
                    {
                        refresh = true;
                        refreshCount = 1;
                    }
                }
                else
                {
                    refresh = true;
                    refreshCount = 1;
                }

                if (refresh)
                {
                    cookie = new HttpCookie("SFCheckExchangeVersionUpdate", refreshCount.ToString(CultureInfo.InvariantCulture));
                    cookie.Expires = DateTime.Now.AddMinutes(5);
                    HttpContext.Current.Response.Cookies.Add(cookie);

                    show = true;
                }

                if (show)
                {
                    // The as cast yields null when the cached details are not
                    // InstallationDetailsEx; that case, like a null or empty
                    // UpdateExchangeServerVersionInfoList, creates no pop-up.
                    InstallationDetailsEx installationDetails = EnterpriseCacheManager.GetInstallationDetails(true) as InstallationDetailsEx;
                    if (installationDetails != null)
                    {
                        ExchangeServerVersionInfo[] updateExchangeServerVersionInfos = installationDetails.UpdateExchangeServerVersionInfoList;
                        if (updateExchangeServerVersionInfos != null)
                        {
                            if (updateExchangeServerVersionInfos.Length != 0)
                            {
                                string popUpHead = ExchangeHelpDiagnosticsTextResources.GetText(page.LanguageID, ExchangeHelpDiagnosticsTextResources.TextIDExchangeDiagnostics);
                                string popUpText = ExchangeHelpDiagnosticsTextResources.GetText(page.LanguageID, ExchangeHelpDiagnosticsTextResources.TextIDMicrosoftExchangeVersionUpdateInfo);
                                string img = ASPNetHelper.GetSolutionWebImage("warningicon.png");
                                popUpManager.CreatePopUpBox("ExchangeVersionUpdate", popUpHead, popUpText, img, true);
                            }
                        }
                    }
                }
            }
        }

    }
}
