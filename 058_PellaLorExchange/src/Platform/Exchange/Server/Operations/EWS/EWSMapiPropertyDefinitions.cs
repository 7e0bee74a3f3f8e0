using System;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS
{
    /// <summary>
    /// The MAPI properties the edition reads and sets over Exchange Web Services, in the forms the services take: property
    /// tags as hexadecimal text, property sets as GUIDs (the same properties ExOleDbMapiPropertyDefinitions names for the
    /// store of Exchange 2000/2003), and the values that mark a mail as neither spam nor phishing for Exchange's own filter.
    /// </summary>
    internal static class EWSMapiPropertyDefinitions
    {
        internal const string PidTagAttributeHidden = "0x10F4";
        internal const string PidTagEntryId = "0x0FFF";
        internal const string PidTagAddressBookEntryId = "0x663B";
        internal const string PidTagSenderSmtpAddress = "0x5D01";
        internal const string PidTagMessageFlags = "0x0E07";
        internal const string PidTagAdditionalRenEntryIds = "0x36D8";
        internal const string PidTagContentFilterSpamConfidenceLevel = "0x4076";
        internal const string PidTagContentFilterPhishingConfidenceLevel = "0x4061";

        /// <summary>
        /// The spam confidence level that lets a mail pass Exchange's filter (-1), and the phishing confidence level
        /// that bypasses its phishing check (1), as ExOleDbMapiPropertyDefinitions sets them.
        /// </summary>
        internal const string NO_SPAM_SCL_VALUE = "-1";
        internal const string NO_PHISHING_PCL_VALUE = "1";

        /// <summary>
        /// The property set of the named properties that take a string name (PS_PUBLIC_STRINGS), and that of the
        /// internet headers (PS_INTERNET_HEADERS).
        /// </summary>
        internal static readonly Guid PS_PUBLIC_STRINGS = new Guid("00020329-0000-0000-C000-000000000046");
        internal static readonly Guid PS_INTERNET_HEADERS_STRINGS = new Guid("00020386-0000-0000-C000-000000000046");
        internal static readonly string PS_PUBLIC_STRINGS_NAMESPACE_STR = PS_PUBLIC_STRINGS.ToString("D");

        /// <summary>
        /// The property set of the edition's own named properties (the rescan count, the internal-mail mark): the public
        /// strings, where the store of Exchange 2000/2003 keeps the same names (ExOleDbMapiPropertyDefinitions), so that
        /// both ways of reaching a mailbox see one property.
        /// </summary>
        internal static readonly string SEMNamespaceStr = PS_PUBLIC_STRINGS_NAMESPACE_STR;
        internal static readonly Guid SEMNamespace = PS_PUBLIC_STRINGS;
    }
}
