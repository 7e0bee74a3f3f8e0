/*
 * Builds and recognises the messages that carry toolbar commands between the Outlook toolbar
 * client and the server, and parses them back into ParsedToolbarCommand objects. Each command is
 * an 11-byte header (direction, command type, client type, 64-bit sender version) followed by
 * UTF-8 text made of "guid::name=value" lines. The current form prefixes each record with a 4-byte
 * data length and sends the records as a mail attachment or as an HTTP post to the Toolbar.axd
 * proxy. A multi-record buffer ends with a trailer that holds the command count, the comma-joined
 * SMTP addresses, the trailer length and a fixed GUID text, and the parser locates that trailer
 * from the end of the buffer. The older form puts one header-plus-data block as Base64 text
 * between markers in the mail body. The mail-building methods encode attachment bytes in place,
 * and the byte-array parser decodes them in place before it reads anything, so the sending and
 * parsing sides must be used as a pair.
 */
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4 {
    #region

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using System.Web;
    using Common.IO;
    using Common.Interop.C;
    using Common.Net.Mail;
    using Common.Plugin;
    using Common.Plugin.v1;
    using Common.Plugin.v1.Client.Filter;
    using Common.Plugin.v1.Client.Toolbar.Outlook;
    using Common.Policy;
    using Enterprise.Data;
    using UserDirectory;

    #endregion

    /// <summary>
    /// Holds no mutable state. The only shared values are constants and lengths computed once from
    /// them, but several methods change the byte arrays that callers pass in.
    /// </summary>
    public static class UserOutlookToolbarConfigurationMailHandler {
        #region Fields

        /// <summary>
        /// Page name that FormatWebProxyUrl appends, so the proxy path is always "/Toolbar.axd"
        /// after the port.
        /// </summary>
        internal const string HTTPHANDLER_PAGENAME = "Toolbar.axd";

        public const string SEMv3_SYSTEM_GUID = "e000835d-eefb-41e2-afea-d77c7795c78d";
        public const string SEMv3_SERVER_STATISTICS_GUID = "9573293b-3e15-449f-8389-7985fd1a936a";
        public const string SEMv3_SERVER_LOADCONFIG_SUBJECT = "SEM_{BFAAE737-2209-4f7b-8FA9-AE94C5C92F50}.eml";
        public const string SEMv3_SERVER_SAVECONFIG_SUBJECT = "SF{542B1694-52FE-457d-AE04-28119274CAB6}";

        /// <summary>
        /// Same GUID text as SEMv3_SYSTEM_GUID. FormatApplyActionData writes it as the filter key
        /// of apply-action lines, and the parser reads it back as the Guid before "::".
        /// </summary>
        public const string SEMv4_SYSTEM_GUID = "e000835d-eefb-41e2-afea-d77c7795c78d";
        public const string SEMv4_SERVER_STATISTICS_GUID = "9573293b-3e15-449f-8389-7985fd1a936a";
        /// <summary>
        /// Setting names that follow "::" in a system-filter line. FormatApplyActionData only ever
        /// writes the v2 name.
        /// </summary>
        public const string SEMv4_SYSTEMFILTER_APPLYACTION = "applyaction";
        public const string SEMv4_SYSTEMFILTER_APPLYACTIONv2 = "applyactionv2";

        /// <summary>
        /// Subject of the body variant. IsToolbarConfigurationSubject compares the subject with an
        /// exact, case-sensitive Equals, so any text added to the subject makes the mail fail that
        /// test.
        /// </summary>
        private const string TOOLBAR_TO_SERVER_SUBJECT_TEMPLATE_WITH_BODY =
            "SEM Toolbar configuration e-mail";

        /// <summary>
        /// Fixed text in front of the Base64 data in the body variant. Its length marks where the
        /// legacy parser starts reading Base64 text.
        /// </summary>
        private const string TOOLBAR_TO_SERVER_BODY_TEMPLATE_TOP =
            "This e-mail is a system generated e-mail that contains configuration " +
            "settings for the SEM Toolbar.\r\n\r\nYou should normally not see this e-mail as " +
            "it should automatically be deleted by the system after being processed. If this " +
            "e-mail continues to appear without being deleted please contact your system " +
            "administrator which can either fix the problem or disable the SEM Toolbar.\r\n\r\n" +
            "----- BEGIN DATA -----\r\n";

        /// <summary>
        /// Text after the Base64 data. The legacy parser searches for its first occurrence after
        /// the top text to find where the data ends.
        /// </summary>
        private const string TOOLBAR_TO_SERVER_BODY_TEMPLATE_BOTTOM =
            "\r\n----- END DATA -----\r\n\r\n[SF221108]";

        /// <summary>
        /// Trailing marker, including its leading CRLF, that IsToolbarConfigurationBody expects at
        /// the very end of the body once trailing line-end pairs are trimmed.
        /// </summary>
        private const string TOOLBAR_TO_SERVER_BODY_ID_TAG =
            "\r\n[SF221108]";

        /// <summary>
        /// Composite-format template whose {0} receives the Base64 header-plus-data. The template
        /// equals the TOP text, then the data, then the BOTTOM text, which is how the legacy parser
        /// can cut the data out by position.
        /// </summary>
        private const string TOOLBAR_TO_SERVER_BODY_TEMPLATE_WITH_BODY =
            "This e-mail is a system generated e-mail that contains configuration " +
            "settings for the SEM Toolbar.\r\n\r\nYou should normally not see this e-mail as " +
            "it should automatically be deleted by the system after being processed. If this " +
            "e-mail continues to appear without being deleted please contact your system " +
            "administrator which can either fix the problem or disable the SEM Toolbar.\r\n\r\n" +
            "----- BEGIN DATA -----" +
            "\r\n{0}" +
            "\r\n----- END DATA -----\r\n\r\n[SF221108]";

        private const string TOOLBAR_TO_SERVER_SUBJECT_TEMPLATE_WITH_ATTACHMENT =
            "SEM Toolbar configuration";

        /// <summary>
        /// Whole body of the attachment variant. IsToolbarConfigurationBody_WithAttachment accepts
        /// any body that contains this text anywhere.
        /// </summary>
        private const string TOOLBAR_TO_SERVER_BODY_TEMPLATE_WITH_ATTACHMENT =
            "This e-mail is a system generated e-mail that contains configuration " +
            "settings for the SEM Toolbar.\r\n\r\nYou should normally not see this e-mail as " +
            "it should automatically be deleted by the system after being processed. If this " +
            "e-mail continues to appear without being deleted please contact your system " +
            "administrator which can either fix the problem or disable the SEM Toolbar.\r\n\r\n\r\n" +
            "[SF221108]";

        /// <summary>
        /// Name the receiver requires, compared case-sensitively, on at least one attachment before
        /// it treats a mail as a toolbar mail.
        /// </summary>
        public const string TOOLBAR_TO_SERVER_ATTACHMENT_NAME = "Config.dat";

        public const string TOOLBAR_TO_SERVER_ATTACHMENT_TYPE = "application/octet-stream";

        /// <summary>
        /// Offset at which the Base64 text starts in a legacy body. It is used both as the start of
        /// the end-marker search and as the Substring start.
        /// </summary>
        private static readonly int
            TOOLBAR_TO_SERVER_BODY_TEMPLATE_TOP_LENGTH = TOOLBAR_TO_SERVER_BODY_TEMPLATE_TOP.Length;

        /// <summary>
        /// Length of the full body template, including its three-character {0} placeholder. It
        /// serves as the minimum body length before the legacy checks look for markers.
        /// </summary>
        private static readonly int
            TOOLBAR_TO_SERVER_BODY_TEMPLATE_LENGTH = TOOLBAR_TO_SERVER_BODY_TEMPLATE_WITH_BODY.Length;

        private static readonly int
            TOOLBAR_TO_SERVER_BODY_ID_TAG_LENGTH = TOOLBAR_TO_SERVER_BODY_ID_TAG.Length;

        /// <summary>
        /// Size of the record header: 1 byte of direction, 1 byte of command type, 1 byte of client
        /// type and 8 bytes of sender version, so 1 + 1 + 1 + 8 = 11.
        /// </summary>
        private const int CONFIGURATION_HEADER_LENGTH = 11;

        /// <summary>
        /// Fixed text that ends every multi-record buffer. Its UTF-8 bytes (36, one per character)
        /// are compared with the last bytes of an attachment to detect the trailer.
        /// </summary>
        private const string MAGIC_GUID = "49D97AF9-B3BF-4E6B-91E1-F3A2037A930E";
        /// <summary>
        /// Byte size of the Int32 trailer length, which is stored just before the GUID text.
        /// </summary>
        private const int LENGTH_OF_MAGIC_COMMUNICATION_DATA_LENGTH = 4;
        /// <summary>
        /// Byte size of the Int32 address length in the trailer. The parser also uses this value as
        /// the size of each record's 4-byte data-length prefix.
        /// </summary>
        private const int LENGTH_OF_SMTP_ADDRESSES_DATA_LENGTH = 4;
        /// <summary>
        /// Byte size of the Int32 record count that opens the trailer.
        /// </summary>
        private const int NUMBER_OF_PARSED_TOOLBAR_COMMANDS_BUFFER_LENGTH = 4;

        /// <summary>
        /// Returns a new UTF-8 array on every read, so a caller can change it without affecting
        /// later reads.
        /// </summary>
        public static byte[] WebProxyNoDataAvailable {
            get { return Encoding.UTF8.GetBytes("NO RETURN VALUE"); }
        }

        #endregion



        #region Outlook HTTP proxy

        public static string FormatWebProxyUrl(
            string scheme, string address, int port) {
            return FormatWebProxyUrl(
                scheme + "://" + address, port);
        }

        public static string FormatWebProxyUrl(
            string address, int port) {
            return
                address + ":" +
                port + "/" +
                HTTPHANDLER_PAGENAME;
        }

        /// <summary>
        /// Uses only the scheme, host and port of the Uri, so any path or query it carries is
        /// dropped.
        /// </summary>
        public static string FormatWebProxyUrl(
            Uri uri) {
            return FormatWebProxyUrl(
                uri.Scheme, uri.Host, uri.Port);
        }

        #endregion

        #region Internal mail formatting methods
        [Obsolete(
            "This method is obsolete; Use CreateToolbarDisableNoficationMail_WithAttachment() instead",
            false)]
        internal static void CreateToolbarDisableNoficationMail(
            long senderVersion,
            out string subject, out string body) {
            subject = TOOLBAR_TO_SERVER_SUBJECT_TEMPLATE_WITH_BODY;
            body = FormatConfigurationForTransfer_WithBody(
                ToolbarCommandDirectionEnum.ClientToServer, ToolbarCommandTypeEnum.UserConfigurationDispose,
                ToolbarClientTypeEnum.Outlook2007Toolbar, senderVersion, string.Empty);
        }

        /// <summary>
        /// Produces one 4 + 11 = 15 byte record whose length prefix is 0, because string.Empty is
        /// passed. There is no trailer, so the parser takes its single-record path.
        /// </summary>
        internal static byte[] FormatServerUserDisableNoficationForTransfer_WithAttachment(
            long senderVersion) {
            return FormatConfigurationForTransfer_WithAttachment(
                ToolbarCommandDirectionEnum.ClientToServer, ToolbarCommandTypeEnum.UserConfigurationDispose,
                ToolbarClientTypeEnum.Outlook2007Toolbar, senderVersion, string.Empty);
        }

        /// <summary>
        /// Subject and body are fixed. The record is encoded in place before it is handed out as
        /// the attachment, matching the decode that ParseConfigurationMailToolbar_WithAttachment
        /// performs first.
        /// </summary>
        internal static void CreateToolbarDisableNoficationMail_WithAttachment(
            long senderVersion,
            out string subject, out string body, out byte[] attachmentData) {
            subject = TOOLBAR_TO_SERVER_SUBJECT_TEMPLATE_WITH_ATTACHMENT;
            body = TOOLBAR_TO_SERVER_BODY_TEMPLATE_WITH_ATTACHMENT;

            var transferData = FormatServerUserDisableNoficationForTransfer_WithAttachment(senderVersion);
            Obfuscator.Obfuscate(transferData);
            attachmentData = transferData;
        }

        /// <summary>
        /// Pairs an already formatted body with the body-variant subject. The body text passes
        /// through unchanged.
        /// </summary>
        public static void CreateToolbarFilterConfigurationChangedMail_WithBody(
            string configurationTransferBody,
            out string subject, out string body) {
            subject = TOOLBAR_TO_SERVER_SUBJECT_TEMPLATE_WITH_BODY;
            body = configurationTransferBody;
        }

        public static void CreateToolbarFilterConfigurationChangedMail_WithAttachment(
            byte[] configurationTransferData,
            out string subject,
            out string body, out byte[] attachmentData) {
            subject = TOOLBAR_TO_SERVER_SUBJECT_TEMPLATE_WITH_ATTACHMENT;
            body = TOOLBAR_TO_SERVER_BODY_TEMPLATE_WITH_ATTACHMENT;
            attachmentData = configurationTransferData;
            // attachmentData refers to the caller's array, so this encode changes
            // configurationTransferData itself. A caller must not encode it again or reuse it as
            // plain data.
            Obfuscator.Obfuscate(attachmentData);
        }

        public static void CreateToolbarFilterConfigurationChangedMail_WithBodyAndAttachment(
            string configurationTransferBody, byte[] configurationTransferAttachment, out string subject, out string body, out byte[] attachmentData) {
            subject = TOOLBAR_TO_SERVER_SUBJECT_TEMPLATE_WITH_BODY;
            body = configurationTransferBody;
            attachmentData = configurationTransferAttachment;
            // Only the attachment is encoded in place. The body text is passed through as given,
            // and the caller's attachment array is changed.
            Obfuscator.Obfuscate(attachmentData);
        }

        /// <summary>
        /// Encodes the given bytes in place and returns the same array. Unlike the overload below,
        /// it builds no form fields.
        /// </summary>
        public static void CreateToolbarFilterConfigurationChangedMail_ViaWebProxy(
            byte[] configurationTransferBody,
            out byte[] attachmentData) {
            attachmentData = configurationTransferBody;
            Obfuscator.Obfuscate(attachmentData);
        }

        /// <summary>
        /// Builds a form-style payload "type=&lt;UserConfigurationSet as
        /// int&gt;&amp;smtp=&lt;url-encoded address&gt;&amp;data=&lt;url-encoded Base64 of the
        /// bytes&gt;" and returns its UTF-8 bytes. URL encoding is needed because Base64 may
        /// contain '+', '/' and '='. The bytes are not put through the attachment encode here.
        /// </summary>
        public static void CreateToolbarFilterConfigurationChangedMail_ViaWebProxy(
            string smtpAddress,
            byte[] configurationTransferData,
            out byte[] data) {
            var sb = new StringBuilder(0x800);
            sb.AppendFormat("type={0}", (int) ToolbarCommandTypeEnum.UserConfigurationSet);
            sb.Append('&');
            sb.AppendFormat("smtp={0}", HttpUtility.UrlEncode(smtpAddress));
            sb.Append('&');
            sb.AppendFormat("data={0}", HttpUtility.UrlEncode(Convert.ToBase64String(configurationTransferData)));
            data = Encoding.UTF8.GetBytes(sb.ToString());
        }

        [Obsolete(
            "This method is obsolete; Use CreateServerUserConfigurationMail_WithAttachment() instead",
            false)]
        internal static bool CreateServerUserConfigurationMail(
            IExchangeUser user,
            ToolbarServiceUsergroupSettings settings,
            MailFilterUserSettingsMap userSettings,
            ToolbarUserStatisticsContainer statisticsContainer,
            IPolicy policy, long senderVersion, string webProxyUrl, out string subject, out string body) {
            // Starts with the system settings text from ToolbarServiceSystemSettings, then appends
            // each filter's toolbar text. This method always returns true.
            var sb = new StringBuilder(0x800);
            sb.Append(
                ToolbarServiceSystemSettings.CreateConfigurationForTransfer(policy, settings, statisticsContainer, webProxyUrl));
            // Each incoming filter uses its stored user settings, or the filter's defaults when
            // none are stored. Only settings that implement IMailFilterUserSettingsOutlookToolbar
            // add text, and every settings object that is IDisposable is disposed after use,
            // whether or not it added text.
            foreach (IMailFilter mf in policy.GetFilters(MailDirectionEnum.Incoming)) {
                IMailFilterUserSettings mfus = userSettings.GetMailFilterUserSettings(mf.ModuleGUID) ??
                                               mf.InformationProvider.CreateDefaultUserSettings();
                if (mfus != null) {
                    if (mfus is IMailFilterUserSettingsOutlookToolbar) {
                        var mfusot = mfus as IMailFilterUserSettingsOutlookToolbar;
                        string mfot = mfusot.GetConfigurationAsString();
                        if (!string.IsNullOrEmpty(mfot)) {
                            sb.Append(mfot);
                        }
                    }
                    if (mfus is IDisposable) {
                        (mfus as IDisposable).Dispose();
                    }
                }
            }

            // The assembled text is packed under a UserConfigurationLoad header into the Base64
            // body template.
            body = FormatConfigurationForTransfer_WithBody(
                ToolbarCommandDirectionEnum.ClientToServer, ToolbarCommandTypeEnum.UserConfigurationLoad,
                ToolbarClientTypeEnum.Outlook2007Toolbar, senderVersion, sb.ToString());

            subject = TOOLBAR_TO_SERVER_SUBJECT_TEMPLATE_WITH_BODY;
            return true;
        }

        /// <summary>
        /// The web proxy path produces the same subject, body and encoded attachment as the mail
        /// attachment path.
        /// </summary>
        internal static void CreateServerUserConfigurationMail_ViaWebProxy(
            byte[] configurationTransferData,
            out string subject,
            out string body, out byte[] attachmentData) {
            CreateServerUserConfigurationMail_WithAttachment(configurationTransferData, out subject, out body, out attachmentData);
        }

        /// <summary>
        /// Assembles the same text as CreateServerUserConfigurationMail but packs it as one binary
        /// record with a length prefix. No trailer is added, and the bytes are returned unencoded.
        /// </summary>
        internal static byte[] FormatServerUserConfigurationForTransfer_WithAttachment(
            ToolbarServiceUsergroupSettings settings,
            MailFilterUserSettingsMap userSettings,
            ToolbarUserStatisticsContainer statisticsContainer,
            IPolicy policy, long senderVersion, string webProxyUrl) {
            var sb = new StringBuilder(0x800);
            sb.Append(
                ToolbarServiceSystemSettings.CreateConfigurationForTransfer(policy, settings, statisticsContainer, webProxyUrl));
            // Filters are visited in the order policy.GetFilters returns them, and their text is
            // appended in that order.
            foreach (IMailFilter mf in policy.GetFilters(MailDirectionEnum.Incoming)) {
                IMailFilterUserSettings mfus = userSettings.GetMailFilterUserSettings(mf.ModuleGUID) ??
                                               mf.InformationProvider.CreateDefaultUserSettings();
                if (mfus != null) {
                    if (mfus is IMailFilterUserSettingsOutlookToolbar) {
                        var mfusot = mfus as IMailFilterUserSettingsOutlookToolbar;
                        string mfot = mfusot.GetConfigurationAsString();
                        if (!string.IsNullOrEmpty(mfot)) {
                            sb.Append(mfot);
                        }
                    }
                    if (mfus is IDisposable) {
                        (mfus as IDisposable).Dispose();
                    }
                }
            }

            var transferData = FormatConfigurationForTransfer_WithAttachment(
                ToolbarCommandDirectionEnum.ClientToServer, ToolbarCommandTypeEnum.UserConfigurationLoad,
                ToolbarClientTypeEnum.Outlook2007Toolbar, senderVersion, sb.ToString());

            return transferData;
        }

        internal static void CreateServerUserConfigurationMail_WithAttachment(
            byte[] configurationTransferData,
            out string subject,
            out string body, out byte[] attachmentData) {
            // Delegates to the filter-configuration attachment builder, so the caller's array is
            // encoded in place.
            CreateToolbarFilterConfigurationChangedMail_WithAttachment(configurationTransferData,
                                                                       out subject,
                                                                       out body, out attachmentData);
        }
        #endregion

        #region Format and parsing methods

        /// <summary>
        /// Exact, case-sensitive match. A null subject throws NullReferenceException, because
        /// Equals is called on it.
        /// </summary>
        public static bool IsToolbarConfigurationSubject(string subject) {
            return subject.Equals(TOOLBAR_TO_SERVER_SUBJECT_TEMPLATE_WITH_BODY);
        }

        public static bool IsToolbarConfigurationSubject_WithAttachment(string subject) {
            return subject.Equals(TOOLBAR_TO_SERVER_SUBJECT_TEMPLATE_WITH_ATTACHMENT);
        }

        [Obsolete(
            "This method is obsolete; Use IsToolbarConfigurationMail_WithAttachment() instead",
            false)]
        public static bool IsToolbarConfigurationBody(string body) {
            // Walks backwards over trailing pairs of end-of-line characters, two at a time, while
            // more than two characters remain. For example, a final "\r\n\r\n" is skipped
            // entirely, and the walk stops at the first pair that is not made of two such
            // characters.
            if (body != null) {
                int i = body.Length;
                while (i > 2) {
                    if (!(MailStrategy.IsEndOfLineMarker(body[i - 1]) && MailStrategy.IsEndOfLineMarker(body[i - 2]))) {
                        break;
                    }
                    i -= 2;
                }
                // What remains must be at least as long as the full template. Its last
                // TOOLBAR_TO_SERVER_BODY_ID_TAG_LENGTH characters must then match
                // TOOLBAR_TO_SERVER_BODY_ID_TAG character by character.
                if (i >= TOOLBAR_TO_SERVER_BODY_TEMPLATE_LENGTH) {
                    int j = 0;
                    for (int k = i - TOOLBAR_TO_SERVER_BODY_ID_TAG_LENGTH; k != i; k++) {
                        if (body[k] != TOOLBAR_TO_SERVER_BODY_ID_TAG[j]) {
                            return false;
                        }
                        j++;
                    }
                    return true;
                }
            }
            return false;
        }

        public static bool IsToolbarConfigurationBody_WithAttachment(string body) {
            // Returns false for null. Otherwise the fixed attachment-variant body must appear
            // somewhere in the text, so surrounding extra text is accepted.
            return (body != null) &&
                   body.IndexOf(TOOLBAR_TO_SERVER_BODY_TEMPLATE_WITH_ATTACHMENT, StringComparison.InvariantCulture) !=
                   -1;
        }

        public static bool IsToolbarConfigurationMail_WithBody(string subject, string body) {
            return (IsToolbarConfigurationSubject(subject) && IsToolbarConfigurationBody(body));
        }

        public static bool IsToolbarConfigurationMail_WithAttachment(string subject, string body) {
            return (IsToolbarConfigurationSubject_WithAttachment(subject) &&
                    IsToolbarConfigurationBody_WithAttachment(body));
        }

        public static bool IsToolbarConfigurationMail_WithAttachment(IMail mail) {
            var subject = mail.Subject;
            var body = mail.TextBody;
            // Accepts either the attachment-variant or the body-variant subject and body pair. In
            // both cases it also requires an attachment named exactly Config.dat, so a
            // body-variant mail with no attachment returns false.
            if ((IsToolbarConfigurationSubject_WithAttachment(subject)
                 && IsToolbarConfigurationBody_WithAttachment(body))
                || (IsToolbarConfigurationSubject(subject) && IsToolbarConfigurationBody(body))) {
                for (int i = 0, n = mail.AttachmentCount; i != n; i++) {
                    var ma = mail.GetAttachment(i);
                    if (ma.Name.Equals(TOOLBAR_TO_SERVER_ATTACHMENT_NAME)) {
                        return true;
                    }
                }
            }

            return false;
        }

        [Obsolete(
            "This method is obsolete; Use FormatConfigurationForTransfer_WithAttachment() instead",
            true)]
        public static string FormatConfigurationForTransfer_WithBody(
            ToolbarCommandDirectionEnum direction, ToolbarCommandTypeEnum toolbarCommandType,
            ToolbarClientTypeEnum clientType, long senderVersion,
            List<string> smtpAddresses, List<string> data) {
            return string.Empty;
        }

        [Obsolete(
            "This method is obsolete; Use FormatConfigurationForTransfer_WithAttachment() instead",
            false)]
        public static string FormatConfigurationForTransfer_WithBody(
            ToolbarCommandDirectionEnum direction, ToolbarCommandTypeEnum toolbarCommandType,
            ToolbarClientTypeEnum clientType, long senderVersion, string data) {
            // Packs the 11-byte header and the UTF-8 data with no length prefix. The version, like
            // every Int32 length in this class, goes through BitConverter, so it uses the
            // machine's byte order both when written and when read back.
            byte directiona = (byte) direction;
            byte commanda = (byte) toolbarCommandType;
            byte clienta = (byte) clientType;
            byte[] version8b = BitConverter.GetBytes(senderVersion);
            // Null or empty data adds no data bytes, so the block is the bare header. Eleven bytes
            // become 16 Base64 characters.
            byte[] datab = !string.IsNullOrEmpty(data) ? Encoding.UTF8.GetBytes(data) : null;
            int datal = datab != null ? datab.Length : 0;
            byte[] mailnodyb = new byte[CONFIGURATION_HEADER_LENGTH + datal];
            mailnodyb[0] = directiona;
            mailnodyb[1] = commanda;
            mailnodyb[2] = clienta;
            Buffer.BlockCopy(version8b, 0, mailnodyb, 3, 8);
            if (datal != 0) {
                Buffer.BlockCopy(datab, 0, mailnodyb, CONFIGURATION_HEADER_LENGTH, datal);
            }

            // The Base64 output has line breaks inserted. Convert.FromBase64String skips
            // whitespace, so the legacy parser still decodes it.
            return
                string.Format(
                    CultureInfo.InvariantCulture,
                    TOOLBAR_TO_SERVER_BODY_TEMPLATE_WITH_BODY,
                    Convert.ToBase64String(
                        mailnodyb, Base64FormattingOptions.InsertLineBreaks));
        }

        public static byte[] FormatConfigurationForTransfer_ViaWebProxy(
            ToolbarCommandDirectionEnum direction, ToolbarCommandTypeEnum toolbarCommandType,
            ToolbarClientTypeEnum clientType, long senderVersion,
            List<string> smtpAddresses, List<string> dataList) {
            // The web proxy payload uses the same multi-record layout as the attachment.
            return FormatConfigurationForTransfer_WithAttachment(
                direction, toolbarCommandType,
                clientType, senderVersion, smtpAddresses, dataList);
        }

        public static byte[] FormatConfigurationForTransfer_WithAttachment(
            ToolbarCommandDirectionEnum direction, ToolbarCommandTypeEnum toolbarCommandType,
            ToolbarClientTypeEnum clientType, long senderVersion,
            List<string> smtpAddresses, List<string> dataList) {
            // Builds one record per data string, all with the same header values, then appends a
            // single trailer with the addresses and the record count. An empty dataList yields
            // only the trailer, with count 0.
            int n = dataList.Count;
            var transferDataList = new List<byte[]>(n);
            foreach (string data in dataList) {
                byte[] transferData = FormatConfigurationForTransfer_WithAttachment(direction, toolbarCommandType,
                                                                                    clientType, senderVersion, data);
                transferDataList.Add(transferData);
            }

            return FormatConfigurationForTransfer_WithAttachment(smtpAddresses, transferDataList);
        }

        public static byte[] FormatConfigurationForTransfer_WithAttachment(
            List<string> smtpAddresses, List<byte[]> transferDataList) {
            // Example: records of 20 and 30 bytes and a 59-byte trailer give 109 bytes, with the
            // second record at 20 and the trailer at 50.
            int numberOfTransferDataa = transferDataList.Count;
            byte[] magicBuffer = GetMagicBuffer(smtpAddresses, numberOfTransferDataa);
            int magicBufferLength = magicBuffer.Length;
            int totalBufferLength = magicBufferLength;
            foreach (byte[] transferData in transferDataList) {
                totalBufferLength += transferData.Length;
            }

            int i = 0;
            byte[] mailnodyb = new byte[totalBufferLength];
            // Records are copied in list order and the trailer goes last, which is what lets the
            // parser find the trailer from the end.
            for (int curTransferData = 0; curTransferData != numberOfTransferDataa; curTransferData++) {
                var transferData = transferDataList[curTransferData];
                var transferDataLength = transferData.Length;
                Buffer.BlockCopy(transferData, 0, mailnodyb, i, transferDataLength);
                i += transferDataLength;
            }
            Buffer.BlockCopy(magicBuffer, 0, mailnodyb, i, magicBufferLength);

            return mailnodyb;
        }

        private static byte[] GetMagicBuffer(List<string> smtpAddresses, int numberOfTransferData) {
            byte[] numberOfParsedToolbarCommandsData = BitConverter.GetBytes(numberOfTransferData);
            string combinedSmtpAddresses = String.Join(",", smtpAddresses.ToArray());
            byte[] smtpAddressesData = !string.IsNullOrEmpty(combinedSmtpAddresses)
                                           ? Encoding.UTF8.GetBytes(combinedSmtpAddresses)
                                           : null;
            int smtpAddressesLength = smtpAddressesData != null ? smtpAddressesData.Length : 0;
            var magicGuidData = Encoding.UTF8.GetBytes(MAGIC_GUID);
            int magicGuidLength = magicGuidData.Length;
            byte[] magicCommunicationData = new byte[NUMBER_OF_PARSED_TOOLBAR_COMMANDS_BUFFER_LENGTH +
                                                     LENGTH_OF_SMTP_ADDRESSES_DATA_LENGTH + smtpAddressesLength +
                                                     LENGTH_OF_MAGIC_COMMUNICATION_DATA_LENGTH +
                                                     magicGuidLength];
            // The stored total covers the whole trailer, including this field and the GUID. The
            // parser steps back this many bytes from the end to reach the count.
            int totalLength = magicCommunicationData.Length;
            byte[] totalLengthData = BitConverter.GetBytes(totalLength);
            byte[] smtpAddressesLengthData = BitConverter.GetBytes(smtpAddressesLength);
            Buffer.BlockCopy(numberOfParsedToolbarCommandsData, 0, magicCommunicationData, 0,
                             NUMBER_OF_PARSED_TOOLBAR_COMMANDS_BUFFER_LENGTH);
            Buffer.BlockCopy(smtpAddressesLengthData, 0, magicCommunicationData,
                             NUMBER_OF_PARSED_TOOLBAR_COMMANDS_BUFFER_LENGTH, LENGTH_OF_SMTP_ADDRESSES_DATA_LENGTH);
            if (smtpAddressesLength != 0) {
                Buffer.BlockCopy(smtpAddressesData, 0, magicCommunicationData,
                                 NUMBER_OF_PARSED_TOOLBAR_COMMANDS_BUFFER_LENGTH + LENGTH_OF_SMTP_ADDRESSES_DATA_LENGTH,
                                 smtpAddressesLength);
            }
            Buffer.BlockCopy(totalLengthData, 0, magicCommunicationData,
                             (NUMBER_OF_PARSED_TOOLBAR_COMMANDS_BUFFER_LENGTH + LENGTH_OF_SMTP_ADDRESSES_DATA_LENGTH +
                              smtpAddressesLength), LENGTH_OF_MAGIC_COMMUNICATION_DATA_LENGTH);
            Buffer.BlockCopy(magicGuidData, 0, magicCommunicationData,
                             (NUMBER_OF_PARSED_TOOLBAR_COMMANDS_BUFFER_LENGTH + LENGTH_OF_SMTP_ADDRESSES_DATA_LENGTH +
                              smtpAddressesLength + LENGTH_OF_MAGIC_COMMUNICATION_DATA_LENGTH), magicGuidLength);

            return magicCommunicationData;
        }

        /// <summary>
        /// Record layout: [0..3] data length, [4] direction, [5] command, [6] client, [7..14]
        /// version, [15..] UTF-8 data. Example: data "abc" gives an 18-byte record whose first four
        /// bytes hold 3.
        /// </summary>
        public static byte[] FormatConfigurationForTransfer_WithAttachment(
            ToolbarCommandDirectionEnum direction, ToolbarCommandTypeEnum toolbarCommandType,
            ToolbarClientTypeEnum clientType, long senderVersion, string data) {
            byte directionA = (byte) direction;
            byte commandA = (byte) toolbarCommandType;
            byte clientA = (byte) clientType;
            byte[] version8b = BitConverter.GetBytes(senderVersion);
            byte[] datab = !string.IsNullOrEmpty(data) ? Encoding.UTF8.GetBytes(data) : null;
            int datal = datab != null ? datab.Length : 0;
            byte[] length = BitConverter.GetBytes(datal);
            byte[] mailnodyb = new byte[4 + CONFIGURATION_HEADER_LENGTH + datal];
            Buffer.BlockCopy(length, 0, mailnodyb, 0, 4);
            mailnodyb[4] = directionA;
            mailnodyb[5] = commandA;
            mailnodyb[6] = clientA;
            Buffer.BlockCopy(version8b, 0, mailnodyb, 7, 8);
            if (datal != 0) {
                // 4 + 11 is the data offset after the length prefix and the header, the same as 4
                // + CONFIGURATION_HEADER_LENGTH.
                Buffer.BlockCopy(datab, 0, mailnodyb, 4 + 11, datal);
            }
            return mailnodyb;
        }

        [Obsolete(
            "This method is obsolete; Use FormatConfigurationForTransfer_WithAttachment() instead",
            false)]
        public static void FormatConfigurationForTransfer_WithBodyAndAttachment(
            ToolbarCommandDirectionEnum direction, ToolbarCommandTypeEnum toolbarCommandType,
            ToolbarClientTypeEnum clientType, long senderVersion, string data,
            out string body, out byte[] attachmentData) {
            // Both forms are built from the same inputs. The attachment bytes returned here are
            // not encoded.
            body = FormatConfigurationForTransfer_WithBody(direction, toolbarCommandType, clientType, senderVersion,
                                                           data);
            attachmentData =
                FormatConfigurationForTransfer_WithAttachment(direction, toolbarCommandType, clientType, senderVersion,
                                                              data);
        }

        [Obsolete(
            "This method is obsolete; Use ParseConfigurationMailToolbar_WithAttachment() instead",
            false)]
        public static bool ParseConfigurationMailToolbar_WithBody(
            string body, out ParsedToolbarCommand parsedData) {
            parsedData = null;
            // Assumes the body starts with the fixed top text; that prefix itself is not compared.
            // A null body throws, and invalid Base64 between the markers throws a FormatException
            // that is not caught here.
            if (body.Length >= TOOLBAR_TO_SERVER_BODY_TEMPLATE_LENGTH) {
                int endOfTransferData = body.IndexOf(TOOLBAR_TO_SERVER_BODY_TEMPLATE_BOTTOM,
                                                     TOOLBAR_TO_SERVER_BODY_TEMPLATE_TOP_LENGTH,
                                                     StringComparison.InvariantCulture);
                if (endOfTransferData != -1) {
                    byte[] mailnodyb =
                        Convert.FromBase64String(
                            body.Substring(TOOLBAR_TO_SERVER_BODY_TEMPLATE_TOP_LENGTH,
                                           endOfTransferData - TOOLBAR_TO_SERVER_BODY_TEMPLATE_TOP_LENGTH));

                    // The decoded array has no length prefix, so parsing starts at offset 0 and
                    // the data length is the array length minus the 11 header bytes.
                    return ParseConfigurationMailToolbarInternal(
                        mailnodyb, 0, mailnodyb.Length - CONFIGURATION_HEADER_LENGTH, out parsedData);
                }
            }

            return false;
        }

        private static bool ParseConfigurationMailToolbarInternal(
            byte[] attachmentData, int offset, int length, out ParsedToolbarCommand parsedData) {
            // offset points at the header and length is the number of data bytes after it. The
            // check requires offset + 11 + length to fit within the array, and negative values are
            // rejected.
            if (offset >= 0 && length >= 0 &&
                attachmentData.Length - CONFIGURATION_HEADER_LENGTH - offset >= length) {
                // Enum values are cast from single bytes without range checks, so an unknown byte
                // becomes an undefined enum member rather than an error.
                var direction = (ToolbarCommandDirectionEnum) attachmentData[offset];
                var command = (ToolbarCommandTypeEnum) attachmentData[1 + offset];
                var clientType = (ToolbarClientTypeEnum) attachmentData[2 + offset];
                long version = BitConverter.ToInt64(attachmentData, 3 + offset);

                string data = length - CONFIGURATION_HEADER_LENGTH > 0
                                  ? Encoding.UTF8.GetString(
                                      attachmentData, CONFIGURATION_HEADER_LENGTH + offset, length)
                                  : string.Empty;

                // A version equal to long.MaxValue is rejected, which returns false with
                // parsedData null.
                if (version < long.MaxValue) {
                    parsedData = new ParsedToolbarCommand();
                    parsedData.Direction = direction;
                    parsedData.ToolbarCommandType = command;
                    parsedData.ClientType = clientType;
                    // Dispose commands carry no settings, so their data is ignored and the command
                    // is accepted as it is.
                    if (command != ToolbarCommandTypeEnum.UserConfigurationDispose) {
                        // Each CRLF-separated line has the form "<guid>::<name>=<value>". For
                        // example, "e000835d-eefb-41e2-afea-d77c7795c78d::applyactionv2=..."
                        // yields SEMv4_SYSTEM_GUID, the name "applyactionv2" and the rest of the
                        // line as the value. Lines without "::", with an empty or unparsable GUID,
                        // without "=", or with an empty name are skipped.
                        foreach (
                            string line in
                                data.Split(new[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries)) {
                            int guidEnd = line.IndexOf("::", StringComparison.InvariantCulture);
                            if (guidEnd != -1) {
                                string guid = line.Substring(0, guidEnd);
                                if (!string.IsNullOrEmpty(guid)) {
                                    var guidvalue = Guid.Empty;
                                    try {
                                        guidvalue = new Guid(guid);
                                    } catch (FormatException) {
                                        continue;
                                    }

                                    var settings = parsedData.GetFilterSettings(guidvalue);

                                    guidEnd += 2;
                                    // Only the first '=' after "::" separates name from value, so
                                    // a value may itself contain '='. A name that repeats for the
                                    // same GUID overwrites the earlier value.
                                    int setting_index = line.IndexOf('=', guidEnd);
                                    if (setting_index != -1) {
                                        string setting_name = line.Substring(guidEnd, setting_index - guidEnd);
                                        string setting_value = line.Substring(setting_index + 1);
                                        if (!string.IsNullOrEmpty(setting_name)) {
                                            if (!settings.ContainsKey(setting_name)) {
                                                settings.Add(setting_name, setting_value);
                                            } else {
                                                settings[setting_name] = setting_value;
                                            }
                                            parsedData.SetFilterSettings(guidvalue, settings);
                                        }
                                    }
                                }
                            }
                        }
                        // A non-dispose command succeeds only when parsedData.Count is non-zero
                        // after the lines are read. parsedData is still handed out even when this
                        // returns false.
                        return parsedData.Count != 0;
                    }
                    return true;
                }
            }
            parsedData = null;
            return false;
        }

        public static bool ParseConfigurationMailToolbar_WithAttachment(
            IMail mail, out List<string> smtpAddresses, out List<ParsedToolbarCommand> parsedData) {
            parsedData = null;
            smtpAddresses = new List<string>(0);
            // Reads the first attachment whatever its name, fully into memory. It loops because
            // Stream.Read may return fewer bytes than requested. A stream longer than
            // Int32.MaxValue makes Convert.ToInt32 throw OverflowException.
            var ma = mail.GetAttachment(0);
            using (var stream = ma.GetStream()) {
                var streamSize = Convert.ToInt32(stream.Length);
                int j = 0;
                var mailnodyb = new byte[streamSize];
                while (streamSize != 0) {
                    int read = stream.Read(mailnodyb, j, streamSize);
                    streamSize -= read;
                    j += read;
                }
                return ParseConfigurationMailToolbar_WithAttachment(mailnodyb, out smtpAddresses, out parsedData);
            }
        }

        public static bool ParseConfigurationMailToolbar_WithAttachment(
            byte[] attachmentData, out List<string> smtpAddresses, out List<ParsedToolbarCommand> parsedData) {

            // The caller's array is decoded in place before anything else, so after the call it
            // holds decoded bytes whatever the result.
            Obfuscator.DeObfuscate(attachmentData);

            smtpAddresses = new List<string>(0);
            int attachmentDataLength = attachmentData.Length;
            if (attachmentDataLength > LENGTH_OF_MAGIC_COMMUNICATION_DATA_LENGTH) {
                ParsedToolbarCommand parsedCommand;
                // Check for old variant - if the first 4 bytes create a commandlength that is valid the whole
                // communicationdata buffer is parsed as a toolbar command. In the new communication case the
                // communication data is appended to the end of the attachmentdata byte buffer.
                int commandLength = BitConverter.ToInt32(attachmentData, 0);
                // Example: with commandLength 5, a buffer longer than 4 + 11 + 5 = 20 bytes has
                // trailing bytes. It is read as multi-record only if those bytes end with the GUID
                // text; otherwise it falls through to the single-record path below.
                if (attachmentDataLength > LENGTH_OF_MAGIC_COMMUNICATION_DATA_LENGTH + CONFIGURATION_HEADER_LENGTH + commandLength) {
                    // we possibly have mail magic communication buffer
                    if (FoundMagicGuid(attachmentData)) {
                        // noErrors ends up true only if every record parses, because each step
                        // ANDs the new result with the earlier ones. The parse call is evaluated
                        // first, so every record is still read after a failure.
                        bool noErrors = false;
                        var numberOfParsedToolbarCommands = 0;
                        // If the trailer fails its checks, the count is 0, the loop does not run
                        // and the method returns false.
                        GetMagicCommunicationData(attachmentData, out numberOfParsedToolbarCommands, out smtpAddresses);
                        parsedData = new List<ParsedToolbarCommand>(numberOfParsedToolbarCommands);
                        var offset = 0;
                        for (var i = 0; i != numberOfParsedToolbarCommands; i++) {
                            // Before each record, at least four bytes must remain for its length
                            // prefix, and the record must leave room for its 11-byte header after
                            // that prefix. Otherwise the whole parse returns false, and parsedData
                            // holds only the records already added.
                            if (offset < 0 || offset > attachmentDataLength - LENGTH_OF_SMTP_ADDRESSES_DATA_LENGTH) {
                                return false;
                            }
                            commandLength = BitConverter.ToInt32(attachmentData, offset);
                            if (commandLength < 0 ||
                                commandLength > attachmentDataLength - offset - CONFIGURATION_HEADER_LENGTH -
                                                LENGTH_OF_SMTP_ADDRESSES_DATA_LENGTH) {
                                return false;
                            }

                            // The header starts after the 4-byte prefix, and offset then moves
                            // past 4 + 11 + commandLength bytes. Example: a first record with
                            // commandLength 5 covers bytes 0..19, so the next starts at 20. A
                            // failed record is added as null.
                            noErrors = ParseConfigurationMailToolbarInternal(attachmentData,
                                offset + LENGTH_OF_SMTP_ADDRESSES_DATA_LENGTH,
                                commandLength, out parsedCommand) && (i == 0 || noErrors);
                            offset += CONFIGURATION_HEADER_LENGTH + LENGTH_OF_SMTP_ADDRESSES_DATA_LENGTH + commandLength;
                            parsedData.Add(parsedCommand);
                        }
                        return noErrors;
                    }
                }
                // Single-record path for buffers without a trailer. The header is read at offset
                // 4, the first four bytes give the data length, and the list holds one entry,
                // which is null if parsing failed. smtpAddresses stays empty on this path.
                if (attachmentDataLength > commandLength) {
                    bool result = ParseConfigurationMailToolbarInternal(
                        attachmentData, LENGTH_OF_SMTP_ADDRESSES_DATA_LENGTH, commandLength, out parsedCommand);
                    parsedData = new List<ParsedToolbarCommand>(1);
                    parsedData.Add(parsedCommand);
                    return result;
                }
            }
            // A buffer of four bytes or fewer gives false with parsedData null.
            parsedData = null;
            return false;
        }

        private static bool FoundMagicGuid(byte[] attachmentData) {
            var magicGuidData = Encoding.UTF8.GetBytes(MAGIC_GUID);
            int magicGuidDataLength = magicGuidData.Length;
            // The GUID text must occupy the last 36 bytes exactly. A buffer shorter than that
            // never matches.
            int magicGuidLocationOffset = attachmentData.Length - magicGuidDataLength;
            if (magicGuidLocationOffset < 0) {
                return false;
            }
            return Common.Functions.ByteArrayCompare(magicGuidData, 0, magicGuidDataLength,
                                                   attachmentData, magicGuidLocationOffset,
                                                   magicGuidDataLength);
        }

        /// <summary>
        /// Reads the trailer backwards. The Int32 just before the GUID text gives the trailer's
        /// total length, and stepping back that many bytes from the end reaches the count and the
        /// address length. In the 59-byte example, the total sits 40 bytes from the end and the
        /// trailer starts 59 bytes from the end.
        /// </summary>
        private static void GetMagicCommunicationData(byte[] attachmentData, out int numberOfParsedToolbarCommands, out List<string> smtpAddresses) {
            numberOfParsedToolbarCommands = 0;
            smtpAddresses = new List<string>(0);
            var magicGuidLength = Encoding.UTF8.GetBytes(MAGIC_GUID).Length;
            int offset = attachmentData.Length - (magicGuidLength + LENGTH_OF_MAGIC_COMMUNICATION_DATA_LENGTH);
            if (offset < 0) {
                return;
            }
            var totalMagicCommunicationDataLength = BitConverter.ToInt32(attachmentData, offset);
            int minimumMagicCommunicationDataLength = NUMBER_OF_PARSED_TOOLBAR_COMMANDS_BUFFER_LENGTH +
                                                      LENGTH_OF_SMTP_ADDRESSES_DATA_LENGTH +
                                                      LENGTH_OF_MAGIC_COMMUNICATION_DATA_LENGTH + magicGuidLength;
            if (totalMagicCommunicationDataLength < minimumMagicCommunicationDataLength ||
                totalMagicCommunicationDataLength > attachmentData.Length) {
                return;
            }
            offset = attachmentData.Length - totalMagicCommunicationDataLength;
            var commandCount = BitConverter.ToInt32(attachmentData, offset);
            offset += NUMBER_OF_PARSED_TOOLBAR_COMMANDS_BUFFER_LENGTH;
            var smtpAddressesDataLength = BitConverter.ToInt32(attachmentData, offset);
            offset += LENGTH_OF_SMTP_ADDRESSES_DATA_LENGTH;
            int commandsDataLength = attachmentData.Length - totalMagicCommunicationDataLength;
            // Each record needs at least 4 + 11 = 15 bytes, so the count cannot exceed the bytes
            // before the trailer divided by 15. The address length must also fit in the trailer's
            // variable part. On any failure the outputs stay at 0 and an empty list.
            if (commandCount < 0 ||
                commandCount > commandsDataLength / (LENGTH_OF_SMTP_ADDRESSES_DATA_LENGTH + CONFIGURATION_HEADER_LENGTH) ||
                smtpAddressesDataLength < 0 ||
                smtpAddressesDataLength > totalMagicCommunicationDataLength - minimumMagicCommunicationDataLength) {
                return;
            }
            numberOfParsedToolbarCommands = commandCount;
            var combinedSmtpAddresses = smtpAddressesDataLength > 0 ? Encoding.UTF8.GetString(attachmentData,
                                                                                                    offset,
                                                                                                    smtpAddressesDataLength) : string.Empty;
            // Split is limited to numberOfParsedToolbarCommands pieces, so any extra commas stay
            // inside the last address. A count of 0 gives an empty list even when address bytes
            // are present.
            smtpAddresses = new List<string>(combinedSmtpAddresses.Split(new[] { ',' }, numberOfParsedToolbarCommands, StringSplitOptions.RemoveEmptyEntries));
        }

        public static bool ParseConfigurationMailToolbar_ViaWebProxy(
            byte[] data,
            out List<string> smtpAddresses,
            out List<ParsedToolbarCommand> parsedData) {
            // The web proxy data goes through the same decode and layout checks as an attachment,
            // including the in-place decode of the caller's array.
            return ParseConfigurationMailToolbar_WithAttachment(data, out smtpAddresses, out parsedData);
        }

        public static string FormatFilterSettingsData(IMailFilterUserSettingsOutlookToolbar[] settings) {
            int n = settings.Length;
            // A single setting's string is returned as it is. Otherwise the strings are
            // concatenated with no separator, and an empty array yields an empty string.
            if (n == 1) {
                return settings[0].GetConfigurationAsString();
            }
            var sb = new StringBuilder(512);
            for (int i = 0; i != n; i++) {
                sb.Append(settings[i].GetConfigurationAsString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Wraps the formatted action list in one settings line,
        /// "&lt;SEMv4_SYSTEM_GUID&gt;::applyactionv2=&lt;actions&gt;\r\n".
        /// ParseConfigurationMailToolbarInternal reads it back under that GUID with the name
        /// "applyactionv2".
        /// </summary>
        public static string FormatApplyActionData(
            List<UserOutlookToolbarMailActionInformation> mailInformationList) {
            string actionSet = UserOutlookToolbarMailActionInformation.FormatMailActionInformation(
                mailInformationList);
            return
                string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}::{1}={2}\r\n",
                    SEMv4_SYSTEM_GUID,
                    SEMv4_SYSTEMFILTER_APPLYACTIONv2,
                    actionSet);
        }

        /// <summary>
        /// Sends an apply-action line with an empty action list. The value is whatever
        /// FormatMailActionInformation returns for an empty list.
        /// </summary>
        public static string FormatCheckEnabledData() {
            return
                FormatApplyActionData(
                    new List<UserOutlookToolbarMailActionInformation>(0));
        }

        /// <summary>
        /// Produces the same string as FormatCheckEnabledData.
        /// </summary>
        public static string FormatEmptyPellaLorFolderData() {
            return
                FormatApplyActionData(
                    new List<UserOutlookToolbarMailActionInformation>(0));
        }
        #endregion
    }
}
