/*
 * Carries toolbar configuration from the server to the Outlook toolbar client as text lines of the
 * form GUID::key=value. CreateConfigurationForTransfer builds those lines on the server from
 * user-group settings, a statistics container and a proxy URL. Parse turns the key/value pairs
 * stored under the same GUID back into a settings object. Both sides share the key names, the
 * format version and the encodings: Base64 for the logo, "1"/"0" for flags, integers for enums and
 * file-time ticks for the timestamp. A missing key leaves its field at the default, and so does a
 * payload whose version differs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PellaLor.Common;
using PellaLor.Enterprise.Data;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Common.Policy;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4
{
    /// <summary>
    /// Used for transferring configuration from the server to the Toolbar client.
    /// </summary>
    public sealed class ToolbarServiceSystemSettings
    {
        #region Key Value Definitions
        /// <summary>
        /// Format version written by CreateConfigurationForTransfer. Parse reads the other keys
        /// only when the received version equals this value, so a reader with a different value
        /// falls back to defaults for everything.
        /// </summary>
        private const uint VERSION = 1;
        /// <summary>
        /// Section identifier. It prefixes every line written by CreateConfigurationForTransfer and
        /// selects the pairs Parse receives from GetFilterSettings.
        /// </summary>
        private const string ToolbarServiceSystemSettingsGuid = "e000835d-eefb-41e2-afea-d77c7795c78d";
        /// <summary>
        /// Each key below must match, character for character, the literal key in the format string
        /// of CreateConfigurationForTransfer, because that string does not use these constants.
        /// Renaming only one side makes Parse skip the value without any error.
        /// </summary>
        private const string KEY_TOOLBARSETTINGS_VERSION = "toolbarsettingsversion";
        private const string KEY_TOOLBARIMAGE = "toolbarimg";
        private const string KEY_TOOLBARIMAGE_URL = "toolbarimgurl";
        private const string KEY_TOOLBARMSG = "toolbarmsg";
        private const string KEY_TOOLBAR_URL = "toolbarurl";
        private const string KEY_TOOLBAR_STATISTICS_PROCESSED_EMAILS = "toolbarprocessed";
        private const string KEY_TOOLBAR_STATISTICS_BLOCKED_BY_PELLALOR = "toolbarblocked";
        private const string KEY_TOOLBAR_STATISTICS_IGNORED_BY_PELLALOR = "toolbarignored";
        private const string KEY_TOOLBAR_STATISTICS_BLOCKED_BY_USER = "toolbaruserblocked";
        private const string KEY_TOOLBAR_STATISTICS_IGNORED_BY_USER = "toolbaruserignored";
        private const string KEY_TOOLBAR_STATISTICS_PROCESSED_BY_USER = "toolbaruserprocessed";
        private const string KEY_TOOLBAR_STATISTICS_COMMUNITY_PROCESSED = "toolbarcommunityprocessed";
        private const string KEY_TOOLBAR_STATISTICS_COMMUNITY_BLOCKED = "toolbarcommunityblocked";
        private const string KEY_TOOLBAR_STATISTICS_COMMUNITY_TIMESTAMP = "toolbarcommunitytimestamp";
        private const string KEY_TOOLBAR_STATISTICS_COMMUNITY_PROCESSED_FACTOR = "toolbarcommunityprocessedfactor";
        private const string KEY_TOOLBAR_STATISTICS_COMMUNITY_BLOCKED_FACTOR = "toolbarcommunityblockedfactor";
        private const string KEY_TOOLBAR_CLIENT_INITIATED_UPDATE_ALLOWED = "toolbarclientinitupdateallowed";
        private const string KEY_TOOLBAR_CLIENT_UPDATE_TYPE = "toolbarclientupdatetype";
        private const string KEY_TOOLBAR_CLIENT_SYNCHRONIZE_TYPE_CHANGE_ALLOWED = "toolbarclientsynctypechangeallowed";
        private const string KEY_TOOLBAR_CLIENT_SYNCHRONIZE_TYPE = "toolbarclientsynctype";
        private const string KEY_TOOLBAR_CLIENT_PRIMARYSETTINGSOWNER_TYPE = "toolbarclientsettingsownertype";
        private const string KEY_TOOLBAR_CLIENT_PRIMARYSETTINGSOWNER_CHANGE_ALLOWED = "toolbarclientsettingsownertypechangeallowed";
        private const string KEY_TOOLBAR_SERVER_VERSION = "toolbarserverversion";
        private const string KEY_TOOLBAR_WEBPROXY_URL = "toolbarwebproxyurl";
        #endregion

        #region Fields
        /// <summary>
        /// Logo bytes. Stays null when the key is absent or its value is empty.
        /// </summary>
        private byte[] _toolbarImage;
        /// <summary>
        /// Server version number as a long, read from toolbarserverversion. Zero when absent.
        /// </summary>
        private long _serverVersionLSN;
        private string _toolbarImgUrl = string.Empty;
        private string _toolbarMessage = string.Empty;
        private string _toolbarUrl = string.Empty;
        /// <summary>
        /// These initial values are what a client sees when a key is missing or the version does
        /// not match. Flags default to true, the update type to AskFirst, synchronization to
        /// Every_2_Hours and the settings owner to Server.
        /// </summary>
        private bool _clientInitiatedUpdateAllowed = true;
        private bool _clientSynchronizationTypeChangeAllowed = true;
        private ToolbarClientUpdateTypeEnum _clientUpdateType = ToolbarClientUpdateTypeEnum.AskFirst;
        private ToolbarClientSynchronizationTypeEnum _clientSynchronizationType = ToolbarClientSynchronizationTypeEnum.Every_2_Hours;
        /// <summary>
        /// Each instance gets its own container, and Parse fills that container in place rather
        /// than replacing it.
        /// </summary>
        private ToolbarUserStatisticsContainer _statisticsContainer = new ToolbarUserStatisticsContainer();
        private ToolbarClientPrimaryOwnerOfSettingsEnum _primaryOwnerOfSettings = ToolbarClientPrimaryOwnerOfSettingsEnum.Server;
        private bool _clientPrimaryOwnerOfSettingsChangeAllowed = true;
        private string _toolbarWebProxyUrl = string.Empty;
        #endregion

        #region Constructor
        /// <summary>
        /// Private, so instances come only from Parse, which starts from the field defaults.
        /// </summary>
        private ToolbarServiceSystemSettings()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets/Sets the last available server version.
        /// </summary>
        public long ServerVersionLSN
        {
            // Filled by Parse from toolbarserverversion. The writer always sends the value it
            // derives from its fixed version string.
            get { return _serverVersionLSN; }
            set { _serverVersionLSN = value; }
        }

        /// <summary>
        /// Gets/Sets the primary owner of Toolbar setting parameters.
        /// </summary>
        public ToolbarClientPrimaryOwnerOfSettingsEnum ClientPrimaryOwnerOfSettings
        {
            get { return _primaryOwnerOfSettings; }
            set { _primaryOwnerOfSettings = value; }
        }

        /// <summary>
        /// Gets/Sets whether the primary owner setting is allowed for being changing by the Toolbar client.
        /// </summary>
        public bool ClientPrimaryOwnerOfSettingsChangeAllowed
        {
            get { return _clientPrimaryOwnerOfSettingsChangeAllowed; }
            set { _clientPrimaryOwnerOfSettingsChangeAllowed = value; }
        }

        /// <summary>
        /// Gets/Sets the Web proxy url.
        /// </summary>
        public string ToolbarWebProxyUrl
        {
            get { return _toolbarWebProxyUrl; }
            // The server writes this from the webProxyUrl argument unchanged, so a null argument
            // arrives as an empty value.
            set { _toolbarWebProxyUrl = value; }
        }

        /// <summary>
        /// Gets/Sets the toolbar logo.
        /// </summary>
        public byte[] ToolbarImage
        {
            get { return _toolbarImage; }
            set { _toolbarImage = value; }
        }

        /// <summary>
        /// Gets/Sets the toolbar logo URL.
        /// </summary>
        public string ToolbarImageUrl
        {
            get { return _toolbarImgUrl; }
            set { _toolbarImgUrl = value; }
        }

        /// <summary>
        /// Gets/Sets the toolbar message.
        /// </summary>
        public string ToolbarMessage
        {
            get { return _toolbarMessage; }
            set { _toolbarMessage = value; }
        }

        /// <summary>
        /// Gets/Sets the toolbar url.
        /// </summary>
        public string ToolbarUrl
        {
            get { return _toolbarUrl; }
            set { _toolbarUrl = value; }
        }

        /// <summary>
        /// Gets/Sets the toolbar statistics container.
        /// </summary>
        public ToolbarUserStatisticsContainer StatisticsContainer
        {
            get { return _statisticsContainer; }
            // Assigning here replaces the whole container object. Parse only sets members, so
            // statistics that were not sent keep whatever a new container holds.
            set { _statisticsContainer = value; }
        }

        /// <summary>
        /// Gets/Sets whether toolbar update is allowed for being initiated by the Toolbar client.
        /// </summary>
        public bool ClientInitiatedUpdateAllowed
        {
            get { return _clientInitiatedUpdateAllowed; }
            set { _clientInitiatedUpdateAllowed = value; }
        }

        /// <summary>
        /// Gets/Sets the toolbar update type.
        /// </summary>
        public ToolbarClientUpdateTypeEnum ClientUpdateType
        {
            get { return _clientUpdateType; }
            set { _clientUpdateType = value; }
        }

        /// <summary>
        /// Gets/Sets whether the synchronization type is allowed for being changing by the Toolbar client.
        /// </summary>
        public bool ClientSynchronizationTypeChangeAllowed
        {
            get { return _clientSynchronizationTypeChangeAllowed; }
            set { _clientSynchronizationTypeChangeAllowed = value; }
        }

        /// <summary>
        /// Gets/Sets the requested synchronization type.
        /// </summary>
        public ToolbarClientSynchronizationTypeEnum ClientSynchronizationType
        {
            get { return _clientSynchronizationType; }
            set { _clientSynchronizationType = value; }
        }
        #endregion

        #region Methods
        #region Public Methods
        /// <summary>
        /// Parses toolbar setting parameters.
        /// </summary>
        /// <param name="parsedData">The parsed data.</param>
        /// <returns>The parsed object.</returns>
        public static ToolbarServiceSystemSettings Parse(ParsedToolbarCommand parsedData)
        {
            // Starts from defaults, and every branch below only overwrites a field whose key was
            // found. Whenever Parse returns, the result is a populated object, even when no keys
            // arrive.
            ToolbarServiceSystemSettings settings = new ToolbarServiceSystemSettings();
            // Only the pairs stored under this class's GUID are considered. They are looked up by
            // bare key names such as toolbarmsg, without the GUID prefix.
            Dictionary<string, string> settingValues = parsedData.GetFilterSettings(new Guid(ToolbarServiceSystemSettingsGuid));

            string value;

            // Without a version key nothing else is read, and the object comes back with all
            // defaults.
            if (settingValues.TryGetValue(KEY_TOOLBARSETTINGS_VERSION, out value))
            {

                // Convert.ToUInt32 throws on text that is not a non-negative integer, so such a
                // value ends Parse with an exception rather than defaults.
                uint version = Convert.ToUInt32(value);

                // A version other than VERSION (for example 2 when VERSION is 1) skips every key
                // and yields defaults.
                if (version == VERSION)
                {
                    if (settingValues.TryGetValue(KEY_TOOLBARIMAGE, out value))
                    {
                        // An empty value maps back to null, mirroring the writer, which sends an
                        // empty value when there is no logo. Text that is not valid Base64 makes
                        // Convert.FromBase64String throw.
                        settings.ToolbarImage = (String.IsNullOrEmpty(value) ? null : Convert.FromBase64String(value));
                    }

                    if (settingValues.TryGetValue(KEY_TOOLBARIMAGE_URL, out value))
                    {
                        // URL and message strings are taken exactly as sent, including an empty
                        // string.
                        settings.ToolbarImageUrl = value;
                    }

                    if (settingValues.TryGetValue(KEY_TOOLBARMSG, out value))
                    {
                        settings.ToolbarMessage = value;
                    }

                    if (settingValues.TryGetValue(KEY_TOOLBAR_URL, out value))
                    {
                        settings.ToolbarUrl = value;
                    }

                    if (settingValues.TryGetValue(KEY_TOOLBAR_CLIENT_INITIATED_UPDATE_ALLOWED, out value))
                    {
                        // Only the exact text "1" means true, so "0", "true" or an empty value all
                        // give false. A missing key keeps the default of true.
                        settings.ClientInitiatedUpdateAllowed = (value == "1");
                    }

                    if (settingValues.TryGetValue(KEY_TOOLBAR_CLIENT_UPDATE_TYPE, out value))
                    {
                        // Convert.ToInt32 throws on non-numeric text. A numeric value is cast
                        // without a range check, so 7 is stored as an enum value even if no member
                        // has it.
                        settings.ClientUpdateType = (ToolbarClientUpdateTypeEnum)Convert.ToInt32(value);
                    }

                    if (settingValues.TryGetValue(KEY_TOOLBAR_CLIENT_SYNCHRONIZE_TYPE_CHANGE_ALLOWED, out value))
                    {
                        // Same rule as above: only "1" is true, and a missing key keeps true.
                        settings.ClientSynchronizationTypeChangeAllowed = (value == "1");
                    }

                    int numValue;

                    // Uses TryParse, so unparsable text keeps Every_2_Hours. As with the update
                    // type, any integer is cast without checking that the enum defines it.
                    if (settingValues.TryGetValue(KEY_TOOLBAR_CLIENT_SYNCHRONIZE_TYPE, out value) && int.TryParse(value, out numValue))
                    {
                        settings.ClientSynchronizationType = (ToolbarClientSynchronizationTypeEnum)numValue;
                    }

                    ulong ulongValue;

                    // Each counter is set only if its text parses as an unsigned 64-bit number.
                    // For example, "-5" or an empty value leaves the container's current value
                    // unchanged.
                    if (settingValues.TryGetValue(KEY_TOOLBAR_STATISTICS_PROCESSED_EMAILS, out value) && ulong.TryParse(value, out ulongValue))
                    {
                        settings.StatisticsContainer.GlobalProcessed = ulongValue;
                    }

                    if (settingValues.TryGetValue(KEY_TOOLBAR_STATISTICS_BLOCKED_BY_PELLALOR, out value) && ulong.TryParse(value, out ulongValue))
                    {
                        settings.StatisticsContainer.GlobalBlocked = ulongValue;
                    }

                    if (settingValues.TryGetValue(KEY_TOOLBAR_STATISTICS_IGNORED_BY_PELLALOR, out value) && ulong.TryParse(value, out ulongValue))
                    {
                        settings.StatisticsContainer.GlobalIgnored = ulongValue;
                    }

                    if (settingValues.TryGetValue(KEY_TOOLBAR_STATISTICS_BLOCKED_BY_USER, out value) && ulong.TryParse(value, out ulongValue))
                    {
                        settings.StatisticsContainer.UserBlocked = ulongValue;
                    }

                    if (settingValues.TryGetValue(KEY_TOOLBAR_STATISTICS_IGNORED_BY_USER, out value) && ulong.TryParse(value, out ulongValue))
                    {
                        settings.StatisticsContainer.UserIgnored = ulongValue;
                    }

                    if (settingValues.TryGetValue(KEY_TOOLBAR_STATISTICS_PROCESSED_BY_USER, out value) && ulong.TryParse(value, out ulongValue))
                    {
                        settings.StatisticsContainer.UserProcessed = ulongValue;
                    }

                    if (settingValues.TryGetValue(KEY_TOOLBAR_STATISTICS_COMMUNITY_PROCESSED, out value) && ulong.TryParse(value, out ulongValue))
                    {
                        settings.StatisticsContainer.CommunityProcessed = ulongValue;
                    }

                    if (settingValues.TryGetValue(KEY_TOOLBAR_STATISTICS_COMMUNITY_BLOCKED, out value) && ulong.TryParse(value, out ulongValue))
                    {
                        settings.StatisticsContainer.CommunityBlocked = ulongValue;
                    }

                    float floatValue;

                    // float.TryParse uses the current culture, and so does AppendFormat on the
                    // writer side. Writer and reader must therefore use the same decimal separator
                    // for a factor such as one half to round-trip.
                    if (settingValues.TryGetValue(KEY_TOOLBAR_STATISTICS_COMMUNITY_PROCESSED_FACTOR, out value) && float.TryParse(value, out floatValue))
                    {
                        settings.StatisticsContainer.CommunityProcessedFactor = floatValue;
                    }

                    if (settingValues.TryGetValue(KEY_TOOLBAR_STATISTICS_COMMUNITY_BLOCKED_FACTOR, out value) && float.TryParse(value, out floatValue))
                    {
                        settings.StatisticsContainer.CommunityBlockedFactor = floatValue;
                    }

                    long longValue;

                    // The value is UTC file-time ticks, as produced by ToFileTimeUtc in
                    // CreateConfigurationForTransfer.
                    if (settingValues.TryGetValue(KEY_TOOLBAR_STATISTICS_COMMUNITY_TIMESTAMP, out value) && long.TryParse(value, out longValue))
                    {
                        try
                        {
                            // FromFileTimeUtc throws for negative ticks such as -1. The empty
                            // catch then keeps the container's previous timestamp instead of
                            // failing the whole parse.
                            settings.StatisticsContainer.CommunityBaseValueTimestamp = DateTime.FromFileTimeUtc(longValue);
                        }
                        catch { }
                    }

                    if (settingValues.TryGetValue(KEY_TOOLBAR_WEBPROXY_URL, out value))
                    {
                        // Taken as sent. The writer substitutes an empty value for a null proxy
                        // URL.
                        settings.ToolbarWebProxyUrl = value;
                    }

                    // numValue is reused from the synchronization-type parse, but TryParse
                    // overwrites it first, so no earlier value can be applied here. Any integer is
                    // cast unchecked.
                    if (settingValues.TryGetValue(KEY_TOOLBAR_CLIENT_PRIMARYSETTINGSOWNER_TYPE, out value) && int.TryParse(value, out numValue))
                    {
                        settings.ClientPrimaryOwnerOfSettings = (ToolbarClientPrimaryOwnerOfSettingsEnum)numValue;
                    }

                    if (settingValues.TryGetValue(KEY_TOOLBAR_CLIENT_PRIMARYSETTINGSOWNER_CHANGE_ALLOWED, out value))
                    {
                        // Same "1"-only rule as the other flags; a missing key keeps true.
                        settings.ClientPrimaryOwnerOfSettingsChangeAllowed = (value == "1");
                    }

                    // longValue is reused from the timestamp parse and overwritten by TryParse.
                    // The writer produces this number with Conversion.ConvertVersionNumberToLong.
                    if (settingValues.TryGetValue(KEY_TOOLBAR_SERVER_VERSION, out value) && long.TryParse(value, out longValue))
                    {
                        settings.ServerVersionLSN = longValue;
                    }
                }
            }

            // Returned even when only some keys were present. Callers cannot tell a default from a
            // value that was actually sent.
            return settings;
        }
        #endregion

        #region Non-Public Methods
        /// <summary>
        /// Creates the Toolbar configuration as key/value lines.
        /// </summary>
        /// <param name="policy">The source policy.</param>
        /// <param name="settings">The source toolbar user-group settings.</param>
        /// <param name="statisticsContainer">The source statistics container.</param>
        /// <param name="webProxyUrl">The source Web proxy url.</param>
        /// <returns>The configuration.</returns>
        internal static string CreateConfigurationForTransfer(IPolicy policy, ToolbarServiceUsergroupSettings settings, ToolbarUserStatisticsContainer statisticsContainer, string webProxyUrl)
        {
            // 1024 is only the starting capacity. A Base64 logo can make the builder grow well
            // beyond it.
            StringBuilder configurationBuilder = new StringBuilder(1024);
            // A null logo is written as an empty value, which Parse turns back into null.
            byte[] image = settings.GetLogoForMailClient();

            // Writes one line per key in a single format call, each line shaped as GUID::key=value
            // and ended by CRLF. Argument {0} is the GUID repeated on every line, and arguments
            // {1} to {24} must stay paired with their keys, so a message of Hello yields the line
            // GUID::toolbarmsg=Hello. Flags are written as "1" or "0", enums as their integer
            // values and the timestamp as UTC file-time ticks. Values are inserted as plain text
            // with no escaping.
            configurationBuilder.AppendFormat(
                "{0}::toolbarimg={1}\r\n" +
                "{0}::toolbarimgurl={2}\r\n" +
                "{0}::toolbarmsg={3}\r\n" +
                "{0}::toolbarurl={4}\r\n" +
                "{0}::toolbarsettingsversion={5}\r\n" +
                "{0}::toolbarprocessed={6}\r\n" +
                "{0}::toolbarblocked={7}\r\n" +
                "{0}::toolbarignored={8}\r\n" +
                "{0}::toolbaruserblocked={9}\r\n" +
                "{0}::toolbaruserignored={10}\r\n" +
                "{0}::toolbaruserprocessed={11}\r\n" +
                "{0}::toolbarcommunityprocessed={12}\r\n" +
                "{0}::toolbarcommunityblocked={13}\r\n" +
                "{0}::toolbarcommunityprocessedfactor={14}\r\n" +
                "{0}::toolbarcommunityblockedfactor={15}\r\n" +
                "{0}::toolbarcommunitytimestamp={16}\r\n" +
                "{0}::toolbarclientinitupdateallowed={17}\r\n" +
                "{0}::toolbarclientupdatetype={18}\r\n" +
                "{0}::toolbarclientsynctypechangeallowed={19}\r\n" +
                "{0}::toolbarclientsynctype={20}\r\n" +
                "{0}::toolbarwebproxyurl={21}\r\n" +
                "{0}::toolbarclientsettingsownertype={22}\r\n" +
                "{0}::toolbarclientsettingsownertypechangeallowed={23}\r\n" + 
                "{0}::toolbarserverversion={24}\r\n",
                ToolbarServiceSystemSettingsGuid,
                image == null ? String.Empty : Convert.ToBase64String(image),
                (String.IsNullOrEmpty(settings.LogoUrl) ? string.Empty : settings.LogoUrl),
                (String.IsNullOrEmpty(settings.Message) ? string.Empty : settings.Message),
                (String.IsNullOrEmpty(settings.MessageUrl) ? string.Empty : settings.MessageUrl),
                VERSION,
                statisticsContainer.GlobalProcessed,
                statisticsContainer.GlobalBlocked,
                statisticsContainer.GlobalIgnored,
                statisticsContainer.UserBlocked,
                statisticsContainer.UserIgnored,
                statisticsContainer.UserProcessed,
                statisticsContainer.CommunityProcessed,
                statisticsContainer.CommunityBlocked,
                statisticsContainer.CommunityProcessedFactor,
                statisticsContainer.CommunityBlockedFactor,
                statisticsContainer.CommunityBaseValueTimestamp.ToFileTimeUtc(),
                (settings.ClientInitiatedToolbarUpdateAllowed ? "1" : "0"),
                (int)settings.ClientUpdateType,
                (settings.ClientSynchronizeTypeChangeAllowed ? "1" : "0"),
                (int)settings.ClientSynchronizationType,
                webProxyUrl,
                (int)settings.ClientPrimaryOwnerOfSettings,
                (settings.ClientPrimaryOwnerOfSettingsChangeAllowed ? "1" : "0"),
                Conversion.ConvertVersionNumberToLong("6.3.0.5"));

            // The result ends with the CRLF of the toolbarserverversion line. Every key in it has
            // a matching KEY_ constant that Parse looks up.
            return configurationBuilder.ToString();
        }
        #endregion
        #endregion
    }
}
