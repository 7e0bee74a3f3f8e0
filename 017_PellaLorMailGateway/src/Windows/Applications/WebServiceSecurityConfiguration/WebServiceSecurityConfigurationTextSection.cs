/*
 * Holds the built-in English texts for the web service security configuration screens and hands
 * them out through static lookups keyed by language and text ID. The static constructor fills TEXT
 * and then runs the mail gateway text resource bootstrapper, both once before any static member is
 * first used. GetText and GetTextWithParamater pass the section name, the ID and the matching
 * built-in string to TextResource.
 */
using System;

using PellaLor.Common.Resources.Text;
using PellaLor.MailGateway.Resources.Text;

namespace PellaLor.MailGateway.Windows.Applications.WebServiceSecurityConfiguration
{
    public sealed class WebServiceSecurityConfigurationTextSection : IMailGatewayTextSection
    {
        /// <summary>
        /// Section name passed with every lookup this class makes.
        /// </summary>
        private const string TEXT_SECTION = "SMTPWebServiceSecurityConfigurationApplication";
        private static readonly string[] TEXT;

        /// <summary>
        /// Each ID is an index into TEXT, so the constants and the array entries must stay in the
        /// same order; for example TextIDApply = 12 selects "Apply".
        /// </summary>
        internal const int TextIDUknownWebService = 0;
        internal const int TextIDUnauthorizedAccess = 1;

        internal const int TextIDConfigurationFailed = 2;
        internal const int TextIDIPAddressOnTheList = 3;
        internal const int TextIDInvalidIPAddress = 4;

        internal const int TextIDPanelCaptionText = 5;
        internal const int TextIDWebServices = 6;
        internal const int TextIDSettings = 7;
        internal const int TextIDNone = 8;
        internal const int TextIDSecuredAccess = 9;
        internal const int TextIDIPAccess = 10;
        internal const int TextIDSecureWord = 11;
        internal const int TextIDApply = 12;
        internal const int TextIDServiceEnabled = 13;
        internal const int TextIDAdministratorOnly = 14;
        internal const int TextIDAccessDenied = 15;

        static WebServiceSecurityConfigurationTextSection()
        {
            TEXT = new string[]
                {
                    "Unknown web service",
                    "Unauthorized access",

                    "Loading configuration failed, default values used",
                    "IP address '|IPADDRESS|' already on the list",
                    "'|IPADDRESS|' is not a valid IP address",

                    "Web service security configuration",
                    "Web services",
                    "Settings",
                    "None",
                    "Secured Access",
                    "IP Restricted Access",
                    "Security word",
                    "Apply",
                    "Service enabled",
                    "Access only allowed for members of the Administrators group",
                    "Access denied"
                };

            // Runs after TEXT is assigned and inside the static constructor, so it happens once,
            // before the first lookup.
            MailGatewayTextResourceBootstrapper bootstrapper = new MailGatewayTextResourceBootstrapper();
            bootstrapper.RunBootstrapper();            
        }

        /// <summary>
        /// Private so the class is never instantiated; it is used only through its static members.
        /// </summary>
        private WebServiceSecurityConfigurationTextSection()
        {
        }

        internal static string GetText(int languageID, int textID)
        {
            // An ID outside 0 to 15 throws IndexOutOfRangeException here, before TextResource is
            // called.
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }

        internal static string GetTextWithParamater(int languageID, int textID, string parameter)
        {
            // Same lookup as GetText; the result is then passed to String.Format with parameter as
            // its only argument, {0}.
            string s = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
            s = String.Format(s, parameter);
            return s;
        }
    }
}
