/*
 * Holds the settings of a mail content filter: a file-extension list with an allow-or-forbid mode
 * and two heuristics levels, which attachment parts to check, whitelist and blacklist phrase lists
 * with their matching options, and an attachment whitelist. An instance starts from field
 * defaults. The versioned binary reader, the JSON reader or the internal property setters can then
 * overwrite them. The binary writer emits one layout, the one the version 7 reader branch expects.
 * Clone copies every field into a new instance, Validate checks enum ranges and list contents, and
 * the cache-key method appends all sixteen fields to a builder.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.Content
{
    /// <summary>
    /// Serialized both through the base Settings binary scheme (Version plus the two callbacks) and
    /// through the JSON methods. Both formats carry the same sixteen fields, so a field added to
    /// one format has to be added to the other as well.
    /// </summary>
    [Serializable]
    public sealed class ContentFilterSettings : PellaLor.Common.Data.Settings, IMailFilterSettings
    {
        /// <summary>
        /// Returned by Version and matched by the first branch of DeserializeObjectDataCallback. A
        /// new number only reads back correctly with a new reader branch for the layout
        /// SerializeObjectDataCallback writes. The existing branches keep reading data written
        /// under lower numbers.
        /// </summary>
        private const uint VERSION = 7;

        /// <summary>
        /// Stored as a single byte in both formats. 0 means on and 1 means off, the reverse of what
        /// a cast to bool would suggest.
        /// </summary>
        public enum FilterTypeEnum : byte
        {
            Enabled = 0,
            Disabled = 1,
        }


        /// <summary>
        /// Used for the blacklist attachment field's initializer. The binary and JSON readers fall
        /// back to the same Disabled value, byte 1.
        /// </summary>
        private const FilterTypeEnum DEFAULT_ENABLED_STATE = FilterTypeEnum.Disabled;

        /// <summary>
        /// Mode of the extension list, written as one byte: Allowed is 0 and Forbidden is 1.
        /// </summary>
        public enum ExtensionTypeEnum : byte
        {
            Allowed = 0,
            Forbidden = 1,
        }
        /// <summary>
        /// The readers' fallback for this field is (byte)FilterTypeEnum.Disabled. That is also 1,
        /// so a missing value still decodes to Forbidden and agrees with this default.
        /// </summary>
        private const ExtensionTypeEnum DEFAULT_EXTENSIONSALLOWED = ExtensionTypeEnum.Forbidden;


        /// <summary>
        /// Bit flags: Attachment is 1 and Inline is 2, so both together are 3 and none is 0.
        /// ValidateAttachmentFilteringTypeEnum accepts exactly these four values.
        /// </summary>
        [Flags]
        public enum AttachmentFilteringTypeEnum : byte
        {
            None = 0,
            Attachment = 1 << 0,
            Inline = 1 << 1,
            /// <summary>The name the filter's administration control gives <see cref="Attachment"/>.</summary>
            Attachments = Attachment,
        }
        private const AttachmentFilteringTypeEnum DEFAULT_ATTACHMENTFILTERINGTYPE = AttachmentFilteringTypeEnum.Attachment;

        /// <summary>
        /// Used as the initial capacity of every phrase list and of the attachment whitelist, so
        /// new instances start with empty lists.
        /// </summary>
        private const int DEFAULT_PHRASE_LIST_LENGTH = 0;
        /// <summary>
        /// Shared default for the case option of both the whitelist and the blacklist phrases, in
        /// the field initializers and in every reader fallback.
        /// </summary>
        private const bool DEFAULT_PHRASE_MATCH_CASE_INSENSITIVE = false;
        private const bool DEFAULT_PHRASE_INCLUDE_SUBJECT = false;

        /// <summary>
        /// Three on-switches that default to true. Binary data of version 5 and below stores no
        /// value for them, so they keep these defaults when such data is read.
        /// </summary>
        private const bool DEFAULT_WHITELIST_PHRASE_ENABLED = true;
        private const bool DEFAULT_BLACKLIST_PHRASE_ENABLED = true;
        private const bool DEFAULT_WHITELIST_ATTACHMENT_ENABLED = true;

        /// <summary>
        /// Int-based but written as one byte in both formats. The values 0 to 2 fit, and
        /// ValidateHeuristicsLevelEnum accepts only these three.
        /// </summary>
        public enum HeuristicsLevelEnum : int
        {
            Off = 0,
            Normal = 1,
            High = 2,
        }
        /// <summary>
        /// Both heuristics levels default to High. Only the version 7 binary layout stores them, so
        /// data of lower versions leaves them at High.
        /// </summary>
        private const HeuristicsLevelEnum DEFAULT_EXTENSION_ALLOWED_HEURISTICS_LEVEL = HeuristicsLevelEnum.High;
        private const HeuristicsLevelEnum DEFAULT_EXTENSION_FORBIDDEN_HEURISTICS_LEVEL = HeuristicsLevelEnum.High;
        /// <summary>
        /// In this class it serves as the fallback for the discarded Int32 that version 3 data
        /// holds between the extension mode and the filtering type.
        /// </summary>
        internal const int DEFAULT_FILTER_ORDER = 2000;

        /// <summary>
        /// Entries carry no leading dot, the form ValidateExtensionList requires. The field
        /// initializer copies this array into a new List, so changes to an instance's list leave
        /// the shared array untouched.
        /// </summary>
        private static readonly string[] DEFAULT_EXTENSION_LIST = new string[]
            {
                "ade",  "adp",  "app",  "asp",  "bas",  "bat",  "cer",  "chm",  "cmd",  "com",  
				"cpl",  "crt",  "csh",  "der",  "exe",  "fxp",  "gadget",   "hlp",  "hta",  
				"inf",  "ins",  "isp",  "its",  "js",   "jse",  "ksh",  "lnk",  "mad",  "maf",  
				"mag",  "mam",  "maq",  "mar",  "mas",  "mat",  "mau",  "mav",  "maw",  "mda",  
				"mdb",  "mde",  "mdt",  "mdw",  "mdz",  "msc",  "msh",  "msh1",     "msh2",     "mshxml",   
				"msh1xml",  "msh2xml",  "msi",  "msp",  "mst",  "ops",  "pcd",  "pif",  "plg",  "prf",  
				"prg",  "pst",  "reg",  "scf",  "scr",  "sct",  "shb",  "shs",  "ps1",  "ps1xml",   "ps2",  
				"ps2xml",   "psc1",     "psc2", "tmp",  "url",  "vb",   "vbe",  "vbs",  "vsmacros", "vsw",  
				"ws",   "wsc",  "wsf",  "wsh",  "xnk"
            };

        /// <summary>
        /// Returns false for a null list or for any entry that is null, empty or starts with a dot.
        /// For example "exe" passes while ".exe" or "" fails, and an empty list passes.
        /// </summary>
        private static bool ValidateExtensionList(List<string> list)
        {
            if (list == null)
            {
                return false;
            }

            foreach (string ext in list)
            {
                if (String.IsNullOrEmpty(ext) ||
                    ext.StartsWith(".", StringComparison.InvariantCulture))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Fails on a null list, on a null element, or on an element whose own Validate returns
        /// false. It stops at the first failure and accepts an empty list.
        /// </summary>
        private static bool ValidateWhitelistAttachmentContentEntryList(List<WhitelistAttachmentContentEntry> list)
        {
            if (list == null)
            {
                return false;
            }

            foreach (WhitelistAttachmentContentEntry entry in list)
            {
                if (entry == null || !entry.Validate())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Applies the same rule as the attachment whitelist check to a phrase list: the list must
        /// be non-null, and each element must be non-null and pass its own Validate.
        /// </summary>
        private static bool ValidatePhraseContentEntryList(List<PhraseContentEntry> list)
        {
            if (list == null)
            {
                return false;
            }

            foreach (PhraseContentEntry entry in list)
            {
                if (entry == null || !entry.Validate())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The readers' enum casts take any byte unchecked, so a stored 5 becomes an undefined
        /// FilterTypeEnum. This check rejects everything except 0 and 1.
        /// </summary>
        private static bool ValidateFilterTypeEnum(FilterTypeEnum value)
        {
            return
                value == FilterTypeEnum.Enabled ||
                value == FilterTypeEnum.Disabled;
        }

        /// <summary>
        /// Accepts 0 and 1 only, for the same reason as the filter-type check.
        /// </summary>
        private static bool ValidateExtensionTypeEnum(ExtensionTypeEnum value)
        {
            return
                (value == ExtensionTypeEnum.Allowed ||
                (value == ExtensionTypeEnum.Forbidden));
        }

        /// <summary>
        /// Accepts 0, 1 and 2. A byte such as 3 read from binary or JSON data fails here.
        /// </summary>
        private static bool ValidateHeuristicsLevelEnum(HeuristicsLevelEnum value)
        {
            return
                value == HeuristicsLevelEnum.High ||
                (value == HeuristicsLevelEnum.Normal ||
                value == HeuristicsLevelEnum.Off);
        }

        /// <summary>
        /// Accepts 0 through 3, every combination of the two defined flags. A value with any other
        /// bit set, such as 4, fails.
        /// </summary>
        private static bool ValidateAttachmentFilteringTypeEnum(AttachmentFilteringTypeEnum value)
        {
            return
                value == AttachmentFilteringTypeEnum.Attachment ||
                value == AttachmentFilteringTypeEnum.Inline ||
                value == (AttachmentFilteringTypeEnum.Attachment | AttachmentFilteringTypeEnum.Inline) ||
                value == AttachmentFilteringTypeEnum.None;
        }

        /// <summary>
        /// The sixteen instance fields start here. Each one is copied by the clone constructor,
        /// written by both serializers and appended to the cache key. The enums and lists among
        /// them are also checked by Validate.
        /// </summary>
        private List<string> extensionList = new List<string>(DEFAULT_EXTENSION_LIST);
        private FilterTypeEnum _blacklistAttachmentEnabled = DEFAULT_ENABLED_STATE;
        private ExtensionTypeEnum _extensionsAllowed = DEFAULT_EXTENSIONSALLOWED;
        private AttachmentFilteringTypeEnum _attachmentFilteringType = DEFAULT_ATTACHMENTFILTERINGTYPE;
        /// <summary>
        /// Starts empty. The readers and the WhitelistPhraseList setter replace it wholesale rather
        /// than editing it in place.
        /// </summary>
        private List<PhraseContentEntry> whitelistPhraseList = new List<PhraseContentEntry>(DEFAULT_PHRASE_LIST_LENGTH);
        private bool _whitelistPhraseEnabled = DEFAULT_WHITELIST_PHRASE_ENABLED;
        private bool _whitelistPhraseCaseInsesitive = DEFAULT_PHRASE_MATCH_CASE_INSENSITIVE;
        private bool _whitelistPhraseIncludeSubject = DEFAULT_PHRASE_INCLUDE_SUBJECT;

        private bool _blacklistPhraseEnabled = DEFAULT_BLACKLIST_PHRASE_ENABLED;
        private List<PhraseContentEntry> _blacklistPhraseList = new List<PhraseContentEntry>(DEFAULT_PHRASE_LIST_LENGTH);
        private bool _blacklistPhraseCaseInsesitive = DEFAULT_PHRASE_MATCH_CASE_INSENSITIVE;
        private bool _blacklistPhraseIncludeSubject = DEFAULT_PHRASE_INCLUDE_SUBJECT;

        /// <summary>
        /// Checked entry by entry through WhitelistAttachmentContentEntry.Validate when Validate
        /// runs.
        /// </summary>
        private List<WhitelistAttachmentContentEntry> _whitelistAttachmentList = new List<WhitelistAttachmentContentEntry>(DEFAULT_PHRASE_LIST_LENGTH);
        private bool _whitelistAttachmentEnabled = DEFAULT_WHITELIST_ATTACHMENT_ENABLED;
        private HeuristicsLevelEnum _extensionAllowedHeuristicsLevel = DEFAULT_EXTENSION_ALLOWED_HEURISTICS_LEVEL;

        private HeuristicsLevelEnum _extensionForbiddenHeuristicsLevel = DEFAULT_EXTENSION_FORBIDDEN_HEURISTICS_LEVEL;

        /// <summary>
        /// Leaves every field at its initializer value: the default extension list, blacklist
        /// attachment check Disabled, mode Forbidden and Attachment filtering. The phrase lists and
        /// the attachment whitelist are empty, the on-switches true, the case and subject options
        /// false, and both heuristics levels High.
        /// </summary>
        public ContentFilterSettings()
            : base()
        {
        }

        /// <summary>
        /// Backs Clone. It runs this() first, then overwrites every field from the source. Enums
        /// and booleans are value copies, and the four lists go through CloneableHelper.Clone.
        /// </summary>
        private ContentFilterSettings(ContentFilterSettings clone)
            : this()
        {
            this.extensionList = CloneableHelper.Clone(clone.extensionList);
            this._blacklistAttachmentEnabled = clone._blacklistAttachmentEnabled;
            this._extensionsAllowed = clone._extensionsAllowed;
            this._attachmentFilteringType = clone._attachmentFilteringType;

            this._whitelistAttachmentEnabled = clone._whitelistAttachmentEnabled;

            this._whitelistPhraseCaseInsesitive = clone._whitelistPhraseCaseInsesitive;
            this.whitelistPhraseList = CloneableHelper.Clone(clone.whitelistPhraseList);
            this._whitelistPhraseIncludeSubject = clone._whitelistPhraseIncludeSubject;
            this._whitelistPhraseEnabled = clone._whitelistPhraseEnabled;

            this._blacklistPhraseEnabled = clone._blacklistPhraseEnabled;
            this._blacklistPhraseCaseInsesitive = clone._blacklistPhraseCaseInsesitive;
            this._blacklistPhraseList = CloneableHelper.Clone(clone._blacklistPhraseList);
            this._blacklistPhraseIncludeSubject = clone._blacklistPhraseIncludeSubject;

            this._whitelistAttachmentList = CloneableHelper.Clone(clone._whitelistAttachmentList);
            this._whitelistAttachmentEnabled = clone._whitelistAttachmentEnabled;

            this._extensionAllowedHeuristicsLevel = clone._extensionAllowedHeuristicsLevel;
            this._extensionForbiddenHeuristicsLevel = clone._extensionForbiddenHeuristicsLevel;
        }

        /// <summary>
        /// Deserialization constructor that hands its arguments to the base class. Field
        /// initializers still run before base(info, context), so any field a reader branch skips
        /// keeps its default.
        /// </summary>
        public ContentFilterSettings(SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Reads the binary layout for the given version, with one branch per version from 7 down
        /// to 1, each taking fields in stream order. Every read takes a fallback value, and for the
        /// scalar fields these equal the field defaults. A version outside 1 to 7 reads nothing and
        /// leaves every field as initialized.
        /// </summary>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader,
            uint version)
        {
            // Current layout, in the exact order SerializeObjectDataCallback writes it. The order
            // is: extension list, blacklist attachment byte, mode byte, filtering type byte,
            // whitelist phrase switch with its case and subject flags, whitelist phrases, the
            // blacklist switch, flags and list, the attachment whitelist switch and list, and then
            // the two heuristics bytes.
            if (version == 7)
            {
                // Count-prefixed list: an Int32 count followed by that many strings. A count of 0
                // yields an empty list, not the default extension list.
                int extensionListCount = reader.ReadInt32(0);

                extensionList = new List<string>(extensionListCount);
                // Reads exactly count strings. The fallback for a missing string is empty, which
                // ValidateExtensionList later rejects.
                for (int i = 0; i != extensionListCount; ++i)
                {
                    extensionList.Add(reader.ReadString(string.Empty));
                }

                _blacklistAttachmentEnabled = (FilterTypeEnum)reader.ReadByte((byte)FilterTypeEnum.Disabled);
                _extensionsAllowed = (ExtensionTypeEnum)reader.ReadByte((byte)FilterTypeEnum.Disabled);

                _attachmentFilteringType = (AttachmentFilteringTypeEnum)reader.ReadByte((byte)AttachmentFilteringTypeEnum.Attachment);

                // Versions 6 and 7 store the whitelist phrase switch ahead of its case and subject
                // flags.
                _whitelistPhraseEnabled = reader.ReadBoolean(DEFAULT_WHITELIST_PHRASE_ENABLED);

                _whitelistPhraseCaseInsesitive = reader.ReadBoolean(DEFAULT_PHRASE_MATCH_CASE_INSENSITIVE);
                _whitelistPhraseIncludeSubject = reader.ReadBoolean(DEFAULT_PHRASE_INCLUDE_SUBJECT);

                // The count variable is reused for each later list, so each loop consumes exactly
                // the number of objects written after its own count.
                extensionListCount = reader.ReadInt32(0);
                whitelistPhraseList = new List<PhraseContentEntry>(extensionListCount);
                for (int i = 0; i != extensionListCount; ++i)
                {
                    // Objects that are null or not a PhraseContentEntry are skipped. The list can
                    // therefore end shorter than the stored count, while the loop still calls
                    // ReadObject count times.
                    PhraseContentEntry entry = reader.ReadObject(null) as PhraseContentEntry;
                    if (entry != null)
                    {
                        whitelistPhraseList.Add(entry);
                    }
                }

                _blacklistPhraseEnabled = reader.ReadBoolean(DEFAULT_BLACKLIST_PHRASE_ENABLED);
                _blacklistPhraseCaseInsesitive = reader.ReadBoolean(DEFAULT_PHRASE_MATCH_CASE_INSENSITIVE);
                _blacklistPhraseIncludeSubject = reader.ReadBoolean(DEFAULT_PHRASE_INCLUDE_SUBJECT);

                extensionListCount = reader.ReadInt32(0);
                _blacklistPhraseList = new List<PhraseContentEntry>(extensionListCount);
                for (int i = 0; i != extensionListCount; ++i)
                {
                    PhraseContentEntry entry = reader.ReadObject(null) as PhraseContentEntry;
                    if (entry != null)
                    {
                        _blacklistPhraseList.Add(entry);
                    }
                }

                // Unlike the phrase lists, the attachment whitelist has only an on-switch here,
                // with no case or subject flags.
                _whitelistAttachmentEnabled = reader.ReadBoolean(DEFAULT_WHITELIST_ATTACHMENT_ENABLED);

                extensionListCount = reader.ReadInt32(0);
                _whitelistAttachmentList = new List<WhitelistAttachmentContentEntry>(extensionListCount);
                for (int i = 0; i != extensionListCount; ++i)
                {
                    WhitelistAttachmentContentEntry entry = reader.ReadObject(null) as WhitelistAttachmentContentEntry;
                    if (entry != null)
                    {
                        _whitelistAttachmentList.Add(entry);
                    }
                }

                // The only addition of version 7 over version 6 is these two heuristics levels,
                // each a byte cast to the int-based enum.
                _extensionAllowedHeuristicsLevel = (HeuristicsLevelEnum)reader.ReadByte((byte)HeuristicsLevelEnum.High);

                _extensionForbiddenHeuristicsLevel = (HeuristicsLevelEnum)reader.ReadByte((byte)HeuristicsLevelEnum.High);

                return;
            }

            // Same as version 7 up to the attachment whitelist list. The heuristics levels are
            // absent and stay High.
            if (version == 6)
            {
                int extensionListCount = reader.ReadInt32(0);

                extensionList = new List<string>(extensionListCount);
                for (int i = 0; i != extensionListCount; ++i)
                {
                    extensionList.Add(reader.ReadString(string.Empty));
                }

                _blacklistAttachmentEnabled = (FilterTypeEnum)reader.ReadByte((byte)FilterTypeEnum.Disabled);
                _extensionsAllowed = (ExtensionTypeEnum)reader.ReadByte((byte)FilterTypeEnum.Disabled);

                _attachmentFilteringType = (AttachmentFilteringTypeEnum)reader.ReadByte((byte)AttachmentFilteringTypeEnum.Attachment);

                _whitelistPhraseEnabled = reader.ReadBoolean(DEFAULT_WHITELIST_PHRASE_ENABLED);

                _whitelistPhraseCaseInsesitive = reader.ReadBoolean(DEFAULT_PHRASE_MATCH_CASE_INSENSITIVE);
                _whitelistPhraseIncludeSubject = reader.ReadBoolean(DEFAULT_PHRASE_INCLUDE_SUBJECT);

                extensionListCount = reader.ReadInt32(0);
                whitelistPhraseList = new List<PhraseContentEntry>(extensionListCount);
                for (int i = 0; i != extensionListCount; ++i)
                {
                    PhraseContentEntry entry = reader.ReadObject(null) as PhraseContentEntry;
                    if (entry != null)
                    {
                        whitelistPhraseList.Add(entry);
                    }
                }

                _blacklistPhraseEnabled = reader.ReadBoolean(DEFAULT_BLACKLIST_PHRASE_ENABLED);
                _blacklistPhraseCaseInsesitive = reader.ReadBoolean(DEFAULT_PHRASE_MATCH_CASE_INSENSITIVE);
                _blacklistPhraseIncludeSubject = reader.ReadBoolean(DEFAULT_PHRASE_INCLUDE_SUBJECT);

                extensionListCount = reader.ReadInt32(0);
                _blacklistPhraseList = new List<PhraseContentEntry>(extensionListCount);
                for (int i = 0; i != extensionListCount; ++i)
                {
                    PhraseContentEntry entry = reader.ReadObject(null) as PhraseContentEntry;
                    if (entry != null)
                    {
                        _blacklistPhraseList.Add(entry);
                    }
                }

                _whitelistAttachmentEnabled = reader.ReadBoolean(DEFAULT_WHITELIST_ATTACHMENT_ENABLED);

                extensionListCount = reader.ReadInt32(0);
                _whitelistAttachmentList = new List<WhitelistAttachmentContentEntry>(extensionListCount);
                for (int i = 0; i != extensionListCount; ++i)
                {
                    WhitelistAttachmentContentEntry entry = reader.ReadObject(null) as WhitelistAttachmentContentEntry;
                    if (entry != null)
                    {
                        _whitelistAttachmentList.Add(entry);
                    }
                }

                return;
            }

            // Lacks the three on-switches of version 6. The phrase lists and the attachment
            // whitelist are read, but the whitelist phrase, blacklist phrase and attachment
            // whitelist switches keep their default of true.
            if (version == 5)
            {
                int extensionListCount = reader.ReadInt32(0);

                extensionList = new List<string>(extensionListCount);
                for (int i = 0; i != extensionListCount; ++i)
                {
                    extensionList.Add(reader.ReadString(string.Empty));
                }

                _blacklistAttachmentEnabled = (FilterTypeEnum)reader.ReadByte((byte)FilterTypeEnum.Disabled);
                _extensionsAllowed = (ExtensionTypeEnum)reader.ReadByte((byte)FilterTypeEnum.Disabled);

                _attachmentFilteringType = (AttachmentFilteringTypeEnum)reader.ReadByte((byte)AttachmentFilteringTypeEnum.Attachment);

                _whitelistPhraseCaseInsesitive = reader.ReadBoolean(DEFAULT_PHRASE_MATCH_CASE_INSENSITIVE);
                _whitelistPhraseIncludeSubject = reader.ReadBoolean(DEFAULT_PHRASE_INCLUDE_SUBJECT);

                extensionListCount = reader.ReadInt32(0);
                whitelistPhraseList = new List<PhraseContentEntry>(extensionListCount);
                for (int i = 0; i != extensionListCount; ++i)
                {
                    PhraseContentEntry entry = reader.ReadObject(null) as PhraseContentEntry;
                    if (entry != null)
                    {
                        whitelistPhraseList.Add(entry);
                    }
                }

                _blacklistPhraseCaseInsesitive = reader.ReadBoolean(DEFAULT_PHRASE_MATCH_CASE_INSENSITIVE);
                _blacklistPhraseIncludeSubject = reader.ReadBoolean(DEFAULT_PHRASE_INCLUDE_SUBJECT);

                extensionListCount = reader.ReadInt32(0);
                _blacklistPhraseList = new List<PhraseContentEntry>(extensionListCount);
                for (int i = 0; i != extensionListCount; ++i)
                {
                    PhraseContentEntry entry = reader.ReadObject(null) as PhraseContentEntry;
                    if (entry != null)
                    {
                        _blacklistPhraseList.Add(entry);
                    }
                }

                extensionListCount = reader.ReadInt32(0);
                _whitelistAttachmentList = new List<WhitelistAttachmentContentEntry>(extensionListCount);
                for (int i = 0; i != extensionListCount; ++i)
                {
                    WhitelistAttachmentContentEntry entry = reader.ReadObject(null) as WhitelistAttachmentContentEntry;
                    if (entry != null)
                    {
                        _whitelistAttachmentList.Add(entry);
                    }
                }

                return;
            }

            // Versions 4 and 2 share this layout: extension list, the two mode bytes and the
            // filtering type. All phrase and attachment-whitelist fields stay at their defaults.
            if (version == 4)
            {
                int extensionListCount = reader.ReadInt32(0);

                extensionList = new List<string>(extensionListCount);
                for (int i = 0; i != extensionListCount; ++i)
                {
                    // Passes "" as the string fallback, the same value string.Empty gives in the
                    // newer branches.
                    extensionList.Add(reader.ReadString(""));
                }

                _blacklistAttachmentEnabled = (FilterTypeEnum)reader.ReadByte((byte)FilterTypeEnum.Disabled);
                _extensionsAllowed = (ExtensionTypeEnum)reader.ReadByte((byte)FilterTypeEnum.Disabled);
                _attachmentFilteringType = (AttachmentFilteringTypeEnum)reader.ReadByte((byte)AttachmentFilteringTypeEnum.Attachment);
                return;
            }

            // Differs from version 4 by an Int32 between the mode byte and the filtering type.
            if (version == 3)
            {
                int extensionListCount = reader.ReadInt32(0);

                extensionList = new List<string>(extensionListCount);
                for (int i = 0; i != extensionListCount; ++i)
                {
                    extensionList.Add(reader.ReadString(""));
                }

                _blacklistAttachmentEnabled = (FilterTypeEnum)reader.ReadByte((byte)FilterTypeEnum.Disabled);
                _extensionsAllowed = (ExtensionTypeEnum)reader.ReadByte((byte)FilterTypeEnum.Disabled);
                // Read only to move past it, and its value is dropped. Without this call the
                // filtering type would be taken from the first byte of that Int32.
                reader.ReadInt32(DEFAULT_FILTER_ORDER);
                _attachmentFilteringType = (AttachmentFilteringTypeEnum)reader.ReadByte((byte)AttachmentFilteringTypeEnum.Attachment);
                return;
            }

            // Reads the same fields in the same order as version 4.
            if (version == 2)
            {
                int extensionListCount = reader.ReadInt32(0);

                extensionList = new List<string>(extensionListCount);
                for (int i = 0; i != extensionListCount; ++i)
                {
                    extensionList.Add(reader.ReadString(""));
                }

                _blacklistAttachmentEnabled = (FilterTypeEnum)reader.ReadByte((byte)FilterTypeEnum.Disabled);
                _extensionsAllowed = (ExtensionTypeEnum)reader.ReadByte((byte)FilterTypeEnum.Disabled);
                _attachmentFilteringType = (AttachmentFilteringTypeEnum)reader.ReadByte((byte)AttachmentFilteringTypeEnum.Attachment);
                return;
            }

            // Oldest layout, with no filtering type byte, so that field stays Attachment. Unlike
            // the other branches it ends at the method's close instead of returning.
            if (version == 1)
            {
                int extensionListCount = reader.ReadInt32(0);

                extensionList = new List<string>(extensionListCount);
                for (int i = 0; i != extensionListCount; ++i)
                {
                    extensionList.Add(reader.ReadString(""));
                }

                _blacklistAttachmentEnabled = (FilterTypeEnum)reader.ReadByte((byte)FilterTypeEnum.Disabled);
                _extensionsAllowed = (ExtensionTypeEnum)reader.ReadByte((byte)FilterTypeEnum.Disabled);
            }
        }

        /// <summary>
        /// Writes the version 7 layout in the order the first reader branch expects. A change here
        /// only reads back correctly if Version and the newest reader branch change with it.
        /// </summary>
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            // Count first, so the reader knows how many strings follow.
            writer.Write(extensionList.Count);
            foreach (string extension in extensionList)
            {
                writer.Write(extension);
            }
            // Enums go out as single bytes, including the int-based heuristics levels at the end,
            // to match the ReadByte calls on the read side.
            writer.Write((byte)_blacklistAttachmentEnabled);
            writer.Write((byte)_extensionsAllowed);

            writer.Write((byte)_attachmentFilteringType);

            writer.Write(_whitelistPhraseEnabled);
            writer.Write(_whitelistPhraseCaseInsesitive);
            writer.Write(_whitelistPhraseIncludeSubject);

            // Lists of entries are written as a count followed by one WriteObject per element.
            writer.Write(whitelistPhraseList.Count);
            foreach (PhraseContentEntry entry in whitelistPhraseList)
            {
                writer.WriteObject(entry);
            }

            writer.Write(_blacklistPhraseEnabled);
            writer.Write(_blacklistPhraseCaseInsesitive);
            writer.Write(_blacklistPhraseIncludeSubject);

            writer.Write(_blacklistPhraseList.Count);
            foreach (PhraseContentEntry entry in _blacklistPhraseList)
            {
                writer.WriteObject(entry);
            }

            // The attachment whitelist switch precedes its list, as in the version 6 and 7 reader
            // branches.
            writer.Write(_whitelistAttachmentEnabled);

            writer.Write(_whitelistAttachmentList.Count);
            foreach (WhitelistAttachmentContentEntry entry in _whitelistAttachmentList)
            {
                writer.WriteObject(entry);
            }

            writer.Write((byte)_extensionAllowedHeuristicsLevel);

            writer.Write((byte)_extensionForbiddenHeuristicsLevel);
        }

        /// <summary>
        /// Writes each field as a named attribute, with enums as bytes and lists as whole values.
        /// The names, including the spelling Insesitive, are the keys JsonDeserialize uses, so both
        /// methods must keep identical names.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(writer.CreateAttributeSerializer("ExtensionList", extensionList, true),

                writer.CreateAttributeSerializer("BlacklistAttachmentEnabled", (byte)_blacklistAttachmentEnabled, true),

                writer.CreateAttributeSerializer("ExtensionsAllowed", (byte)_extensionsAllowed, true),

                writer.CreateAttributeSerializer("AttachmentFilteringType", (byte)_attachmentFilteringType, true),

                writer.CreateAttributeSerializer("WhitelistPhraseEnabled", _whitelistPhraseEnabled, true),

                writer.CreateAttributeSerializer("WhitelistPhraseCaseInsesitive", _whitelistPhraseCaseInsesitive, true),

                writer.CreateAttributeSerializer("WhitelistPhraseIncludeSubject", _whitelistPhraseIncludeSubject, true),

                writer.CreateAttributeSerializer("WhitelistPhraseList", whitelistPhraseList, true),

                writer.CreateAttributeSerializer("BlacklistPhraseEnabled", _blacklistPhraseEnabled, true),

                writer.CreateAttributeSerializer("BlacklistPhraseCaseInsesitive", _blacklistPhraseCaseInsesitive, true),

                writer.CreateAttributeSerializer("BlacklistPhraseIncludeSubject", _blacklistPhraseIncludeSubject, true),

                writer.CreateAttributeSerializer("BlacklistPhraseList", _blacklistPhraseList, true),

                writer.CreateAttributeSerializer("WhitelistAttachmentEnabled", _whitelistAttachmentEnabled, true),

                writer.CreateAttributeSerializer("WhitelistAttachmentList", _whitelistAttachmentList, true),

                writer.CreateAttributeSerializer("ExtensionAllowedHeuristicsLevel", (byte)_extensionAllowedHeuristicsLevel, true),

                writer.CreateAttributeSerializer("ExtensionForbiddenHeuristicsLevel", (byte)_extensionForbiddenHeuristicsLevel, true));
        }

        /// <summary>
        /// Pairs each attribute name with a lambda that assigns the field and with a value equal to
        /// the matching binary-reader fallback. Those values are empty lists, Disabled, byte 1 for
        /// the mode, Attachment, the boolean defaults and High. Byte values are cast back to the
        /// enums with no range check, so only Validate catches out-of-range numbers.
        /// </summary>
        public void JsonDeserialize(JsonReader reader)
        {
            reader.Deserialize(reader.CreateAttributeDeserializer<string>("ExtensionList",
                                                 v => extensionList = v, new List<string>(0), true),

                reader.CreateAttributeDeserializer("BlacklistAttachmentEnabled",
                                                 v => _blacklistAttachmentEnabled = (FilterTypeEnum)v, (byte)FilterTypeEnum.Disabled, true),

                reader.CreateAttributeDeserializer("ExtensionsAllowed",
                                                 v => _extensionsAllowed = (ExtensionTypeEnum)v, (byte)FilterTypeEnum.Disabled, true),

                reader.CreateAttributeDeserializer("AttachmentFilteringType",
                                                 v => _attachmentFilteringType = (AttachmentFilteringTypeEnum)v, (byte)AttachmentFilteringTypeEnum.Attachment, true),

                reader.CreateAttributeDeserializer("WhitelistPhraseEnabled",
                                                 v => _whitelistPhraseEnabled = v, DEFAULT_WHITELIST_PHRASE_ENABLED, true),

                reader.CreateAttributeDeserializer("WhitelistPhraseCaseInsesitive",
                                                 v => _whitelistPhraseCaseInsesitive = v, DEFAULT_PHRASE_MATCH_CASE_INSENSITIVE, true),

                reader.CreateAttributeDeserializer("WhitelistPhraseIncludeSubject",
                                                 v => _whitelistPhraseIncludeSubject = v, DEFAULT_PHRASE_INCLUDE_SUBJECT, true),

                reader.CreateAttributeDeserializer<PhraseContentEntry>("WhitelistPhraseList",
                                                 v => whitelistPhraseList = v, new List<PhraseContentEntry>(0), true),

                reader.CreateAttributeDeserializer("BlacklistPhraseEnabled",
                                                 v => _blacklistPhraseEnabled = v, DEFAULT_BLACKLIST_PHRASE_ENABLED, true),

                reader.CreateAttributeDeserializer("BlacklistPhraseCaseInsesitive",
                                                 v => _blacklistPhraseCaseInsesitive = v, DEFAULT_PHRASE_MATCH_CASE_INSENSITIVE, true),

                reader.CreateAttributeDeserializer("BlacklistPhraseIncludeSubject",
                                                 v => _blacklistPhraseIncludeSubject = v, DEFAULT_PHRASE_INCLUDE_SUBJECT, true),

                reader.CreateAttributeDeserializer<PhraseContentEntry>("BlacklistPhraseList",
                                                 v => _blacklistPhraseList = v, new List<PhraseContentEntry>(0), true),

                reader.CreateAttributeDeserializer("WhitelistAttachmentEnabled",
                                v => _whitelistAttachmentEnabled = v, DEFAULT_WHITELIST_ATTACHMENT_ENABLED, true),

                reader.CreateAttributeDeserializer<WhitelistAttachmentContentEntry>("WhitelistAttachmentList",
                                 v => _whitelistAttachmentList = v, new List<WhitelistAttachmentContentEntry>(0), true),

                reader.CreateAttributeDeserializer("ExtensionAllowedHeuristicsLevel",
                                                 v => _extensionAllowedHeuristicsLevel = (HeuristicsLevelEnum)v, (byte)HeuristicsLevelEnum.High, true),

                reader.CreateAttributeDeserializer("ExtensionForbiddenHeuristicsLevel",
                                                 v => _extensionForbiddenHeuristicsLevel = (HeuristicsLevelEnum)v, (byte)HeuristicsLevelEnum.High, true));
        }

        /// <summary>
        /// Returns VERSION, 7, which names the layout SerializeObjectDataCallback writes and the
        /// first reader branch reads.
        /// </summary>
        public override uint Version
        {
            get { return VERSION; }
        }

        /// <summary>
        /// The internal properties are pass-throughs with no checks. List setters store the given
        /// reference, so caller and instance share one list. A null list assigned through them
        /// makes Validate return false.
        /// </summary>
        internal bool BlacklistPhraseEnabled
        {
            get { return _blacklistPhraseEnabled; }
            set { _blacklistPhraseEnabled = value; }
        }

        internal bool BlacklistPhraseCaseInsesitive
        {
            get { return _blacklistPhraseCaseInsesitive; }
            set { _blacklistPhraseCaseInsesitive = value; }
        }

        internal bool BlacklistPhraseIncludeSubject
        {
            get { return _blacklistPhraseIncludeSubject; }
            set { _blacklistPhraseIncludeSubject = value; }
        }

        internal List<PhraseContentEntry> BlacklistPhraseList
        {
            get { return _blacklistPhraseList; }
            set { _blacklistPhraseList = value; }
        }

        internal bool WhitelistPhraseEnabled
        {
            get { return _whitelistPhraseEnabled; }
            set { _whitelistPhraseEnabled = value; }
        }

        internal bool WhitelistPhraseCaseInsesitive
        {
            get { return _whitelistPhraseCaseInsesitive; }
            set { _whitelistPhraseCaseInsesitive = value; }
        }

        internal bool WhitelistPhraseIncludeSubject
        {
            get { return _whitelistPhraseIncludeSubject; }
            set { _whitelistPhraseIncludeSubject = value; }
        }

        internal bool WhitelistAttachmentEnabled
        {
            get { return _whitelistAttachmentEnabled; }
            set { _whitelistAttachmentEnabled = value; }
        }

        internal List<PhraseContentEntry> WhitelistPhraseList
        {
            get { return whitelistPhraseList; }
            set { whitelistPhraseList = value; }
        }

        internal List<WhitelistAttachmentContentEntry> WhitelistAttachmentList
        {
            get { return _whitelistAttachmentList; }
            set { _whitelistAttachmentList = value; }
        }

        /// <summary>
        /// Flag value: a caller combining Attachment and Inline stores 3, which Validate accepts.
        /// </summary>
        internal AttachmentFilteringTypeEnum AttachmentFilteringType
        {
            get
            {
                return _attachmentFilteringType;
            }
            set
            {
                _attachmentFilteringType = value;
            }
        }

        /// <summary>
        /// Entries set here must be non-empty and lack a leading dot to pass ValidateExtensionList.
        /// </summary>
        internal List<string> ExtensionList
        {
            get
            {
                return extensionList;
            }
            set
            {
                extensionList = value;
            }
        }

        /// <summary>
        /// Enabled is 0 and Disabled is 1, so compare against the enum members rather than treating
        /// the value as a bool.
        /// </summary>
        internal FilterTypeEnum BlacklistAttachmentEnabled
        {
            get
            {
                return _blacklistAttachmentEnabled;
            }
            set
            {
                _blacklistAttachmentEnabled = value;
            }
        }

        internal ExtensionTypeEnum ExtensionsAllowed
        {
            get
            {
                return _extensionsAllowed;
            }
            set
            {
                _extensionsAllowed = value;
            }
        }

        /// <summary>
        /// Backed by the field that only the version 7 binary layout and JSON store. Binary data of
        /// version 6 and older leaves it at High.
        /// </summary>
        internal HeuristicsLevelEnum ExtensionsAllowedHeuristicsLevel
        {
            get { return _extensionAllowedHeuristicsLevel; }
            set
            {
                _extensionAllowedHeuristicsLevel = value;
            }
        }

        internal HeuristicsLevelEnum ExtensionsForbiddenHeuristicsLevel
        {
            get { return _extensionForbiddenHeuristicsLevel; }
            set { _extensionForbiddenHeuristicsLevel = value; }
        }

        /// <summary>
        /// Appends all sixteen fields to the builder, with lists passed as whole objects. A field
        /// added to the class but left out here contributes nothing to the key.
        /// </summary>
        public void AddProcessingResultCacheKeyMemberVariables(MailFilterProcessingResultCacheKeyBuilder cacheKeyBuilder)
        {
            cacheKeyBuilder.Append(extensionList);
            cacheKeyBuilder.Append(_blacklistAttachmentEnabled);
            cacheKeyBuilder.Append(_extensionsAllowed);
            cacheKeyBuilder.Append(_attachmentFilteringType);
            cacheKeyBuilder.Append(_whitelistPhraseCaseInsesitive);
            cacheKeyBuilder.Append(whitelistPhraseList);
            cacheKeyBuilder.Append(_whitelistPhraseIncludeSubject);
            cacheKeyBuilder.Append(_whitelistPhraseEnabled);
            cacheKeyBuilder.Append(_blacklistPhraseEnabled);
            cacheKeyBuilder.Append(_blacklistPhraseCaseInsesitive);
            cacheKeyBuilder.Append(_blacklistPhraseList);
            cacheKeyBuilder.Append(_blacklistPhraseIncludeSubject);
            cacheKeyBuilder.Append(_whitelistAttachmentList);
            cacheKeyBuilder.Append(_whitelistAttachmentEnabled);
            cacheKeyBuilder.Append(_extensionAllowedHeuristicsLevel);
            cacheKeyBuilder.Append(_extensionForbiddenHeuristicsLevel);
        }

        /// <summary>
        /// Returns a new instance built by the private copy constructor, typed as the interface.
        /// </summary>
        public IMailFilterSettings Clone()
        {
            return new ContentFilterSettings(this);
        }

        /// <summary>
        /// Joins the checks with &amp;&amp; in a fixed order, so it returns false at the first
        /// failure. The order is the five enum fields, then the two phrase lists, the attachment
        /// whitelist and the extension list. The booleans are not checked because every value is
        /// valid. For example, an extension list of "exe" and ".bat" passes every earlier check and
        /// fails on the last one.
        /// </summary>
        public bool Validate()
        {
            return
                ValidateFilterTypeEnum(_blacklistAttachmentEnabled) &&
                ValidateExtensionTypeEnum(_extensionsAllowed) &&
                ValidateAttachmentFilteringTypeEnum(_attachmentFilteringType) &&
                ValidateHeuristicsLevelEnum(_extensionAllowedHeuristicsLevel) &&
                ValidateHeuristicsLevelEnum(_extensionForbiddenHeuristicsLevel) &&
                ValidatePhraseContentEntryList(whitelistPhraseList) &&
                ValidatePhraseContentEntryList(_blacklistPhraseList) &&
                ValidateWhitelistAttachmentContentEntryList(_whitelistAttachmentList) &&
                ValidateExtensionList(extensionList);
        }
    }
}
