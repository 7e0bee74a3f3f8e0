/*
 * Serves the login web methods "login", "remember", "logout" and "sessionkeepalive", chosen by the
 * context name. Login accepts only JSON POSTs and decrypts the submitted fields. It resolves the
 * usergroup when that field is shown, then re-encrypts the credentials with the admin service's
 * public key and asks that service to log in. Any returned security type other than Anonymous or
 * User writes the authentication ticket and renews the session. "remember" reads a saved username
 * and usergroup from cookies to prefill the form. The handler needs no authentication and never
 * caches.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Web.Controls.ClientCookieData;
using PellaLor.Common.Web.WebMethods.Security;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.HttpModules;
using PellaLor.Enterprise.Administration.Pages.Login.JSON;
using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.UserDirectory;
using HttpVerbEnum = PellaLor.Common.Net.Http.HttpVerbEnum;

namespace PellaLor.Enterprise.Administration.Pages.Login
{
    public abstract class EnterpriseLoginWebMethodHandler : EnterpriseWebMethodRequestHandler
    {
        private const string METHOD_PERFORMLOGIN = "login";
        private const string METHOD_GET_REMEMBERED_DETAILS = "remember";
        private const string METHOD_LOGOUT = "logout";
        private const string METHOD_SESSION_KEEP_ALIVE = "sessionkeepalive";

        protected EnterpriseLoginWebMethodHandler()
        {
        }

        /// <summary>
        /// Each name must match one of the switch cases below; otherwise requests for it reach the
        /// default branch and fail as not found.
        /// </summary>
        public override string[] SupportedWebMethodNames => new[] { METHOD_PERFORMLOGIN, METHOD_GET_REMEMBERED_DETAILS, METHOD_LOGOUT, METHOD_SESSION_KEEP_ALIVE };

        public override bool RequiresAuthentication => false;

        protected override bool SupportsCaching => false;

        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
        {
            switch (handlerContext.ContextName)
            {
                case METHOD_PERFORMLOGIN:
                    return PerformLogin(handlerContext);

                case METHOD_GET_REMEMBERED_DETAILS:
                    return GetRememberedDetails(handlerContext);

                case METHOD_LOGOUT:
                    return LogOut(handlerContext);

                case METHOD_SESSION_KEEP_ALIVE:
                    return SessionKeepAlive(handlerContext);

                default:
                    // An unknown method name surfaces as a JSON error carrying Not_Found rather
                    // than as a status return.
                    throw new JSONException("Unknown method name", HttpErrorCodeEnum.Not_Found);
            }
        }

        /// <summary>
        /// True only when the installation uses username-and-password login with the internal user
        /// directory and the usergroup count is not 2. Missing installation details give false, and
        /// any exception leaves the initial true in place.
        /// </summary>
        private static bool ShowUsergroupName()
        {
            var result = true;
            if (result)
            {
                try
                {
                    var installationDetails = EnterpriseCacheManager.GetInstallationDetails();
                    if (installationDetails != null)
                    {
                        result = installationDetails.LoginType == EnterpriseLoginTypeEnum.UsernameAndPassword &&
                            installationDetails.UserDirectoryType == UserDirectoryTypeEnum.Internal &&
                            EnterpriseCacheManager.GetUsergroups().Count != 2;
                    }
                    else
                    {
                        result = false;
                    }
                }
                catch
                {
                }
            }

            return result;
        }

        /// <summary>
        /// A null installation-details result makes the property access throw, which the catch
        /// turns into true, so the link is shown whenever the details cannot be read.
        /// </summary>
        private static bool ShowForgotPassword()
        {
            try
            {
                return EnterpriseCacheManager.GetInstallationDetails().UserDirectoryType == UserDirectoryTypeEnum.Internal;
            }
            catch
            {
                return true;
            }
        }

        private static HttpErrorCodeEnum GetRememberedDetails(EnterpriseWebMethodContext handlerContext)
        {
            // Lookup order is the login assistant cookie first, then temporary assistant data,
            // then permanent assistant data in the client cookie data; the first hit wins.
            var result = EnterpriseSecurityManager.GetLoginAssistantCookie(handlerContext.Context, out var username, out var usergroupID);
            if (!result)
            {
                if (handlerContext.ClientCookieData.TryGetSerializableData<EnterpriseTemporaryLoginAssistantData>(out var data))
                {
                    username = data.Username;
                    usergroupID = data.UsergroupID;
                    result = true;
                }
                else
                {
                    if (handlerContext.ClientCookieData.TryGetSerializableData<EnterpriseLoginAssistantData>(out var data2))
                    {
                        username = data2.Username;
                        usergroupID = data2.UsergroupID;
                        result = true;
                    }
                }
            }

            if (result)
            {
                // A remembered usergroup ID that no longer resolves falls through to the empty
                // response, so no username is returned without its group.
                var usergroupName = EnterpriseCacheManager.GetUsergroups().GetUsergroup(usergroupID);
                if (usergroupName != null)
                {
                    return JSONHelper.OutputJSON(handlerContext, new LoginInitializationData(username, usergroupName.Name, ShowUsergroupName(), ShowForgotPassword()));
                }
            }

            // Even with nothing remembered, both display flags are still computed so the form
            // knows which fields to show.
            return JSONHelper.OutputJSON(handlerContext, new LoginInitializationData(null, null, ShowUsergroupName(), ShowForgotPassword()));
        }

        private static HttpErrorCodeEnum LogOut(EnterpriseWebMethodContext handlerContext)
        {
            handlerContext.PerformLogOut();
            return HttpErrorCodeEnum.No_Content;
        }

        private static HttpErrorCodeEnum PerformLogin(EnterpriseWebMethodContext handlerContext)
        {
            // Checked in this order: a non-POST gets 405 before the content type is looked at, and
            // that check gives 415.
            if (handlerContext.HttpVerb != HttpVerbEnum.POST)
            {
                return HttpErrorCodeEnum.Method_Not_Allowed;
            }

            // IndexOf lets values with parameters such as "application/json; charset=utf-8" pass.
            if (handlerContext.ContentType.IndexOf("application/json", StringComparison.InvariantCultureIgnoreCase) == -1)
            {
                return HttpErrorCodeEnum.Unsupported_Media_Type;
            }

            ClientCookieDataManager clientCookieData = handlerContext.ClientCookieData;
            // The posted fields arrive encrypted, and Decrypt replaces them in place before they
            // are read below.
            var data = JSONHelper.FromJSON<LoginData>(handlerContext).Decrypt();
            string usergroupName = data.UsergroupName;
            string username = data.Username;
            string password = data.Password;
            bool remember = data.RememberMe;
            // When remember is off, both assistant cookies and the "rl" and "rlt" values are
            // cleared, even if this login attempt then fails.
            if (!remember)
            {
                EnterpriseSecurityManager.ClearLoginAssistantCookie();
                EnterpriseSecurityManager.ClearLoginAssistantCookie(EnterpriseLoginAssistantUrlRewrite.TEMPORARY_LOGIN_ASSISTANT_COOKIE_NAME);
                clientCookieData.RemoveValue("rl");
                clientCookieData.RemoveValue("rlt");
            }

            // Empty credentials return 401 only after the cookie clearing above has run.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                return HttpErrorCodeEnum.Unauthorized;
            }

            // When the usergroup field is hidden, the ID stays Guid.Empty and is sent to the
            // service unchanged.
            var usergroupId = Guid.Empty;
            if (ShowUsergroupName())
            {
                foreach (var usergroup in EnterpriseCacheManager.GetUsergroups())
                {
                    // Names are compared case-insensitively and only the first match is
                    // considered. If that group has a DeleteTime set, the loop stops with
                    // Guid.Empty, and the request gets 401.
                    if (Functions.StringCompareIgnoreCase(usergroup.Name, usergroupName))
                    {
                        if (usergroup.DeleteTime != DateTime.MinValue)
                        {
                            break;
                        }

                        usergroupId = usergroup.UsergroupID;
                        break;
                    }
                }

                if (usergroupId == Guid.Empty)
                {
                    return HttpErrorCodeEnum.Unauthorized;
                }
            }

            // The first two elements of the returned key are passed to each encryption call, so
            // both values travel encrypted under the service's key rather than the one used by the
            // browser.
            var parameters = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetPublicKey();
            var logonUserInformation = new LogonUserInformationLogonInfo(
                EncryptionProvider.Current.AsymmetricEncryptString(username, parameters[0], parameters[1]),
                EncryptionProvider.Current.AsymmetricEncryptString(password, parameters[0], parameters[1]),
                true, usergroupId);

                var result = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.Login(logonUserInformation);
                if (result != null)
            {
                switch (result.SecurityType)
                {
                    // Anonymous and User results are refused here; every other security type, such
                    // as Administrator, continues to establish a session.
                    case SecurityTypeEnum.Anonymous:
                    case SecurityTypeEnum.User:
                        return HttpErrorCodeEnum.Unauthorized;

                    default:
                        PerformLogin(clientCookieData, result.UniqueID, result.SecurityType, result.UsergroupID, result.LanguageID, result.Username, handlerContext.Context);

                        // Updating the context lets the rest of this request use the signed-in
                        // user's language and usergroup.
                        handlerContext.LanguageID = result.LanguageID;
                        handlerContext.UsergroupID = result.UsergroupID;
                        // Assistant data is written only after a successful login, and it stores
                        // the username and usergroup the service returned, not the typed ones.
                        if (remember)
                        {
                            clientCookieData.WriteSerializableData(new EnterpriseLoginAssistantData(result.Username, result.UsergroupID));
                        }
                        return HttpErrorCodeEnum.No_Content;
                }
            }

            return HttpErrorCodeEnum.Unauthorized;
        }

       /// <summary>
       /// Writes the full authentication ticket plus separate uniqueID and securityType values,
       /// then renews the session timeout. HttpContext.Current is used when no context is passed,
       /// which suits callers elsewhere in the assembly.
       /// </summary>
       internal static void PerformLogin(ClientCookieDataManager clientCookieData, Guid uniqueID, SecurityTypeEnum securityType, Guid usergroupID, int languageID, string username, System.Web.HttpContext context = null)
        {
            clientCookieData.WriteSerializableData(new EnterpriseAuthenticationTicket(uniqueID, securityType, usergroupID, languageID, username));

            clientCookieData.WriteGuid("uniqueID", uniqueID);
            clientCookieData.WriteInt32("securityType", (int)securityType);

            EnterpriseSessionManagement.RenewSessionTimeout(context != null ? context : System.Web.HttpContext.Current);
        }

        private static HttpErrorCodeEnum SessionKeepAlive(EnterpriseWebMethodContext handlerContext)
        {
            // Only a session that is still valid is extended, so an expired one is not revived.
            // The response is 204 either way.
            if (EnterpriseSessionManagement.IsValidSession(handlerContext.Context))
            {
                EnterpriseSessionManagement.RenewSessionTimeout(handlerContext.Context);
            }

            return HttpErrorCodeEnum.No_Content;
        }
    }
}
