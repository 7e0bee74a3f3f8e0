/*
 * Signs a local caller in as the solution administrator from a one-time link and then redirects
 * the browser. The "e" query value is decrypted with the hex-decoded "s" value into a
 * "timestamp:purpose" pair. A ticket is issued only when the request is local, the pair has
 * exactly two parts, the timestamp is within five minutes of now and the purpose matches. Any
 * other outcome, including an exception, logs the current user out, and every path ends by
 * completing the request.
 */
using System.Web;
using PellaLor.Common.Security;
using System;
using PellaLor.Common.Plugin.v1.UserDirectory;
using System.Web.Management;
using System.Web.Security;

namespace PellaLor.SMTP.Administration.Controls.HttpHandler
{
    public sealed class SolutionAdministratorLoginHttpHandler : IHttpHandler
    {
        #region | Private constants |

        /// <summary>
        /// The window applies in both directions, so a token stamped slightly in the future is also
        /// accepted.
        /// </summary>
        private const int ALLOWED_TIMEDIFFERENCE_MINUTES = 5;

        #endregion

        #region | Public constants |

        public const string HANDLER_NAME = "SolutionAdministratorLoginHttpHandler";

        #endregion

        public SolutionAdministratorLoginHttpHandler()
            : base()
        {
        }

        #region IHttpHandler Members

        public void ProcessRequest(HttpContext context)
        {
            bool Success = false;

            try
            {
                // "e" carries the encrypted token pair, and "s" carries the hex-encoded key it was
                // encrypted with.
                string encryptedTokens = context.Request.QueryString["e"];
                string expectedKey = context.Request.QueryString["s"];

                if (!string.IsNullOrEmpty(encryptedTokens) && !string.IsNullOrEmpty(expectedKey))
                {
                    // Non-local requests skip every step below, so Success stays false and the
                    // caller is logged out.
                    if (context.Request.IsLocal)
                    {
                        // RemoveEmptyEntries drops empty segments, so
                        // "123::SolutionAdministratorLogin" still yields two tokens, while any
                        // extra colon-separated part gives three and is rejected.
                        string[] tokens = Cryptography.SymmetricDecryptStringSF(encryptedTokens,Common.Conversion.ConvertHexToString(expectedKey)).Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                        if (tokens.Length == 2)
                        {
                            // The first token is read as a Windows file time in UTC. For example,
                            // a stamp issued 3 minutes ago gives 3, and a stamp from a clock
                            // running 2 minutes ahead gives -2.
                            TimeSpan ts = DateTime.UtcNow - DateTime.FromFileTimeUtc(Convert.ToInt64(tokens[0]));

                            // Both 3 and -2 pass the absolute check against 5, while a
                            // 6-minute-old stamp or any other purpose text fails.
                            if (Math.Abs(ts.TotalMinutes) < ALLOWED_TIMEDIFFERENCE_MINUTES && tokens[1] == "SolutionAdministratorLogin")
                            {
                                Success = true;

                                // The ticket is built for the fixed administrator identity in the
                                // global user group. Its wrapping in the forms cookie happens on
                                // the next step.
                                FormsAuthenticationTicket ticket = SMTPSecurityManager.CreateAuthenticationTicket(
                                    SMTPSecurityManager.SOLUTION_ADMINISTRATOR_GUID,
                                    SecurityTypeEnum.NonDomain,
                                    PluginUsergroupConstants.GLOBAL_USERGROUPID,
                                    2057,
                                    "Solution Administrator");

                                // The cookie must be added before the redirect so that it is sent
                                // back with the redirect response.
                                context.Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(ticket)));
                                // If "p" is present, its value is passed on unchanged as the
                                // "param" query value of the root page.
                                string parameter = context.Request.QueryString["p"];
                                if (!string.IsNullOrEmpty(parameter))
                                {
                                    // Redirect returns control to application so complete request is needed, with parameter.
                                    context.Response.Buffer = true; context.Response.Redirect("/?param=" + parameter, false);
                                }
                                else
                                {
                                    // returns control to application so complete request is needed.
                                    context.Response.Buffer = true; context.Response.Redirect("/frontpage.aspx", false);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // A bad hex key, a failed decryption or a non-numeric timestamp from
                // Convert.ToInt64 all end up here and are treated as a failed login.
                Success = false;
            }

            if (Success == false)
            {
                // Logout also runs when parameters are missing or the request is not local, not
                // only after exceptions.
                SMTPSecurityManager.Logout();
            }

            // The redirects pass false and do not end the response, so this call is what skips the
            // remaining pipeline events on every path.
            context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// The handler keeps no instance fields, so one instance can serve many requests.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        #endregion
    }
}
