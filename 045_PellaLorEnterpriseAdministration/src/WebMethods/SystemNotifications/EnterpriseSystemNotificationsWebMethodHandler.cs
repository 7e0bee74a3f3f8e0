/*
 * Builds the list of system notifications a client asks for by bitmask and returns it as JSON. A
 * GET to systemnotification reads the notificationType request value, runs the license, Windows
 * update and installation-blocked checks whose bits are set, each appending to one shared list,
 * then sorts the list and writes it out. Each check applies its own permission test, so a set bit
 * can still yield nothing. The class is abstract and receives its license helper from a subclass;
 * the dispatcher and the license and blocked checks are virtual, so subclasses can extend them.
 */
using System;
using System.Collections.Generic;

using PellaLor.Common.Net.Http;
using PellaLor.Common.Web;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Pages.Administration.ProductKeys;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.WebMethods.SystemNotifications.JSON;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Platform.MicrosoftUpdate;
using PellaLor.Enterprise.Plugin.v1.Client.Service.MicrosoftUpdateMonitor;
using PellaLor.Common.License;

namespace PellaLor.Enterprise.Administration.WebMethods.SystemNotifications
{
    public abstract class EnterpriseSystemNotificationsWebMethodHandler : EnterpriseWebMethodRequestHandler
    {
        #region fields
        /// <summary>
        /// Supplied by the subclass constructor and used only by CheckForValidLicenseNotification
        /// to classify product keys.
        /// </summary>
        private readonly EnterpriseLicenseHelper _licenseHelper;
        #endregion fields

        #region consts
        /// <summary>
        /// Bit flags combined in the notificationType request value; for example 5 is 0x04 | 0x01
        /// and asks for the license and Windows update checks but not the blocked check.
        /// </summary>
        private const int _checkForWindowsUpdateEntries = 0x01;
        private const int _checkIfInstallationBlocked = 0x02;
        private const int _checkForValidLicense = 0x04;
        private const string METHOD_SYSTEM_NOTIFICATION = "systemnotification";
        #endregion consts

        #region consctructor
        protected EnterpriseSystemNotificationsWebMethodHandler(EnterpriseLicenseHelper LicenseHelper)
        {
            _licenseHelper = LicenseHelper;
        }
        #endregion consctructor

        #region override
        public override string[] SupportedWebMethodNames { get { return new string[] { METHOD_SYSTEM_NOTIFICATION }; } }

        public override bool RequiresAuthentication { get { return false; } }

        protected override bool SupportsCaching { get { return false; } }

        /// <summary>
        /// Only a GET to systemnotification is served; other verbs break out of the switch and,
        /// like unknown names, get Not_Found.
        /// </summary>
        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
        {
            switch (handlerContext.ContextName)
            {
                case METHOD_SYSTEM_NOTIFICATION:

                    HttpVerbEnum method = handlerContext.HttpVerb;

                    if (method == HttpVerbEnum.GET)
                    {
                        return this.GetSystemNotifications(handlerContext);
                    }

                    break;
            }

            return HttpErrorCodeEnum.Not_Found;
        }


        /// <summary>
        /// Tests each flag with a bitwise AND and runs the matching check. The checks always run in
        /// the order license, Windows update, installation blocked, whatever the bit order; -1 has
        /// every bit set and so requests all three.
        /// </summary>
        protected virtual void GetSystemNotifications(EnterpriseWebMethodContext handlerContext, List<SystemNotificationInfo> list, int notificationTypesRequested)
        {
            if ((notificationTypesRequested & _checkForValidLicense) == _checkForValidLicense)
            {
                CheckForValidLicenseNotification(handlerContext, list);
            }

            if ((notificationTypesRequested & _checkForWindowsUpdateEntries) == _checkForWindowsUpdateEntries)
            {
                CheckForWindowsUpdateEntries(handlerContext, list);
            }

            if ((notificationTypesRequested & _checkIfInstallationBlocked) == _checkIfInstallationBlocked)
            {
                CheckIfInstallationBlockedNotification(handlerContext, list);
            }
        }

        /// <summary>
        /// Requires IsAdministrationAllowed; adds one Alert with no message text and the default
        /// 30000 ms timeout when the cached installation details exist and report the license as
        /// disabled.
        /// </summary>
        protected virtual void CheckIfInstallationBlockedNotification(EnterpriseWebMethodContext handlerContext, List<SystemNotificationInfo> list)
        {
            if (EnterpriseSecurityManager.IsAdministrationAllowed)
            {
                InstallationDetails installationDetails = EnterpriseCacheManager.GetInstallationDetails(true);

                if (installationDetails != null && installationDetails.IsLicenseDisabled)
                {
                    list.Add(new SystemNotificationInfo(
                                                        EnterpriseMessageTypeEnum.InstallationBlocked,
                                                        NotificationTypeEnum.Alert,
                                                        null,
                                                        SystemNotificationInfo.DEFAULT_TIMEOUT_MILLISECONDS));
                }
            }
        }

        /// <summary>
        /// For Root users only, turns the cached license data into up to three notices: missing and
        /// expired licenses carry NO_TIMEOUT (0), while about-to-expire falls back to the
        /// constructor's default of 30000 ms. Expired is the only Error, so after sorting it comes
        /// ahead of the warnings.
        /// </summary>
        protected virtual void CheckForValidLicenseNotification(EnterpriseWebMethodContext handlerContext, List<SystemNotificationInfo> list)
        {
            // only show messages regarding license validity when admin
            if (handlerContext.UserSecurityType == SecurityTypeEnum.Root)
            {
                LicenseDataList licenseData = EnterpriseCacheManager.GetLicenseData(true);

                // An empty license list is reported as a possible network problem and ends the
                // check early, so product keys are never validated against an empty list.
                if (licenseData.Count == 0)
                {
                    string message = EnterpriseBasePageTextResources.GetText(handlerContext.LanguageID, 2, Guid.Empty);

                    list.Add(new SystemNotificationInfo(
                                                        EnterpriseMessageTypeEnum.PossibleNetworkConnectionProblem,
                                                        NotificationTypeEnum.Warning,
                                                        message,
                                                        SystemNotificationInfo.DEFAULT_TIMEOUT_MILLISECONDS));

                    return;
                }

                bool hasExpired;
                bool isAboutToExpire;
                bool isMissingValidLicense;

                // Validate product keys
                _licenseHelper.ValidateProductKeys(out hasExpired, out isAboutToExpire, out isMissingValidLicense, licenseData, Guid.Empty);

                if (isMissingValidLicense)
                {
                    // The message is HTML: a level-5 heading holding the localized warning
                    // caption, followed by the localized text.
                    string message = "<h5>" + CommonPhrases.GetText(handlerContext.LanguageID, CommonPhrases.WarningCaption) + "</h5>" + EnterpriseBasePageTextResources.GetText(handlerContext.LanguageID, 5, Guid.Empty);

                    list.Add(new SystemNotificationInfo(
                                                        EnterpriseMessageTypeEnum.MissingValidLicenses,
                                                        NotificationTypeEnum.Warning,
                                                        message,
                                                        SystemNotificationInfo.NO_TIMEOUT));
                }

                if (hasExpired)
                {
                    string message = "<h5>" + CommonPhrases.GetText(handlerContext.LanguageID, CommonPhrases.WarningCaption) + "</h5>" + EnterpriseBasePageTextResources.GetText(handlerContext.LanguageID, 3, Guid.Empty);

                    list.Add(new SystemNotificationInfo(
                                                        EnterpriseMessageTypeEnum.LicenseExpired,
                                                        NotificationTypeEnum.Error,
                                                        message,
                                                        SystemNotificationInfo.NO_TIMEOUT));
                }

                if (isAboutToExpire)
                {
                    string message = "<h5>" + CommonPhrases.GetText(handlerContext.LanguageID, CommonPhrases.WarningCaption) + "</h5>" + EnterpriseBasePageTextResources.GetText(handlerContext.LanguageID, 4, Guid.Empty);

                    list.Add(new SystemNotificationInfo(
                                                        EnterpriseMessageTypeEnum.LicenseAboutToExpire,
                                                        NotificationTypeEnum.Warning,
                                                        message));
                }
            }
        }

        /// <summary>
        /// Private and static, so unlike the other checks it cannot be overridden. For solution
        /// administrators only, a cookie holds the earliest UTC time for the next check: if it is
        /// missing or already past, it is set three minutes ahead before the entry list is fetched.
        /// Example: a check at 10:00 writes 10:03, a request at 10:02 skips, and one at 10:04 runs
        /// again.
        /// </summary>
        private static void CheckForWindowsUpdateEntries(EnterpriseWebMethodContext handlerContext, List<SystemNotificationInfo> list)
        {
            // only show message regarding windows updates when admin
            if (EnterpriseSecurityManager.IsSolutionAdministrator)
            {
                DateTime runCheck;

                if (!handlerContext.ClientCookieData.TryGetDateTime("chkWindowsUpdate", out runCheck) || runCheck < DateTime.UtcNow)
                {
                    // Advanced before the fetch, so the three-minute throttle applies even when
                    // the fetched list turns out null or empty.
                    handlerContext.ClientCookieData.WriteDateTime("chkWindowsUpdate", DateTime.UtcNow.AddMinutes(3), false);

                    WindowsUpdateEntryList entryList = EnterpriseCacheManager.GetWindowsUpdateEntryList(true, handlerContext.LanguageID);

                    // Only a non-empty list produces a warning; null and empty lists add nothing.
                    if (entryList != null && entryList.Count != 0)
                    {
                        string message = WindowsUpdateMonitorServiceTextResource.GetText(handlerContext.LanguageID, 13);

                        list.Add(new SystemNotificationInfo(
                                                            EnterpriseMessageTypeEnum.WindowsUpdate,
                                                            NotificationTypeEnum.Warning,
                                                            message,
                                                            SystemNotificationInfo.DEFAULT_TIMEOUT_MILLISECONDS));
                    }
                }
            }
        }
        #endregion override

        #region helper method
        /// <summary>
        /// Reads notificationType with int.MinValue as the fallback; when the fallback comes back,
        /// or no check added anything, the answer is No_Content. Otherwise the list is sorted with
        /// SystemNotificationInfo.CompareTo, which puts Error notices before all others, and
        /// written as JSON. List.Sort is not stable, so among equal notices the order may differ
        /// from the order they were added.
        /// </summary>
        private HttpErrorCodeEnum GetSystemNotifications(EnterpriseWebMethodContext handlerContext)
        {
            int notificationTypesRequested = handlerContext.GetRequestValue("notificationType", int.MinValue);

            if (notificationTypesRequested != int.MinValue)
            {
                List<SystemNotificationInfo> list = new List<SystemNotificationInfo>();

                GetSystemNotifications(handlerContext, list, notificationTypesRequested);

                if (list.Count != 0)
                {
                    list.Sort();

                    return JSONHelper.OutputJSON(handlerContext, list);
                }
            }

            return HttpErrorCodeEnum.No_Content;
        }
        #endregion helper method
    }
}
