/*
 * Holds one user's sender filter settings: allowed and blocked email addresses and domains, plus a
 * flag that decides whether an unblock also trusts the sender. Each list property setter sorts the
 * array in place and records whether any entry has a '*' or '?' wildcard. The binary reader, the
 * key-value reader and the toolbar handlers all change lists through these setters. The settings
 * are carried in three forms: a versioned binary stream, JSON attributes, and key-value text in
 * which each list is a comma-joined string. ProcessToolbarCommand reads the key-value form back,
 * and FireToolbarEvents applies the toolbar's trust, block and unblock actions.
 */
namespace PellaLor.Common.Policy.Filter.Sender {
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Text;

    using PellaLor.Common;
    using PellaLor.Common.Data;
    using PellaLor.Common.IO.Serialization;
    using PellaLor.Common.IO.Serialization.JSON;
    using PellaLor.Common.Net.Mail;
    using PellaLor.Common.Plugin.v1.Client.Filter;
    using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
    using PellaLor.Common.Plugin.v1.UserDirectory;
    using PellaLor.Common.Policy.Filter.Sender.Toolbar.Outlook;

    [Serializable]
    public sealed class SenderFilterUserSettings : PellaLor.Common.Data.Settings, IMailFilterUserSettingsOutlookToolbar {
        #region Constants (private)
        /// <summary>
        /// Format version, returned by Version and matched in DeserializeObjectDataCallback.
        /// Version 2 streams carry the unblock flag after the four lists; version 1 streams end
        /// after the lists.
        /// </summary>
        private const UInt32 VERSION = 2;
        /// <summary>
        /// Prefix of every line in GetConfigurationAsString, written as GUID::KEY=value.
        /// </summary>
        private const string SEMv4_SENDERFILTER_GUID = "{4881EB23-2C55-44f8-AE1D-40BFE93693E1}";
        /// <summary>
        /// Used by the field initializer, and as the fallback value in both the binary and the JSON
        /// reader.
        /// </summary>
        private const Boolean DEFAULT_WHITELISTEMAILADDRESSONUNBLOCK = true;

        private static readonly Guid MODULE_GUID = FilterCommonConfiguration.SENDERFILTER_MODULE_GUID;
        /// <summary>
        /// Shared zero-length array: the starting value of every list and the fallback for absent
        /// arrays in both readers. Sorting it in PrepareEntry leaves it unchanged, so all fields
        /// can share this one instance.
        /// </summary>
        private static readonly String[] EMPTY_LIST = new String[] { };
        #endregion

        #region Key-value pairs (string constants for strings used to attach values)
        /// <summary>
        /// Short keys naming each value in the key-value text. ProcessToolbarCommand looks up the
        /// same strings, so renaming one breaks the round trip between the two methods.
        /// </summary>
        private const String USER_WHITELIST_EMAIL_KEY = "UWLE";
        private const String USER_WHITELIST_DOMAIN_KEY = "UWLD";

        private const String USER_BLACKLIST_EMAIL_KEY = "UBLE";
        private const String USER_BLACKLIST_DOMAIN_KEY = "UBLD";

        private const String USER_WHITELIST_EMAIL_ON_UNBLOCK_KEY = "UWLEOUNBLK";
        /// <summary>
        /// Written with value 1 only when IsNullSettings is set. When ProcessToolbarCommand sees it
        /// with value 1, it skips every other key.
        /// </summary>
        private const String USER_IS_NULL_SETTINGS = "ISNULL";
        #endregion

        #region Member variables
        /// <summary>
        /// Set by PrepareEntry each time the matching list is assigned through its property: true
        /// when any entry contains '*' or '?'.
        /// </summary>
        private Boolean _userWhiteListEmails_HasWildcard;
        private Boolean _userWhiteListDomains_HasWildcard;
        private Boolean _userBlackListEmails_HasWildcard;
        private Boolean _userBlackListDomains_HasWildcard;
        private Boolean _isNullSettings; // must default to false since we construct object ourselves.

        /// <summary>
        /// The initializers also run before the deserialization constructor body, so a value that
        /// the stream does not supply keeps the value given here.
        /// </summary>
        private String[] _userWhiteListEmails = EMPTY_LIST;
        private String[] _userWhiteListDomains = EMPTY_LIST;
        private String[] _userBlackListEmails = EMPTY_LIST;
        private String[] _userBlackListDomains = EMPTY_LIST;
        private Boolean _whitelistEmailAddressOnUnblock = DEFAULT_WHITELISTEMAILADDRESSONUNBLOCK;
        
        #endregion

        #region Construction/Destruction
        public SenderFilterUserSettings() : base() { }
        #endregion

        #region Construction/Destruction (private)
        /// <summary>
        /// Used by Clone. Lists are copied through CloneableHelper. The wildcard flags are copied
        /// as they stand rather than recomputed, so the copy reports exactly the flags the source
        /// holds.
        /// </summary>
        private SenderFilterUserSettings(SenderFilterUserSettings clone)
            : base() {
            _userWhiteListEmails = CloneableHelper.Clone(clone._userWhiteListEmails);
            _userWhiteListDomains = CloneableHelper.Clone(clone._userWhiteListDomains);
            _userBlackListEmails = CloneableHelper.Clone(clone._userBlackListEmails);
            _userBlackListDomains = CloneableHelper.Clone(clone._userBlackListDomains);

            _userWhiteListEmails_HasWildcard = clone._userWhiteListEmails_HasWildcard;
            _userWhiteListDomains_HasWildcard = clone._userWhiteListDomains_HasWildcard;
            _userBlackListEmails_HasWildcard = clone._userBlackListEmails_HasWildcard;
            _userBlackListDomains_HasWildcard = clone._userBlackListDomains_HasWildcard;

            _whitelistEmailAddressOnUnblock = clone._whitelistEmailAddressOnUnblock;
            _isNullSettings = clone._isNullSettings;
        }

        /// <summary>
        /// Passes straight to the base Settings constructor. The field initializers above have
        /// already run by then.
        /// </summary>
        private SenderFilterUserSettings(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }
        #endregion

        #region Serialization/Deserialization (optional)

        #region Serialization Support (public)
        /// <summary>
        /// Writes the four lists and then the flag. DeserializeObjectDataCallback reads them back
        /// in exactly this order, so a new field must be appended here, read in a new version case,
        /// and VERSION raised.
        /// </summary>
        public override void SerializeObjectDataCallback(SerializationWriter writer) {
            writer.Write(_userWhiteListEmails);
            writer.Write(_userWhiteListDomains);
            writer.Write(_userBlackListEmails);
            writer.Write(_userBlackListDomains);
            writer.Write(_whitelistEmailAddressOnUnblock);
        }
        #endregion

        #region Deserialization Support (public)
        /// <summary>
        /// Assigns lists through the properties, so each one is sorted and its wildcard flag is
        /// recomputed on load. A version 1 stream holds only the lists, which leaves the unblock
        /// flag at true. A version other than 1 or 2 matches no case and leaves every field as it
        /// was.
        /// </summary>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, UInt32 version) {
            switch (version) {
                case VERSION:
                    UserWhiteListEmails = reader.ReadStringArray(EMPTY_LIST);
                    UserWhiteListDomains = reader.ReadStringArray(EMPTY_LIST);
                    UserBlackListEmails = reader.ReadStringArray(EMPTY_LIST);
                    UserBlackListDomains = reader.ReadStringArray(EMPTY_LIST);

                    _whitelistEmailAddressOnUnblock = reader.ReadBoolean(DEFAULT_WHITELISTEMAILADDRESSONUNBLOCK);
                    break;

                case 1:
                    UserWhiteListEmails = reader.ReadStringArray(EMPTY_LIST);
                    UserWhiteListDomains = reader.ReadStringArray(EMPTY_LIST);
                    UserBlackListEmails = reader.ReadStringArray(EMPTY_LIST);
                    UserBlackListDomains = reader.ReadStringArray(EMPTY_LIST);
                    break;
            }
        }
        #endregion

        #region JSON Serialization Support (public)
        /// <summary>
        /// The JSON attribute names differ from the short keys of the key-value text. Renaming one
        /// here also requires the same change in JsonDeserialize.
        /// </summary>
        public void JsonSerialize(JsonWriter writer) {
            writer.Serialize(
                writer.CreateAttributeSerializer("WhitelistEmails", _userWhiteListEmails, true),
                writer.CreateAttributeSerializer("WhitelistDomains", _userWhiteListDomains, true),
                writer.CreateAttributeSerializer("BlacklistEmails", _userBlackListEmails, true),
                writer.CreateAttributeSerializer("BlacklistDomains", _userBlackListDomains, true),
                writer.CreateAttributeSerializer("WhitelistEmailsOnUnblock", _whitelistEmailAddressOnUnblock, true)
            );
        }
        #endregion

        #region JSON Deserialization Support (public)
        /// <summary>
        /// Writes straight into the fields, not through the properties. Lists read here are
        /// therefore neither re-sorted nor rescanned, and the HasWildcard flags keep their earlier
        /// values. EMPTY_LIST and the default flag are passed as each attribute's default argument.
        /// </summary>
        public void JsonDeserialize(JsonReader reader) {
            reader.Deserialize(
                reader.CreateAttributeDeserializer("WhitelistEmails", (string[] v) => _userWhiteListEmails = v, EMPTY_LIST, true),
                reader.CreateAttributeDeserializer("WhitelistDomains", (string[] v) => _userWhiteListDomains = v, EMPTY_LIST, true),
                reader.CreateAttributeDeserializer("BlacklistEmails", (string[] v) => _userBlackListEmails = v, EMPTY_LIST, true),
                reader.CreateAttributeDeserializer("BlacklistDomains", (string[] v) => _userBlackListDomains = v, EMPTY_LIST, true),
                reader.CreateAttributeDeserializer("WhitelistEmailsOnUnblock", (Boolean v) => _whitelistEmailAddressOnUnblock = v, DEFAULT_WHITELISTEMAILADDRESSONUNBLOCK, true)
            );
        }
        #endregion
        #endregion

        #region Initialization
        public void Initialize() {
            /* no initialization required */
        }
        #endregion

        #region Publiс Accessible Properties
        /// <summary>
        /// When true, GetConfigurationAsString adds an ISNULL=1 line, and a key-value set carrying
        /// that line makes ProcessToolbarCommand return without applying anything.
        /// </summary>
        public Boolean IsNullSettings {
            get { return _isNullSettings; }
            set { _isNullSettings = value; }
        }

        /// <summary>
        /// Checked by FireToolbarEvents: only when it is true does an Unblock action move the
        /// senders to the email whitelist.
        /// </summary>
        public Boolean WhitelistEmailAddressOnUnblock {
            get { return _whitelistEmailAddressOnUnblock; }
            set { _whitelistEmailAddressOnUnblock = value; }
        }

        /// <summary>
        /// The setter stores the caller's own array and then sorts it in place, so the caller sees
        /// that array reordered. Assigning null fails inside Array.Sort. The other three list
        /// properties follow the same pattern.
        /// </summary>
        public String[] UserWhiteListEmails {
            get { return _userWhiteListEmails; }
            set {
                _userWhiteListEmails = value;
                PrepareEntry(ref _userWhiteListEmails, ref _userWhiteListEmails_HasWildcard);
            }
        }

        public Boolean UserWhiteListEmailsHasWildcard {
            get { return _userWhiteListEmails_HasWildcard; }
        }

        public String[] UserWhiteListDomains {
            get { return _userWhiteListDomains; }
            set {
                _userWhiteListDomains = value;
                PrepareEntry(ref _userWhiteListDomains, ref _userWhiteListDomains_HasWildcard);
            }
        }

        public Boolean UserWhiteListDomainsHasWildcard {
            get { return _userWhiteListDomains_HasWildcard; }
        }

        public String[] UserBlackListEmails {
            get { return _userBlackListEmails; }
            set {
                _userBlackListEmails = value;
                PrepareEntry(ref _userBlackListEmails, ref _userBlackListEmails_HasWildcard);
            }
        }

        public Boolean UserBlackListEmailsHasWildcard {
            get { return _userBlackListEmails_HasWildcard; }
        }

        public String[] UserBlackListDomains {
            get { return _userBlackListDomains; }
            set {
                _userBlackListDomains = value;
                PrepareEntry(ref _userBlackListDomains, ref _userBlackListDomains_HasWildcard);
            }
        }

        public Boolean UserBlackListDomainsHasWildcard {
            get { return _userBlackListDomains_HasWildcard; }
        }

        /// <summary>
        /// Sorts the array in place and then scans it, stopping at the first entry that contains
        /// '*' or '?'. For example, ["x.com", "a?c.com"] is sorted, the '?' is found, and
        /// hasWildCard becomes true. An empty array leaves it false, and a null entry throws in
        /// IndexOfAny.
        /// </summary>
        private static void PrepareEntry(ref String[] entries, ref Boolean hasWildCard) {
            hasWildCard = false;

            Array.Sort(entries);
            Char[] wildcards = new Char[] { '*', '?' };
            for (Int32 i = 0, c = entries.Length; i != c; i++) {
                if (entries[i].IndexOfAny(wildcards) != -1) {
                    hasWildCard = true;
                    break;
                }
            }
        }
        #endregion

        #region Conversion support
        /// <summary>
        /// Builds one line per value in the form GUID::KEY=value followed by CRLF. For example, a
        /// domain whitelist of a.com and b.com gives GUID::UWLD=a.com,b.com, and the flag gives
        /// UWLEOUNBLK=1 or UWLEOUNBLK=0.
        /// </summary>
        public String GetConfigurationAsString() {
            StringBuilder user_settings = new StringBuilder(128);
            // The loop runs over a single-element array, so each key is written exactly once.
            foreach (String guid in new String[] { SEMv4_SENDERFILTER_GUID }) {
                user_settings.AppendFormat("{0}::{1}={2}\r\n", guid, USER_WHITELIST_EMAIL_KEY, ConvertArrayToString(UserWhiteListEmails));
                user_settings.AppendFormat("{0}::{1}={2}\r\n", guid, USER_WHITELIST_DOMAIN_KEY, ConvertArrayToString(UserWhiteListDomains));
                user_settings.AppendFormat("{0}::{1}={2}\r\n", guid, USER_BLACKLIST_EMAIL_KEY, ConvertArrayToString(UserBlackListEmails));
                user_settings.AppendFormat("{0}::{1}={2}\r\n", guid, USER_BLACKLIST_DOMAIN_KEY, ConvertArrayToString(UserBlackListDomains));
                user_settings.AppendFormat("{0}::{1}={2}\r\n", guid, USER_WHITELIST_EMAIL_ON_UNBLOCK_KEY, _whitelistEmailAddressOnUnblock ? "1" : "0");
                // Absent when the flag is false. A reader that finds no ISNULL key treats the text
                // as real settings.
                if (_isNullSettings) {
                    user_settings.AppendFormat("{0}::{1}={2}\r\n", guid, USER_IS_NULL_SETTINGS, "1");
                }
            }
            return user_settings.ToString();
        }

        /// <summary>
        /// Appends a comma after every element, including the last, so ["a", "b"] becomes "a,b,"
        /// and an empty array becomes an empty string. The splitter in ProcessToolbarCommand drops
        /// the empty piece left by the trailing comma.
        /// </summary>
        private static String ConvertArrayToString(String[] array) {
            StringBuilder sb = new StringBuilder(128);
            for (Int32 i = 0, c = array.Length; i != c; i++) {
                sb.Append(array[i]);
                sb.Append(',');
            }
            return sb.ToString();
        }
        #endregion

        #region ISettings Members

        public Guid ModuleGuid {
            get { return MODULE_GUID; }
        }

        #endregion

        #region AbstractSettings Implementation

        public override UInt32 Version {
            get { return VERSION; }
        }

        #endregion

        #region IFilter Members

        /// <summary>
        /// Signature shared by the two validators in ProcessToolbarCommand, so the same filtering
        /// loop can check either emails or domains.
        /// </summary>
        private delegate Boolean ValidateEntry(String entry);

        /// <summary>
        /// Names the administration type used for the Outlook toolbar; it is only a Type, and no
        /// instance is created here.
        /// </summary>
        public Type OutlookAdministration {
            get { return typeof(SenderFilterOutlookAdministration); }
        }

        /// <summary>
        /// Applies key-value settings to this object. A missing key leaves its value alone, while a
        /// key whose value is empty clears that list. For each list key, the value is split on
        /// commas, invalid entries are dropped, and the rest are sorted. The result is assigned
        /// only when Functions.ArrayCompare reports that it differs from the stored list.
        /// settingsUpdated is true if any value changed.
        /// </summary>
        public void ProcessToolbarCommand(ToolbarCommandDirectionEnum direction, IPluginUser user, Dictionary<String, String> keyValueSettings, out Boolean settingsUpdated) {
            settingsUpdated = false;

            String keyValue = null;

            // A null-settings marker means nothing in the set is applied, so the method leaves
            // every list and the flag untouched.
            if (keyValueSettings.TryGetValue(USER_IS_NULL_SETTINGS, out keyValue) && "1" == keyValue) {
                settingsUpdated = false;
                return;
            }

            // Wrap MailStrategy's checks so the four list blocks can filter through the same
            // delegate type.
            ValidateEntry IsValidEmail = delegate(String entry) { return MailStrategy.ValidateEmail(entry); };
            ValidateEntry IsValidDomain = delegate(String entry) { return MailStrategy.ValidateDomain(entry); };

            if (keyValueSettings.TryGetValue(USER_WHITELIST_EMAIL_KEY, out keyValue)) {
                // RemoveEmptyEntries drops the empty pieces produced by trailing or doubled
                // commas.
                List<String> entries = new List<string>(keyValue.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

                // Walks from the end, so RemoveAt never shifts an entry that has not yet been
                // checked.
                for (Int32 i = entries.Count - 1; i != -1; i--) {
                    if (!IsValidEmail(entries[i])) {
                        entries.RemoveAt(i);
                    }
                }
                String[] entryString = entries.ToArray();
                // Stored lists are kept sorted by their setters, so the new list is sorted too
                // before it is compared with the stored one.
                Array.Sort(entryString);

                if (!Functions.ArrayCompare(UserWhiteListEmails, entryString)) {
                    UserWhiteListEmails = entryString;
                    settingsUpdated = true;
                }
            }


            // Same steps for the domain whitelist, checking entries as domains.
            if (keyValueSettings.TryGetValue(USER_WHITELIST_DOMAIN_KEY, out keyValue)) {
                List<String> entries = new List<string>(keyValue.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

                for (Int32 i = entries.Count - 1; i != -1; i--) {
                    if (!IsValidDomain(entries[i])) {
                        entries.RemoveAt(i);
                    }
                }
                String[] entryString = entries.ToArray();
                Array.Sort(entryString);

                if (!Functions.ArrayCompare(UserWhiteListDomains, entryString)) {
                    UserWhiteListDomains = entryString;
                    settingsUpdated = true;
                }
            }

            // Same steps for the email blacklist. The comparison reads the field, which is the
            // array the property returns.
            if (keyValueSettings.TryGetValue(USER_BLACKLIST_EMAIL_KEY, out keyValue)) {
                List<String> entries = new List<string>(keyValue.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

                for (Int32 i = entries.Count - 1; i != -1; i--) {
                    if (!IsValidEmail(entries[i])) {
                        entries.RemoveAt(i);
                    }
                }
                String[] entryString = entries.ToArray();
                Array.Sort(entryString);

                if (!Functions.ArrayCompare(_userBlackListEmails, entryString)) {
                    UserBlackListEmails = entryString;
                    settingsUpdated = true;
                }
            }

            // Same steps for the domain blacklist, checking entries as domains.
            if (keyValueSettings.TryGetValue(USER_BLACKLIST_DOMAIN_KEY, out keyValue)) {
                List<String> entries = new List<string>(keyValue.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

                for (Int32 i = entries.Count - 1; i != -1; i--) {
                    if (!IsValidDomain(entries[i])) {
                        entries.RemoveAt(i);
                    }
                }
                String[] entryString = entries.ToArray();
                Array.Sort(entryString);

                if (!Functions.ArrayCompare(UserBlackListDomains, entryString)) {
                    UserBlackListDomains = entryString;
                    settingsUpdated = true;
                }
            }

            // "1" sets the flag; any other value, including an empty one, clears it.
            // settingsUpdated is raised only if the value actually flips.
            if (keyValueSettings.TryGetValue(USER_WHITELIST_EMAIL_ON_UNBLOCK_KEY, out keyValue)) {
                Boolean old_WhitelistEmailAddressOnUnblock = _whitelistEmailAddressOnUnblock;

                if ("1" == keyValue) {
                    _whitelistEmailAddressOnUnblock = true;
                } else {
                    _whitelistEmailAddressOnUnblock = false;
                }

                if (old_WhitelistEmailAddressOnUnblock != _whitelistEmailAddressOnUnblock) {
                    settingsUpdated = true;
                }
            }
        }

        /// <summary>
        /// Applies a toolbar action to the given list of addresses or domains; data that is not a
        /// string array, or an empty array, returns false. The trust actions remove the items from
        /// a blacklist and add them to the matching whitelist, and the block actions do the
        /// reverse. The return value is true when either list changed.
        /// </summary>
        public Boolean FireToolbarEvents(ToolbarCommandTypeEnum actionType, Object data) {
            if (data is String[]) {
                String[] domains = data as String[];
                if (domains.Length != 0) {
                    switch (actionType) {
                        case ToolbarCommandTypeEnum.TrustDomainButton: {
                                Boolean IsChanged = false;
                                String[] newBlackList = RemoveEntriesThatExistInList(_userBlackListDomains, domains);
                                // RemoveEntriesThatExistInList can only drop entries, so a shorter
                                // result means something was removed.
                                if (newBlackList.Length != _userBlackListDomains.Length) {
                                    UserBlackListDomains = newBlackList;
                                    IsChanged = true;
                                }
                                // A null result means every item was already whitelisted, so the
                                // list is left as it is.
                                String[] newWhiteList = AddEntriesToList(domains, _userWhiteListDomains);
                                if (newWhiteList != null) {
                                    UserWhiteListDomains = newWhiteList;
                                    IsChanged = true;
                                }
                                return IsChanged;
                            }
                        // Same as the domain case, applied to the email blacklist and whitelist.
                        case ToolbarCommandTypeEnum.TrustSenderButton: {
                                Boolean IsChanged = false;
                                String[] newBlackList = RemoveEntriesThatExistInList(_userBlackListEmails, domains);
                                if (newBlackList.Length != _userBlackListEmails.Length) {
                                    UserBlackListEmails = newBlackList;
                                    IsChanged = true;
                                }
                                String[] newWhiteList = AddEntriesToList(domains, _userWhiteListEmails);
                                if (newWhiteList != null) {
                                    UserWhiteListEmails = newWhiteList;
                                    IsChanged = true;
                                }
                                return IsChanged;
                            }
                        // The reverse move: items are taken off the domain whitelist and added to
                        // the domain blacklist.
                        case ToolbarCommandTypeEnum.BlockDomainButton: {
                                Boolean IsChanged = false;
                                String[] newBlackList = RemoveEntriesThatExistInList(_userWhiteListDomains, domains);
                                if (newBlackList.Length != _userWhiteListDomains.Length) {
                                    UserWhiteListDomains = newBlackList;
                                    IsChanged = true;
                                }
                                String[] newWhiteList = AddEntriesToList(domains, _userBlackListDomains);
                                if (newWhiteList != null) {
                                    UserBlackListDomains = newWhiteList;
                                    IsChanged = true;
                                }
                                return IsChanged;
                            }
                        // The reverse move for emails: items are taken off the email whitelist and
                        // added to the email blacklist.
                        case ToolbarCommandTypeEnum.BlockSenderButton: {
                                Boolean IsChanged = false;
                                String[] newBlackList = RemoveEntriesThatExistInList(_userWhiteListEmails, domains);
                                if (newBlackList.Length != _userWhiteListEmails.Length) {
                                    UserWhiteListEmails = newBlackList;
                                    IsChanged = true;
                                }
                                String[] newWhiteList = AddEntriesToList(domains, _userBlackListEmails);
                                if (newWhiteList != null) {
                                    UserBlackListEmails = newWhiteList;
                                    IsChanged = true;
                                }
                                return IsChanged;
                            }
                        // Acts like TrustSenderButton, but only when
                        // WhitelistEmailAddressOnUnblock is true. Otherwise it breaks out and
                        // returns false without touching any list.
                        case ToolbarCommandTypeEnum.Unblock:
                            if (_whitelistEmailAddressOnUnblock) {
                                Boolean IsChanged = false;
                                String[] newBlackList = RemoveEntriesThatExistInList(_userBlackListEmails, domains);
                                if (newBlackList.Length != _userBlackListEmails.Length) {
                                    UserBlackListEmails = newBlackList;
                                    IsChanged = true;
                                }
                                String[] newWhiteList = AddEntriesToList(domains, _userWhiteListEmails);
                                if (newWhiteList != null) {
                                    IsChanged = true;
                                    UserWhiteListEmails = newWhiteList;
                                }
                                return IsChanged;
                            }
                            break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the entries of the first array that do not appear in the second, keeping their
        /// order and matching by exact string equality. For example, current ["a", "b", "c"] with
        /// items ["b"] gives ["a", "c"]; an item that is not present leaves the length unchanged.
        /// </summary>
        private static String[] RemoveEntriesThatExistInList(String[] entries, String[] existingList) {
            List<String> newList = new List<string>(entries.Length);

            foreach (String entry in entries) {
                if (Array.IndexOf(existingList, entry) == -1) {
                    newList.Add(entry);
                }
            }

            return newList.ToArray();
        }

        /// <summary>
        /// Appends each item not already present, checking against the growing list so that
        /// duplicates within the items are added once. For example, existing ["a"] with items ["b",
        /// "a", "b"] gives ["a", "b"]. Returns null when the count is unchanged, meaning nothing
        /// was added.
        /// </summary>
        private static String[] AddEntriesToList(String[] entries, String[] existingList) {
            List<String> newList = new List<string>(existingList);
            foreach (String entry in entries) {
                if (!newList.Contains(entry)) {
                    newList.Add(entry);
                }
            }

            if (newList.Count == existingList.Length) {
                return null;
            } else {
                return newList.ToArray();
            }
        }
        #endregion

        #region IMailFilterUserSettings implementation

        /// <summary>
        /// Goes through the private copy constructor, so the clone keeps this object's wildcard
        /// flags and null marker.
        /// </summary>
        public IMailFilterUserSettings Clone() {
            return new SenderFilterUserSettings(this);
        }

        /// <summary>
        /// Checks each list with SenderFilterSettings.ValidateList and stops at the first list that
        /// fails, because &amp;&amp; short-circuits.
        /// </summary>
        public Boolean Validate() {
            return SenderFilterSettings.ValidateList(UserBlackListDomains)
                && SenderFilterSettings.ValidateList(UserBlackListEmails)
                && SenderFilterSettings.ValidateList(UserWhiteListDomains)
                && SenderFilterSettings.ValidateList(UserWhiteListEmails);
        }
        #endregion
    }
}
