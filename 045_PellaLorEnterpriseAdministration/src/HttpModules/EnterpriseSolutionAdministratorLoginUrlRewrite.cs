/*
 * Turns a matched SolutionAdministrator URL carrying an encrypted token into a solution
 * administrator login. The rewrite list supplies the e and s query values as the two parameters of
 * RewriteUrl. A local request whose decrypted token holds a recent file-time stamp and the
 * expected marker is logged in. Any other matched request is logged out and sent to the root.
 */
namespace PellaLor.Enterprise.Administration.HttpModules {
    using System;
    using PellaLor.Enterprise.Administration.Controls;
    using PellaLor.Common.Plugin.v1.UserDirectory;
    using PellaLor.Common.Web.Controls.ClientCookieData;
    using PellaLor.Common.Web.Plugins.UrlRewrite;
    using System.Web;
    using PellaLor.Common.Security;
    using PellaLor.Common;
    using PellaLor.Enterprise.Administration.Pages.Login;

    public sealed class EnterpriseSolutionAdministratorLoginUrlRewrite : IPluginUrlRewriteConfig {
        /// <summary>
        /// Allows the time in minutes between sending the login url from the remote server to the local server, in case the clocks are out of sync
        /// </summary>
        private const int ALLOWED_TIMEDIFFERENCE_MINUTES = 5;

        /// <summary>
        /// Only rewrite index 0 with exactly two parameters is handled; any other call returns an
        /// empty string. A successful login returns "?param=" plus the p query value when p is
        /// present, and "/" otherwise; a rejected or failed token also returns "/".
        /// </summary>
        public string RewriteUrl(ClientCookieDataManager clientDataManager, int rewriteIndex, params string[] parameters) {
            if (rewriteIndex == 0 && parameters.Length == 2) {
                var context = HttpContext.Current;
                var loginHandled = false;
                try {
                    var e = parameters[0];
                    var s = parameters[1];
                    // A login is only attempted for requests from the local machine with both
                    // values present.
                    if (!String.IsNullOrEmpty(e) &&
                        !String.IsNullOrEmpty(s) &&
                        context.Request.IsLocal) {
                        // s is hex-decoded into the key that decrypts e, and the plaintext is
                        // split on ':' into a file-time tick count and a marker, with empty pieces
                        // dropped. Bad hex, a failed decryption or a non-numeric count throws into
                        // the catch, which leads to a logout.
                        var data = Cryptography.SymmetricDecryptStringSF(e, Conversion.ConvertHexToString(s)).Split(new Char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                        // Math.Abs accepts stamps within five minutes on either side of the
                        // current UTC time. For example, a stamp 3 minutes ahead passes, while one
                        // 6 minutes old fails.
                        if (data.Length == 2 &&
                            Math.Abs((DateTime.UtcNow - DateTime.FromFileTimeUtc(Convert.ToInt64(data[0]))).TotalMinutes) < ALLOWED_TIMEDIFFERENCE_MINUTES &&
                            data[1] == "SolutionAdministratorLogin") {
                            loginHandled = true;
                            // Falls back to 2057 when the default usergroup or its language cannot
                            // be read.
                            var defaultlcid = 2057;
                            try {
                                defaultlcid = EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(PluginUsergroupConstants.DEFAULT_USERGROUPID).DefaultLanguageID;
                            } catch {
                                defaultlcid = 2057;
                            }
                            EnterpriseLoginWebMethodHandler.PerformLogin(clientDataManager, EnterpriseSecurityManager.SOLUTION_ADMINISTRATOR_GUID, SecurityTypeEnum.EnterpriseAdministrator, PluginUsergroupConstants.GLOBAL_USERGROUPID, defaultlcid, "Solution Administrator", context);
                            var c = context.Request.QueryString["p"];
                            if (!String.IsNullOrEmpty(c)) {
                                return "?param=" + c;
                            }
                        }
                    } 
                }
                catch {
                    loginHandled = false;
                }
                // Any rejected or failed token ends an existing session before redirecting to the
                // root.
                if (!loginHandled) {
                    EnterpriseSecurityManager.Logout();
                }
                return "/";
            }
            return String.Empty;
        }

        public String[] UrlRewriteList {
            get {
                // The two groups capture the e and s query values passed as the two parameters
                // above; s ends at the next '&', where the optional p value follows.
                return new[] { "SolutionAdministrator/\\?e=(.*?)&s=([^&]*)" };
            }
        }
    }
}
