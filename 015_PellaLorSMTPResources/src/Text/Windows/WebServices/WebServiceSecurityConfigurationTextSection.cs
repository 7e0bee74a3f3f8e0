using System;

using CommonTextResource = PellaLor.Common.Resources.Text.TextResource;

namespace PellaLor.SMTP.Resources.Text.Windows.WebServices
{
    /// <summary>
    /// The texts of the SMTP edition's web-service security configuration tool; entries are looked up by the
    /// TextID constants below.
    /// </summary>
    public sealed class WebServiceSecurityConfigurationTextSection : ISMTPTextSection
    {
        private const string TEXT_SECTION = "SMTPWebServiceSecurityConfigurationApplication";
        private static readonly string[] TEXT;

        public const int WarningConfigReadFails = 0;
        public const int IPAccessAlreadyContains = 1;
        public const int InvalidIPAddressString = 2;

        public const int WebServiceSecurityCaption = 3;
        public const int Services = 4;
        public const int Settings = 5;
        public const int None = 6;
        public const int SecuredAccess = 7;
        public const int IPAccess = 8;
        public const int SecureWord = 9;
        public const int Apply = 10;
        public const int ServiceEnabled = 11;
        public const int WrongLogon = 12;
        public const int WrongLogonTitle = 13;

        static WebServiceSecurityConfigurationTextSection()
        {
            // Order must match the TextID constants, since each ID is used as an index into this array.
            TEXT = new string[]
                {
                    "Loading configuration failed, default values used",
                    "IP address '{0}' already on the list",
                    "'{0}' is not a valid IP address",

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
        }

        private WebServiceSecurityConfigurationTextSection()
        {
        }

        public static string GetText(int languageID, int textID)
        {
            return CommonTextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }

        /// <summary>
        /// The text with its {0} replaced by the parameter.
        /// </summary>
        public static string GetTextWithParamater(int languageID, int textID, string parameter)
        {
            return String.Format(GetText(languageID, textID), parameter);
        }
    }
}
