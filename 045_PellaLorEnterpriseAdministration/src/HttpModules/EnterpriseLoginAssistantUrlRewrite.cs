/*
 * Signs a user in through a short-lived cookie when the login assistant resolves a user ID. If the
 * GUID is found in the cached user list, a cookie named from the product short name plus "TMP" is
 * set to expire two minutes from now. The redirect URL is returned unchanged either way.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Web.Controls.ClientCookieData;
using PellaLor.Common.Web.Plugins.UrlRewrite;
using PellaLor.Enterprise.Administration.Controls;

namespace PellaLor.Enterprise.Administration.HttpModules
{
    public sealed class EnterpriseLoginAssistantUrlRewrite : LoginAssistantUrlRewrite<ClientCookieDataManager>, IPluginUrlRewriteConfig
    {
        public static string TEMPORARY_LOGIN_ASSISTANT_COOKIE_NAME
        {
            get { return WhitelabelConfiguration.ProductShortName + "TMP"; }
        }

        protected override string AssistLoginOfUser(ClientCookieDataManager clientDataManager, Guid uniqueUserID, string redirectUrl)
        {
            var user = EnterpriseCacheManager.GetUserList(true).GetUser(uniqueUserID);
            if (user != null)
            {
                var minutes = DateTime.Now.AddMinutes(2);
                EnterpriseSecurityManager.SetLoginAssistantCookie(System.Web.HttpContext.Current, user.Username, user.UsergroupID, minutes, TEMPORARY_LOGIN_ASSISTANT_COOKIE_NAME);
            }

            return redirectUrl;
        }
    }
}
