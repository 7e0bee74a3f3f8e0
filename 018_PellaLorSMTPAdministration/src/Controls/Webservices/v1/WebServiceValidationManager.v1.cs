using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls.Administration.Client;


namespace PellaLor.SMTP.Administration.Controls.Webservices.v1
{
    /// <summary>
    /// Do the validation in the Webservice.
    /// </summary>
    internal static class WebServiceValidationManager
    {
        /// <summary>
        /// Checks out email.
        /// </summary>
        /// <param name="email">Email.</param>
        /// <param name="userID">User ID.</param>
        /// <returns>bool value.</returns>
        internal static bool CheckOutEmail(string email, Guid userID)
        {
            // Returns whatever the administration factory reports for the address and user; this
            // method adds no checks of its own.
            return SMTPAdministrationFactory.Current.CheckEmailExist(email, userID);
        }

        /// <summary>
        /// Checks out the domains.
        /// </summary>
        /// <param name="domains">List of the domains.</param>
        /// <param name="usedDomains">Out list with used domains.</param>
        /// <param name="unusedDomains">The out with unused domains.</param>
        internal static void CheckOutDomains(string[] domains, ref string[] usedDomains, ref string[] unusedDomains)
        {
            #region Argument check
            // The assert only fires in debug builds, so in release a null array fails at
            // domains.Length below.
            System.Diagnostics.Debug.Assert(null != domains);
            #endregion Argument check

            // Every check scans every usergroup, so the cost is domains times usergroups.
            IUsergroupList allUsergroups = CacheManager.GetUsergroups(true);
            List<string> us = new List<string>(domains.Length);
            List<string> un = new List<string>(domains.Length);

            for (int i = 0; i != domains.Length; ++i)
            {
                // Domains are lowercased before lookup and returned lowercased, so callers get
                // back the lowercase form, not the casing they sent.
                string domain = domains[i].ToLowerInvariant();
                bool used = false;
                foreach (IUsergroup u in allUsergroups)
                {
                    // A domain goes in the used list at the first usergroup that lists it; the
                    // break stops it being added twice when several groups share it.
                    if (u.TopDomains.Contains(domain, false))
                    {
                        us.Add(domain);
                        used = true;
                        break;
                    }
                }
                // Each input lands in exactly one of the two lists, so their lengths together
                // equal domains.Length, and duplicate inputs stay duplicated.
                if (!used)
                {
                    un.Add(domain);
                }
            } //for

            // Both ref arrays are always replaced, and with empty input both come back as empty
            // arrays rather than null.
            usedDomains = us.ToArray();
            unusedDomains = un.ToArray();
        }
        /// <summary>
        /// Check out usergroup name.
        /// </summary>
        /// <param name="usergroupName">Name of the usergroup.</param>
        /// <returns>If it's ok, then <c>true</c>, other (usergroup name exist) <c>false</c>.</returns>
        internal static bool CheckOutUsergroupName(string usergroupName)
        {
            // The cast assumes the current factory is a ClientAdministrationInterface; any other
            // implementation throws InvalidCastException here.
            return ((ClientAdministrationInterface)SMTPAdministrationFactory.Current).ValidateUsergroupName(usergroupName);
        }

        /// <summary>
        /// Validates the username.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="userID">The user ID.</param>
        /// <returns>If WS result as server side error the return true, else the return is real.<br/>(If WS broken return is true.)</returns>
        internal static bool CheckOutUsername(string username, Guid userID)
        {
            return SMTPAdministrationFactory.Current.ValidateUsername(username, userID);
        }

        /// <summary>
        /// Check out SMTP addresses.
        /// </summary>
        /// <param name="uniqueUserID">The unique user ID.</param>
        /// <param name="smtpAddresses">The SMTP addresses.</param>
        /// <returns>The result list of smtp addresses.</returns>
        internal static string[] CheckOutSMTPAddresses(Guid uniqueUserID, string[] smtpAddresses)
        {
            // The factory takes the addresses first and the user ID second, the reverse of this
            // method's parameters.
            return SMTPAdministrationFactory.Current.CheckOutSMTPAddresses(smtpAddresses, uniqueUserID);
        }

        /// <summary>
        /// Tests the currency by symbol.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <returns>If exist <c>true</c>, else <c>false</c>.</returns>
        internal static bool ValidateStatisticalCurrencySymbol(string symbol)
        {
            // The match is exact and ordinal, so "eur" does not match "€" and a surrounding space
            // fails; only specific cultures are searched, and a null symbol returns false.
            foreach (CultureInfo ci in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                if (symbol == ci.NumberFormat.CurrencySymbol)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
