/*
 * Carries the signed-in administrator's identity inside the forms authentication ticket and reads
 * it back during requests. CreateAuthenticationTicket packs the unique ID, security type,
 * usergroup, language, URL-encoded username and a fresh session ID into query-string text,
 * encrypts it and stores it as the ticket's UserData. WriteAuthenticationTicketCookie sends that
 * ticket and also stores the cookie in HttpContext.Items, which GetLoginData checks before the
 * request cookie, so values written earlier in a request can be read back in the same request.
 * Getters decrypt the ticket on every call and fall back to a default when a field is missing or
 * will not parse.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.Security;
using System.Security.Principal;
using System.Threading;
using System.Collections.Generic;

using PellaLor.Common;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Security;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.SMTP.Administration.Controls
{
    public sealed class SMTPSecurityManager
    {
        public const string SOLUTION_ADMINISTRATOR = "Solution Administrator";
        public static readonly Guid SOLUTION_ADMINISTRATOR_GUID = new Guid("{0E468678-992F-4383-A276-1B2D1AFEA55E}");

        /// <summary>
        /// Matches keys exactly and case-sensitively and returns the first match; it returns null
        /// when the key is absent or there is no usable forms ticket.
        /// </summary>
        private static string GetLoginData(string key)
        {
            NameValueCollection extractedQueryString = GetLoginData();
            foreach (string k in extractedQueryString.AllKeys)
                if (k == key) return extractedQueryString[k];
            return null;
        }

        /// <summary>
        /// Returns pairs only for an authenticated forms login whose ticket decrypts and has
        /// non-empty UserData. In every other case it returns an empty collection, never null, so
        /// callers only need to test the looked-up value.
        /// </summary>
        private static NameValueCollection GetLoginData()
        {
            HttpContext ctx = HttpContext.Current;
            if (ctx.Request.IsAuthenticated && SecurePage.IsFormsLogin)
            {
                // The Items entry, set by WriteAuthenticationTicketCookie earlier in this request,
                // takes precedence over the cookie the browser sent, which may hold an older
                // ticket.
                HttpCookie ticketCookie = ctx.Items[FormsAuthentication.FormsCookieName] as HttpCookie;
                if (ticketCookie == null)
                    ticketCookie = ctx.Request.Cookies[FormsAuthentication.FormsCookieName];
                if (ticketCookie != null)
                {
                    FormsAuthenticationTicket ticket = null;
                    if ((ticket = FormsAuthentication.Decrypt(ticketCookie.Value)) != null)
                    {
                        string userData = ticket.UserData;
                        if (userData != null && userData.Length > 0)
                            return Cryptography.DecryptUrl(PellaLor.Enterprise.Tools.CommonFunc.QueryStringToNameValueCollection(userData));
                    }
                }
            }
            return new NameValueCollection();
        }

        /// <summary>
        /// Logout from the PellaLor for ASPNet Administration
        /// </summary>
        public static void Logout()
        {
            // Only a forms login has a ticket to clear; under Windows login the method only
            // redirects.
            if (SecurePage.IsFormsLogin)
                FormsAuthentication.SignOut();
            HttpContext.Current.Response.Buffer = true;
            // Redirect without an endResponse argument ends the response at this point.
            HttpContext.Current.Response.Redirect("/SecureLogout.aspx");
        }

        /// <summary>
        /// Writes the details specified about the user to a cookie that can be extracted later.
        /// </summary>
        /// <param name="uniqueID"></param>
        /// <param name="userSecurityType"></param>
        /// <param name="usergroupID"></param>
        /// <param name="languageID"></param>
        /// <param name="username"></param>
        public static void WriteAuthenticationTicketCookie(Guid uniqueID, SecurityTypeEnum userSecurityType, Guid usergroupID, int languageID, string username)
        {
            FormsAuthenticationTicket formsAuthenticationTicket = CreateAuthenticationTicket(uniqueID, userSecurityType, usergroupID,
                                                                                                languageID, username);
            // Any ticket cookie already queued in this response is dropped first so that only the
            // new one is sent, and the Items entry is replaced so GetLoginData sees the new ticket
            // in the same request.
            HttpContext.Current.Response.Cookies.Remove(FormsAuthentication.FormsCookieName);
            if(HttpContext.Current.Items[FormsAuthentication.FormsCookieName] != null)
                HttpContext.Current.Items.Remove(FormsAuthentication.FormsCookieName);
            HttpCookie cookie = new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(formsAuthenticationTicket));
            HttpContext.Current.Response.Cookies.Add(cookie);
            HttpContext.Current.Items[FormsAuthentication.FormsCookieName] = cookie;
        }

        public static Guid GetAuthenticationSessionID()
        {
            Guid sessionID = Guid.Empty;
            try
            {
                string sID = GetLoginData("SessionID"); 
                sessionID = sID != null ? new Guid(sID) : Guid.Empty;
            }
            catch (Exception) { sessionID = Guid.NewGuid(); }
            // A missing, malformed or empty SessionID yields a new random Guid on every call, so
            // two calls without a ticket never return the same value.
            if (sessionID == Guid.Empty) sessionID = Guid.NewGuid();
            return sessionID;
        }

        /// <summary>
        /// Creates a Forms Authentication Ticket based upon the provided info.
        /// </summary>
        public static FormsAuthenticationTicket CreateAuthenticationTicket(Guid uniqueID, SecurityTypeEnum userSecurityType, Guid usergroupID, int languageID, string username)
        {
            // The username is URL-encoded because a '&' or '=' in it would break the pair text,
            // and GetCurrentUsername decodes it again. SecurityType is written as its integer
            // value, and every ticket gets its own new SessionID.
            string userData = "UniqueID="+uniqueID.ToString()+
                              "&SecurityType="+Convert.ToInt32(userSecurityType)+
                              "&UsergroupID="+usergroupID+
                              "&LanguageID="+languageID +
                              "&Username="+Functions.UrlEncode(username) +
                              "&SessionID=" + Guid.NewGuid();
            userData = Cryptography.EncryptUrl(userData);
            // The ticket is version 1, issued now, expires ten minutes later and is not
            // persistent; the username also becomes the ticket's Name.
            FormsAuthenticationTicket formsAuthenticationTicket = new FormsAuthenticationTicket(1, username, DateTime.Now, DateTime.Now.AddMinutes(10),
                                                                      false, userData);
            return formsAuthenticationTicket;
        }

        public static bool GetLoginAssistantCookie(out string username, out Guid usergroupID, string cookieName)
        {
            username = String.Empty;
            usergroupID = Guid.Empty;
             // The method returns false unless the browser sent this cookie with a non-empty s
             // value.
             List<string> asd= new List<string>(HttpContext.Current.Request.Cookies.AllKeys);
            if (asd.Contains(cookieName))
            {
                HttpCookie loginAssistantCookie = HttpContext.Current.Request.Cookies[cookieName];

                if (loginAssistantCookie != null)
                {
                    // s holds the hex form of the key that SetLoginAssistantCookie generated, and
                    // l and u hold the username and usergroup ID encrypted with that key. Once s
                    // is present the method returns true, and a u value that does not decrypt to a
                    // Guid makes the Guid constructor throw out of this method.
                    string privateKey = loginAssistantCookie.Values["s"];
                    if (!String.IsNullOrEmpty(privateKey))
                    {
                        privateKey = Conversion.ConvertHexToString(privateKey);
                        username = Cryptography.SymmetricDecryptStringSF(loginAssistantCookie.Values["l"], privateKey);
                        usergroupID = new Guid(Cryptography.SymmetricDecryptStringSF(loginAssistantCookie.Values["u"], privateKey));
                        return true;
                    }
                }
            }
            return false;
        }

        public static void SetLoginAssistantCookie(String username, Guid usergroupID, string cookieName)
        {
            // Passing DateTime.MinValue means no Expires is set, so the browser keeps the cookie
            // only for its session.
            SetLoginAssistantCookie(username, usergroupID, cookieName, DateTime.MinValue);
        }

        public static void SetLoginAssistantCookie(String username, Guid usergroupID, string cookieName, DateTime expiration)
        {
            HttpCookie loginAssistantCookie = new HttpCookie(cookieName);
            // A fresh salt from GenerateSalt(16) becomes the key for this cookie alone, so every
            // write produces different s, l and u values.
            string privateKey = Cryptography.GenerateSalt(16);
            loginAssistantCookie.Values["s"] = Conversion.ConvertStringToHexString(privateKey);
            loginAssistantCookie.Values["l"] = Cryptography.SymmetricEncryptStringSF(username, privateKey);
            loginAssistantCookie.Values["u"] = Cryptography.SymmetricEncryptStringSF(usergroupID.ToString(), privateKey);
            if(expiration != DateTime.MinValue) loginAssistantCookie.Expires = expiration;
            HttpContext.Current.Response.Cookies.Add(loginAssistantCookie);
        }

        public static void ClearLoginAssistantCookie(string cookieName)
        {
            List<string> asd = new List<string>(HttpContext.Current.Request.Cookies.AllKeys);
            if(asd.Contains(cookieName))
            {
                HttpCookie loginAssistantCookie = HttpContext.Current.Request.Cookies[cookieName];
                if (loginAssistantCookie != null)
                {
                    // Sending the cookie back with an expiry a month in the past makes the browser
                    // delete it; nothing is sent when the request did not carry the cookie.
                    loginAssistantCookie.Expires = DateTime.Now.AddMonths(-1);
                    HttpContext.Current.Response.Cookies.Add(loginAssistantCookie);
                }
            }
        }

        public static bool IsSolutionAdministrator
        {
            // Each of these properties decrypts the ticket again through GetUserSecurityType.
            get { return GetUserSecurityType() == SecurityTypeEnum.SolutionAdministrator; }
        }

        public static bool IsUsergroupAdministrator
        {
            get { return GetUserSecurityType() == SecurityTypeEnum.UsergroupAdministrator; }
        }

        public static bool IsAdministrationAllowed
        {
            get
            {
                SecurityTypeEnum ust = GetUserSecurityType();
                return ust == SecurityTypeEnum.UsergroupAdministrator
                       || ust == SecurityTypeEnum.SolutionAdministrator;
            }
        }

        public static SecurityTypeEnum GetUserSecurityType()
        {
            try
            {
                string st = GetLoginData("SecurityType");
                // A missing field gives NotDefined. A value that is not a number or lies outside 0
                // to 255 makes Convert.ToByte throw, and the catch also returns NotDefined. The
                // byte is cast straight to the enum, so an in-range number with no named member is
                // returned as is.
                return (SecurityTypeEnum)(byte)(st != null ? Convert.ToByte(st) : (int)SecurityTypeEnum.NotDefined);
            }
            catch { }
            return SecurityTypeEnum.NotDefined;
        }

        public static Guid GetUserGroupID()
        {
            Guid sessionID = Guid.Empty;
            try
            {
                string uID = GetLoginData("UsergroupID"); 
                // A missing or malformed ID falls back to the global usergroup ID, not Guid.Empty.
                sessionID = uID != null ? new Guid(uID) : PluginUsergroupConstants.GLOBAL_USERGROUPID;
            }
            catch (Exception) { sessionID = PluginUsergroupConstants.GLOBAL_USERGROUPID; }
            return sessionID;
        }

        /// <summary>
        /// Constant false in this class.
        /// </summary>
        public static bool IsHostedSolution { get { return false; } }

        public static bool GetCurrentUsername(out string domain, out string username)
        {
            bool result = false;
            domain = String.Empty;
            username = String.Empty;
            try
            {
                string unameWithDomain = null;
                // An unauthenticated request returns false with both outputs empty.
                if (HttpContext.Current.Request.IsAuthenticated)
                {
                    if (SecurePage.IsFormsLogin)
                    {
                        string u = GetLoginData("Username");
                        unameWithDomain = u != null ? Functions.UrlDecode(u) : null;
                    }
                    else
                    {
                        // Under Windows login the name comes from the thread principal; a
                        // principal that is not a WindowsPrincipal throws, and the catch then
                        // returns empty strings and false.
                        unameWithDomain = ((WindowsPrincipal)Thread.CurrentPrincipal).Identity.Name;
                    }

                    if(unameWithDomain != null)
                    {
                        // The name is split at the first backslash, so "HOST\name" gives domain
                        // "HOST" and username "name". A name without a backslash sets domain to
                        // null, not to an empty string.
                        int slashPos = unameWithDomain.IndexOf('\\');
                        if(slashPos != -1)
                        {
                            domain = unameWithDomain.Substring(0, slashPos);
                            username = unameWithDomain.Substring(slashPos + 1);
                        }
                        else
                        {
                            username = unameWithDomain;
                            domain = null;
                        }
                        result = true;
                    }
                }
            }
            catch (Exception)
            {
                domain = String.Empty;
                username = String.Empty;
            }
            return result;
        }

        /// <summary>
        /// Extracts the current logged in user's timezone type.
        /// </summary>
        /// <returns></returns>
        public static PellaLor.Common.TimeZoneTypeEnum GetUserTimeZoneType()
        {
            // The usergroup comes from the ticket, or is the global usergroup when the ticket has
            // none, and the cache lookup result is used directly.
            return CacheManager.GetUsergroups(true).GetUsergroup(GetUserGroupID()).TimeZoneType;
        }

        /// <summary>
        /// Extracts the current logged in user's timezone.
        /// </summary>
        /// <returns></returns>
        public static PellaLor.Common.TimeZoneEx GetUserTimeZone()
        {
            return PellaLor.Common.TimeZoneEx.GetTimeZoneEx(GetUserTimeZoneType());
        }

        public static int GetLanguageID()
        {
            // Int32.MinValue marks that the ticket has no usable LanguageID; in that case the
            // language comes from ASPNetHelper.GetCurrentLanguage for the current context and
            // usergroup.
            int languageID = Int32.MinValue;
            try
            {
                string lID = GetLoginData("LanguageID");
                languageID = lID != null ? Convert.ToInt32(lID) : Int32.MinValue;
            } 
            catch (Exception ) { languageID = Int32.MinValue; }
            if(languageID == Int32.MinValue)
                languageID = ASPNetHelper.GetCurrentLanguage(HttpContext.Current, GetUserGroupID());
            return languageID;
        }

        public static Guid GetUserUniqueID()
        {
            Guid sessionID = Guid.Empty;
            try
            {
                string qsQueryString = GetLoginData("UniqueID"); 
                // Unlike GetAuthenticationSessionID, a missing or malformed UniqueID yields
                // Guid.Empty rather than a new Guid.
                sessionID = qsQueryString != null ? new Guid(qsQueryString) : Guid.Empty;
            }
            catch (Exception) { sessionID = Guid.Empty; }
            return sessionID;
        }
    }
}
