/*
 * Turns a login-assistant request into a short-lived temporary cookie. It looks the user up in the
 * cached enterprise user list, stores that user's name and user group in the cookie, and hands the
 * redirect URL back unchanged.
 */
using System;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1.Client.Web.Controls.LoginAssistant;
using PellaLor.Enterprise.Administration.Controls;

namespace PellaLor.Enterprise.Administration.Controls.HttpModule
{
    public sealed class EnterpriseLoginAssistantUrlRewrite : LoginAssistantUrlRewrite
    {
        #region constants

        /// <summary>
        /// The cookie name is the white-label product short name with "TMP" appended, so it changes
        /// with the configured product name.
        /// </summary>
        public static string TEMPORARY_LOGIN_ASSISTANT_COOKIE_NAME
        {
            get { return WhitelabelConfiguration.ProductShortName + "TMP"; }
        }

        #endregion

        /// <summary>
        /// An unknown user ID sets no cookie, but the same redirect URL is still returned. When
        /// set, the cookie expires two minutes after the current local time.
        /// </summary>
        protected override string AssistLoginOfUser(Guid uniqueUserID, string redirectUrl)
        {
            PellaLor.Common.Plugin.v1.UserDirectory.IPluginUser user = EnterpriseCacheManager.GetUserList(true).GetUser(uniqueUserID);
            if (user != null)
                EnterpriseSecurityManager.SetLoginAssistantCookie(user.Username, user.UsergroupID, TEMPORARY_LOGIN_ASSISTANT_COOKIE_NAME, System.DateTime.Now.AddMinutes(2));
            return redirectUrl;
        }
    }
}
