using System;
using System.Text.RegularExpressions;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;

namespace PellaLor.Common.Plugin.v1.Client.Web.Controls
{
    /// <summary>
    /// The older, non-generic rewrite of the login assistant's address (<see cref="LoginAssistant.AssistLoginOfUser(Guid)"/>,
    /// "LoginAssistant.aspx?u=&lt;unique user ID&gt;") of the SMTP edition's site: the site remembers the user for
    /// its login page and sends the browser there.
    /// </summary>
    public abstract class LoginAssistantUrlRewrite : IUrlRewriteConfig
    {
        /// <summary>
        /// The login page of the site, where the browser goes once the user is remembered.
        /// </summary>
        private const string LOGIN_PAGE = "SecureLogin.aspx";

        private static readonly string[] URL_REWRITE_LIST = new string[]
        {
            Regex.Escape(LoginAssistant.LOGIN_ASSISTANT_PAGE + "?" + LoginAssistant.UNIQUE_USER_ID_PARAMETER + "=") + "(.*)"
        };

        public string[] UrlRewriteList
        {
            get { return URL_REWRITE_LIST; }
        }

        /// <summary>
        /// Index 0 with the unique user ID as its one parameter: a value that is no GUID leads to the login page without
        /// remembering anyone. Any other index gives an empty string.
        /// </summary>
        public string RewriteUrl(int rewriteIndex, params string[] parameters)
        {
            if ((rewriteIndex != 0) || (parameters.Length != 1))
                return string.Empty;

            Guid uniqueUserID;
            if (!Guid.TryParse(parameters[0], out uniqueUserID))
                return LOGIN_PAGE;

            return AssistLoginOfUser(uniqueUserID, LOGIN_PAGE);
        }

        /// <summary>
        /// Remembers the user of the given unique ID for the login and returns the address to go on to.
        /// </summary>
        protected abstract string AssistLoginOfUser(Guid uniqueUserID, string redirectUrl);
    }
}
