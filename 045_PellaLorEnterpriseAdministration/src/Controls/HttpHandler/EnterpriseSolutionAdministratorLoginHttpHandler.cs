/*
 * Signs in the built-in solution administrator from a local request that carries an encrypted
 * token. The e parameter is decrypted using the hex-decoded s value. The result must split on
 * colons into a file-time timestamp within five minutes of now and the literal
 * SolutionAdministratorLogin. On success, a forms-authentication ticket for the master
 * administrator in the global usergroup is issued as a cookie and the browser is redirected. Any
 * other outcome, including an exception, logs the current user out.
 */
using System;
using System.Web;
using System.Web.Security;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Security;
using PellaLor.Enterprise.Administration.Controls;

namespace PellaLor.Enterprise.Administration.Controls.HttpHandler
{
    /// <summary>
    /// Logs in the 'Solution Administrator'.
    /// </summary>
    public sealed class EnterpriseSolutionAdministratorLoginHttpHandler : IHttpHandler
    {
        #region Constants

        /// <summary>
        /// Allowed time difference in minutes.
        /// </summary>
        private const int ALLOWED_TIMEDIFFERENCE_MINUTES = 5;

        /// <summary>
        /// Handler name.
        /// </summary>
        public const string HANDLER_NAME = "SolutionAdministratorLoginHttpHandler";

        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EnterpriseSolutionAdministratorLoginHttpHandler"/> class.
        /// Default constructor.
        /// </summary>
        public EnterpriseSolutionAdministratorLoginHttpHandler()
        {
        }

        #endregion
        #region IHttpHandler Members

        /// <summary>
        /// Processes an incoming web request.
        /// </summary>
        /// <param name="context">Current HTTP context.</param>
        public void ProcessRequest(HttpContext context)
        {
            // This flag stays false unless every check passes; the block after the try logs out
            // whenever it is false.
            bool solutionAdministratorLogIn = false;
            try
            {
                string encrypted = context.Request.QueryString["e"];
                string hashed = context.Request.QueryString["s"];

                // Validate request
                if (!string.IsNullOrEmpty(encrypted) && !string.IsNullOrEmpty(hashed) && context.Request.IsLocal)
                {
                    string[] decrypted = Cryptography.SymmetricDecryptStringSF(encrypted, Conversion.ConvertHexToString(hashed)).Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    // Empty segments are removed, so exactly two non-empty parts are required, in
                    // the form timestamp:SolutionAdministratorLogin.
                    if (decrypted.Length == 2)
                    {
                        TimeSpan diff = DateTime.UtcNow - DateTime.FromFileTimeUtc(Convert.ToInt64(decrypted[0]));
                        // Because the absolute value is used, timestamps up to five minutes in the
                        // future are also accepted; a non-numeric timestamp throws and ends in
                        // logout.
                        if (Math.Abs(diff.TotalMinutes) < ALLOWED_TIMEDIFFERENCE_MINUTES)
                        {
                            if (decrypted[1] == @"SolutionAdministratorLogin")
                            {
                                solutionAdministratorLogIn = true;

                                // Get language from defaults if possible
                                int languageID = 2057; // Default to British English
                                // Any failure while reading the default usergroup's language falls
                                // back to 2057.
                                try
                                {
                                    languageID = EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(PluginUsergroupConstants.DEFAULT_USERGROUPID).DefaultLanguageID;
                                }
                                catch { languageID = 2057; }

                                FormsAuthenticationTicket authenticationTicket = EnterpriseSecurityManager.CreateAuthenticationTicket(EnterpriseSecurityManager.SOLUTION_ADMINISTRATOR_GUID, SecurityTypeEnum.MasterAdministrator, PluginUsergroupConstants.GLOBAL_USERGROUPID, languageID, "Solution Administrator");

                                // The ticket is stored under the configured forms cookie name, so
                                // forms authentication can read it on later requests.
                                context.Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(authenticationTicket)));

                                // p, when present, is passed on to the site root as the param
                                // value; otherwise the front page is the target.
                                string destination = context.Request.QueryString["p"];
                                if (!string.IsNullOrEmpty(destination))
                                {
                                    context.Response.Buffer = true;
                                    // Redirect with false does not end the response here;
                                    // CompleteRequest below finishes it.
                                    context.Response.Redirect(@"/?param=" + destination, false);
                                }
                                else
                                {
                                    context.Response.Buffer = true;
                                    context.Response.Redirect(@"/frontpage.aspx", false);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Decryption, parsing and ticket errors all end here and lead to logout.
                solutionAdministratorLogIn = false;
            }
            if (!solutionAdministratorLogIn)
            {
                EnterpriseSecurityManager.Logout();
            }
            context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Is this handler reusable.
        /// </summary>
        public bool IsReusable { get { return true; } }

        #endregion
    }
}
