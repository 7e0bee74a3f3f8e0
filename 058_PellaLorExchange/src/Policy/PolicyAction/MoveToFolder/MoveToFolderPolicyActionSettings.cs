/*
 * Holds the settings of a move-to-folder policy action in three parallel groups: mailbox items,
 * public folder items and contact items. Each group has a target folder type and name, a
 * mark-as-read flag, a redelegation user ID and an add-header flag; the first two groups also have
 * retention fields, and the contact group has a filtering switch. Values round-trip through two
 * formats: a positional binary stream written by SerializeObjectDataCallback and read back by
 * DeserializeObjectDataCallback, which picks a field layout by version number, and a keyed JSON
 * form written by JsonSerialize and read by JsonDeserialize. Field initializers supply the
 * defaults, so any field that a format or version does not carry keeps its default. Validate
 * checks folder types, names and retention ranges, and Clone copies every field into a new
 * instance through a private constructor.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder
{
	
	/// <summary>
	/// The class is sealed, so besides the public constructor, instances come only from the private
	/// copy constructor used by Clone and the SerializationInfo constructor used by runtime
	/// serialization.
	/// </summary>
	[Serializable]
	public sealed class MoveToFolderPolicyActionSettings : Settings, IPolicyActionSettings, IJSONSerializableObject
	{
        // Constants.
        private const uint VERSION = 5;
        /// <summary>
        /// Default target for all three groups. Folder types are stored as a single byte in both
        /// the binary and JSON forms, so any FolderTypeEnum value kept here must fit in a byte to
        /// round-trip unchanged.
        /// </summary>
        private const FolderTypeEnum DEFAULT_FOLDER_TYPE = FolderTypeEnum.PellaLorFolder;
        /// <summary>
        /// Holds the same text as DEFAULT_FOLDER_NAME but is visible to the rest of the assembly.
        /// The two constants are independent, so editing one does not change the other.
        /// </summary>
        internal const string DEFAULT_PELLALOR_FOLDER_NAME = "PellaLor";
        private const string DEFAULT_FOLDER_NAME = "PellaLor";
        /// <summary>
        /// Used only as the fallback when reading binary versions 1 to 3. The stop-delivery value
        /// read there is thrown away, and no field stores it.
        /// </summary>
        internal const bool DEFAULT_STOP_DELIVERY = true;
        internal const bool DEFAULT_MARK_AS_READ = false;
        internal const bool DEFAULT_RETENTION_ENABLED = false;
        /// <summary>
        /// The default retention period lies inside the 1 to 99 range that Validate accepts, so a
        /// freshly built instance validates.
        /// </summary>
        internal const int DEFAULT_RETENTION_DAYS = 10;
        /// <summary>
        /// JsonDeserialize passes the literal true rather than this constant for all three
        /// add-header keys. Changing this default therefore also needs those three places changed
        /// to keep the binary and JSON defaults equal.
        /// </summary>
        private const bool DEFAULT_REDELEGATE_TO_OTHER_USER_ADD_HEADER = true;
        /// <summary>
        /// This constant is public, unlike the other defaults. It is the fallback for the contact
        /// filtering flag in both the binary version 5 read and the JSON read.
        /// </summary>
        public const bool DEFAULT_SUPPORT_FILTERING_OF_CONTACTS = true;

        /// <summary>
        /// These five flags have no initializers, so they start false, which equals both
        /// DEFAULT_MARK_AS_READ and DEFAULT_RETENTION_ENABLED.
        /// </summary>
        private bool _mailboxMarkAsRead, _mailboxRetentionEnabled, _publicFolderMarkAsRead, _publicFolderRetentionEnabled, _contactMarkAsRead;
        /// <summary>
        /// Mailbox group. Field initializers run before any constructor body, including the copy
        /// and serialization constructors, so a stored form that omits a field leaves it at the
        /// value set here.
        /// </summary>
        private FolderTypeEnum _mailboxMoveToFolderType = DEFAULT_FOLDER_TYPE;
        private string _mailboxMoveToFolderName = DEFAULT_FOLDER_NAME;
        private int _mailboxRetentionDays = DEFAULT_RETENTION_DAYS;
        /// <summary>
        /// Guid.Empty is the starting value and also the fallback in every binary and JSON read of
        /// a redelegation ID.
        /// </summary>
        private Guid _mailboxRedelegateToOtherUserUniqueID = Guid.Empty;
        private bool _mailboxRelegateToOtherUserAddHeader = DEFAULT_REDELEGATE_TO_OTHER_USER_ADD_HEADER;

        /// <summary>
        /// Public folder group. It mirrors the mailbox group field for field and is read and
        /// written in the same order right after it.
        /// </summary>
        private FolderTypeEnum _publicFolderMoveToFolderType = DEFAULT_FOLDER_TYPE;
        private string _publicFolderMoveToFolderName = DEFAULT_FOLDER_NAME;
        private int _publicFolderRetentionDays = DEFAULT_RETENTION_DAYS;
        private Guid _publicFolderRedelegateToOtherUserUniqueID = Guid.Empty;
        private bool _publicFolderRelegateToOtherUserAddHeader = DEFAULT_REDELEGATE_TO_OTHER_USER_ADD_HEADER;

        /// <summary>
        /// Contact group. It has no retention fields, and Validate checks none of these fields.
        /// </summary>
        private FolderTypeEnum _contactMoveToFolderType = DEFAULT_FOLDER_TYPE;
        private string _contactMoveToFolderName = DEFAULT_FOLDER_NAME;
        private Guid _contactRedelegateToOtherUserUniqueID = Guid.Empty;
        private bool _contactRelegateToOtherUserAddHeader = DEFAULT_REDELEGATE_TO_OTHER_USER_ADD_HEADER;
        /// <summary>
        /// This flag appears only in the version 5 binary layout and in JSON; reading any older
        /// binary version leaves it at this default.
        /// </summary>
        private bool _supportFilteringOfContacts = DEFAULT_SUPPORT_FILTERING_OF_CONTACTS;


        /// <summary>
        /// All state comes from the field initializers. A new instance targets the PellaLorFolder
        /// type named "PellaLor" in all three groups, with retention off at 10 days and the
        /// add-header flags set; Validate returns true for it.
        /// </summary>
        public MoveToFolderPolicyActionSettings()
		{
		}

        /// <summary>
        /// Copies each of the 20 instance fields one by one. A field added to the class also needs
        /// a line here, or Clone silently gives the copy that field's default. Strings are
        /// immutable and the other fields are value types, so the copy shares no mutable state with
        /// the source.
        /// </summary>
        private MoveToFolderPolicyActionSettings(MoveToFolderPolicyActionSettings clone)
        {
            _mailboxMoveToFolderType = clone._mailboxMoveToFolderType;
            _mailboxMoveToFolderName = clone._mailboxMoveToFolderName;
            _mailboxMarkAsRead = clone._mailboxMarkAsRead;
            _mailboxRetentionEnabled = clone._mailboxRetentionEnabled;
            _mailboxRetentionDays = clone._mailboxRetentionDays;
            _mailboxRedelegateToOtherUserUniqueID = clone._mailboxRedelegateToOtherUserUniqueID;
            _mailboxRelegateToOtherUserAddHeader = clone._mailboxRelegateToOtherUserAddHeader;

            _publicFolderMoveToFolderType = clone._publicFolderMoveToFolderType;
            _publicFolderMoveToFolderName = clone._publicFolderMoveToFolderName;
            _publicFolderMarkAsRead = clone._publicFolderMarkAsRead;
            _publicFolderRetentionEnabled = clone._publicFolderRetentionEnabled;
            _publicFolderRetentionDays = clone._publicFolderRetentionDays;
            _publicFolderRedelegateToOtherUserUniqueID = clone._publicFolderRedelegateToOtherUserUniqueID;
            _publicFolderRelegateToOtherUserAddHeader = clone._publicFolderRelegateToOtherUserAddHeader;

            _contactMoveToFolderType = clone._contactMoveToFolderType;
            _contactMoveToFolderName = clone._contactMoveToFolderName;
            _contactMarkAsRead = clone._contactMarkAsRead;
            _contactRedelegateToOtherUserUniqueID = clone._contactRedelegateToOtherUserUniqueID;
            _contactRelegateToOtherUserAddHeader = clone._contactRelegateToOtherUserAddHeader;
            _supportFilteringOfContacts = clone._supportFilteringOfContacts;
        }

        /// <summary>
        /// Runtime serialization constructor that hands the stored data to the base class. The
        /// field initializers above still run first, so every field starts at its default.
        /// </summary>
        private MoveToFolderPolicyActionSettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Restores fields from a positional binary stream, choosing the field layout by the
        /// version number passed in. No field names are stored, so the reads in each branch must
        /// follow the exact order in which that version was written. Each read is given the
        /// matching default as its fallback value. A version outside 1 to 5 matches no branch;
        /// nothing is read and every field keeps its initializer value.
        /// </summary>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            // Version 5 is the layout SerializeObjectDataCallback writes today: mailbox group,
            // public folder group, then contact group. It matches that method field for field.
            if (version == 5)
            {
                // Casting a byte to the enum accepts any value 0 to 255, even one that names no
                // member; Validate is what later rejects types other than PellaLorFolder,
                // JunkEmail and Custom.
                _mailboxMoveToFolderType = (FolderTypeEnum)reader.ReadByte((byte)DEFAULT_FOLDER_TYPE);
                _mailboxMoveToFolderName = reader.ReadString(DEFAULT_FOLDER_NAME);
                _mailboxMarkAsRead = reader.ReadBoolean(DEFAULT_MARK_AS_READ);
                _mailboxRetentionEnabled = reader.ReadBoolean(DEFAULT_RETENTION_ENABLED);
                _mailboxRetentionDays = reader.ReadInt32(DEFAULT_RETENTION_DAYS);
                _mailboxRedelegateToOtherUserUniqueID = reader.ReadGuid(Guid.Empty);
                _mailboxRelegateToOtherUserAddHeader = reader.ReadBoolean(DEFAULT_REDELEGATE_TO_OTHER_USER_ADD_HEADER);

                _publicFolderMoveToFolderType = (FolderTypeEnum)reader.ReadByte((byte)DEFAULT_FOLDER_TYPE);
                _publicFolderMoveToFolderName = reader.ReadString(DEFAULT_FOLDER_NAME);
                _publicFolderMarkAsRead = reader.ReadBoolean(DEFAULT_MARK_AS_READ);
                _publicFolderRetentionEnabled = reader.ReadBoolean(DEFAULT_RETENTION_ENABLED);
                _publicFolderRetentionDays = reader.ReadInt32(DEFAULT_RETENTION_DAYS);
                _publicFolderRedelegateToOtherUserUniqueID = reader.ReadGuid(Guid.Empty);
                _publicFolderRelegateToOtherUserAddHeader = reader.ReadBoolean(DEFAULT_REDELEGATE_TO_OTHER_USER_ADD_HEADER);


                _contactMoveToFolderType = (FolderTypeEnum)reader.ReadByte((byte)DEFAULT_FOLDER_TYPE);
                _contactMoveToFolderName = reader.ReadString(DEFAULT_FOLDER_NAME);
                _contactMarkAsRead = reader.ReadBoolean(DEFAULT_MARK_AS_READ);
                _contactRedelegateToOtherUserUniqueID = reader.ReadGuid(Guid.Empty);
                _contactRelegateToOtherUserAddHeader = reader.ReadBoolean(DEFAULT_REDELEGATE_TO_OTHER_USER_ADD_HEADER);
                _supportFilteringOfContacts = reader.ReadBoolean(DEFAULT_SUPPORT_FILTERING_OF_CONTACTS);
            }
            else if (version == 4)
            {
                _mailboxMoveToFolderType = (FolderTypeEnum)reader.ReadByte((byte)DEFAULT_FOLDER_TYPE);
                _mailboxMoveToFolderName = reader.ReadString(DEFAULT_FOLDER_NAME);
                _mailboxMarkAsRead = reader.ReadBoolean(DEFAULT_MARK_AS_READ);
                _mailboxRetentionEnabled = reader.ReadBoolean(DEFAULT_RETENTION_ENABLED);
                _mailboxRetentionDays = reader.ReadInt32(DEFAULT_RETENTION_DAYS);
                _mailboxRedelegateToOtherUserUniqueID = reader.ReadGuid(Guid.Empty);
                _mailboxRelegateToOtherUserAddHeader = reader.ReadBoolean(DEFAULT_REDELEGATE_TO_OTHER_USER_ADD_HEADER);

                _publicFolderMoveToFolderType = (FolderTypeEnum)reader.ReadByte((byte)DEFAULT_FOLDER_TYPE);
                _publicFolderMoveToFolderName = reader.ReadString(DEFAULT_FOLDER_NAME);
                _publicFolderMarkAsRead = reader.ReadBoolean(DEFAULT_MARK_AS_READ);
                _publicFolderRetentionEnabled = reader.ReadBoolean(DEFAULT_RETENTION_ENABLED);
                _publicFolderRetentionDays = reader.ReadInt32(DEFAULT_RETENTION_DAYS);
                _publicFolderRedelegateToOtherUserUniqueID = reader.ReadGuid(Guid.Empty);
                _publicFolderRelegateToOtherUserAddHeader = reader.ReadBoolean(DEFAULT_REDELEGATE_TO_OTHER_USER_ADD_HEADER);


                // Contact folder type, folder name, mark-as-read and the filtering flag are not in
                // this layout, so they keep their initializer defaults.
                _contactRedelegateToOtherUserUniqueID = reader.ReadGuid(Guid.Empty);
                _contactRelegateToOtherUserAddHeader = reader.ReadBoolean(DEFAULT_REDELEGATE_TO_OTHER_USER_ADD_HEADER);
            }
            else if (version == 3)
            {
                _mailboxMoveToFolderType = (FolderTypeEnum)reader.ReadByte((byte)DEFAULT_FOLDER_TYPE);
                _mailboxMoveToFolderName = reader.ReadString(DEFAULT_FOLDER_NAME);
                // Read and discarded so the stream moves past the stop-delivery value and the
                // mark-as-read read that follows lines up with its own data.
                reader.ReadBoolean(DEFAULT_STOP_DELIVERY);
                _mailboxMarkAsRead = reader.ReadBoolean(DEFAULT_MARK_AS_READ);
                _mailboxRetentionEnabled = reader.ReadBoolean(DEFAULT_RETENTION_ENABLED);
                _mailboxRetentionDays = reader.ReadInt32(DEFAULT_RETENTION_DAYS);
                _mailboxRedelegateToOtherUserUniqueID = reader.ReadGuid(Guid.Empty);
                _mailboxRelegateToOtherUserAddHeader = reader.ReadBoolean(DEFAULT_REDELEGATE_TO_OTHER_USER_ADD_HEADER);

                _publicFolderMoveToFolderType = (FolderTypeEnum)reader.ReadByte((byte)DEFAULT_FOLDER_TYPE);
                _publicFolderMoveToFolderName = reader.ReadString(DEFAULT_FOLDER_NAME);
                reader.ReadBoolean(DEFAULT_STOP_DELIVERY);
                _publicFolderMarkAsRead = reader.ReadBoolean(DEFAULT_MARK_AS_READ);
                _publicFolderRetentionEnabled = reader.ReadBoolean(DEFAULT_RETENTION_ENABLED);
                _publicFolderRetentionDays = reader.ReadInt32(DEFAULT_RETENTION_DAYS);
                _publicFolderRedelegateToOtherUserUniqueID = reader.ReadGuid(Guid.Empty);
                _publicFolderRelegateToOtherUserAddHeader = reader.ReadBoolean(DEFAULT_REDELEGATE_TO_OTHER_USER_ADD_HEADER);


                _contactRedelegateToOtherUserUniqueID = reader.ReadGuid(Guid.Empty);
                _contactRelegateToOtherUserAddHeader = reader.ReadBoolean(DEFAULT_REDELEGATE_TO_OTHER_USER_ADD_HEADER);
            }
            else if (version == 2)
            {
                _mailboxMoveToFolderType = (FolderTypeEnum)reader.ReadByte((byte)DEFAULT_FOLDER_TYPE);
                _mailboxMoveToFolderName = reader.ReadString(DEFAULT_FOLDER_NAME);
                reader.ReadBoolean(DEFAULT_STOP_DELIVERY);
                _mailboxMarkAsRead = reader.ReadBoolean(DEFAULT_MARK_AS_READ);
                _mailboxRetentionEnabled = reader.ReadBoolean(DEFAULT_RETENTION_ENABLED);
                _mailboxRetentionDays = reader.ReadInt32(DEFAULT_RETENTION_DAYS);

                _publicFolderMoveToFolderType = (FolderTypeEnum)reader.ReadByte((byte)DEFAULT_FOLDER_TYPE);
                _publicFolderMoveToFolderName = reader.ReadString(DEFAULT_FOLDER_NAME);
                reader.ReadBoolean(DEFAULT_STOP_DELIVERY);
                _publicFolderMarkAsRead = reader.ReadBoolean(DEFAULT_MARK_AS_READ);
                _publicFolderRetentionEnabled = reader.ReadBoolean(DEFAULT_RETENTION_ENABLED);
                _publicFolderRetentionDays = reader.ReadInt32(DEFAULT_RETENTION_DAYS);
            }
            else if (version == 1)
            {
                _mailboxMoveToFolderType = (FolderTypeEnum)reader.ReadByte((byte)DEFAULT_FOLDER_TYPE);
                _mailboxMoveToFolderName = reader.ReadString(DEFAULT_FOLDER_NAME);
                reader.ReadBoolean(DEFAULT_STOP_DELIVERY);
                _mailboxMarkAsRead = reader.ReadBoolean(DEFAULT_MARK_AS_READ);
                _mailboxRetentionEnabled = DEFAULT_RETENTION_ENABLED;
                _mailboxRetentionDays = DEFAULT_RETENTION_DAYS;

                _publicFolderMoveToFolderType = (FolderTypeEnum)reader.ReadByte((byte)DEFAULT_FOLDER_TYPE);
                _publicFolderMoveToFolderName = reader.ReadString(DEFAULT_FOLDER_NAME);
                reader.ReadBoolean(DEFAULT_STOP_DELIVERY);
                _publicFolderMarkAsRead = reader.ReadBoolean(DEFAULT_MARK_AS_READ);
                _publicFolderRetentionEnabled = DEFAULT_RETENTION_ENABLED;
                _publicFolderRetentionDays = DEFAULT_RETENTION_DAYS;
            }
        }

        /// <summary>
        /// Always writes the current layout, which matches the version 5 branch of
        /// DeserializeObjectDataCallback. The write order is the file format. Changing it needs a
        /// new Version value and a matching read branch, or data already stored will be misread
        /// field by field.
        /// </summary>
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            // The enum is written as one byte to pair with ReadByte on load.
            writer.Write((byte)_mailboxMoveToFolderType);
            writer.Write(_mailboxMoveToFolderName);
            writer.Write(_mailboxMarkAsRead);
            writer.Write(_mailboxRetentionEnabled);
            // The retention days are written as a 32-bit integer to pair with ReadInt32 on load.
            writer.Write(_mailboxRetentionDays);
            writer.Write(_mailboxRedelegateToOtherUserUniqueID);
            writer.Write(_mailboxRelegateToOtherUserAddHeader);


            writer.Write((byte)_publicFolderMoveToFolderType);
            writer.Write(_publicFolderMoveToFolderName);
            writer.Write(_publicFolderMarkAsRead);
            writer.Write(_publicFolderRetentionEnabled);
            writer.Write(_publicFolderRetentionDays);
            writer.Write(_publicFolderRedelegateToOtherUserUniqueID);
            writer.Write(_publicFolderRelegateToOtherUserAddHeader);


            // The contact group comes last and ends with the filtering flag, in the same order as
            // the six contact reads in the version 5 branch.
            writer.Write((byte)_contactMoveToFolderType);
            writer.Write(_contactMoveToFolderName);
            writer.Write(_contactMarkAsRead);
            writer.Write(_contactRedelegateToOtherUserUniqueID);
            writer.Write(_contactRelegateToOtherUserAddHeader);
            writer.Write(_supportFilteringOfContacts);
        }

        /// <summary>
        /// These accessors are plain pass-throughs with no checks, so a setter can store a value
        /// that Validate later rejects.
        /// </summary>
        internal bool MailboxRetentionEnabled
        {
            get
            {
                return _mailboxRetentionEnabled;
            }
            set
            {
                _mailboxRetentionEnabled = value;
            }
        }

        /// <summary>
        /// Accepts any int, including 0 or negative values. Validate accepts only 1 to 99, so for
        /// example 100 is stored here but fails validation.
        /// </summary>
        internal int MailboxRententionDays
        {
            get
            {
                return _mailboxRetentionDays;
            }
            set
            {
                _mailboxRetentionDays = value;
            }
        }

        /// <summary>
        /// Null and empty names are stored as given; Validate rejects both for the mailbox and
        /// public folder groups.
        /// </summary>
        internal string MailboxMoveToFolderName
        {
            get
            {
                return _mailboxMoveToFolderName;
            }
            set
            {
                _mailboxMoveToFolderName = value;
            }
        }

        /// <summary>
        /// Accepts any enum value. Validate passes only PellaLorFolder, JunkEmail and Custom.
        /// </summary>
        internal FolderTypeEnum MailboxMoveToFolderType
        {
            get
            {
                return _mailboxMoveToFolderType;
            }
            set
            {
                _mailboxMoveToFolderType = value;
            }
        }

        internal bool MailboxMarkAsRead
        {
            get
            {
                return _mailboxMarkAsRead;
            }
            set
            {
                _mailboxMarkAsRead = value;
            }
        }

        /// <summary>
        /// Any Guid is accepted, and Validate does not look at it.
        /// </summary>
        internal Guid MailboxRedelegateToOtherUserUniqueID
        {
            get
            {
                return _mailboxRedelegateToOtherUserUniqueID;
            }
            set
            {
                _mailboxRedelegateToOtherUserUniqueID = value;
            }
        }

        internal bool MailboxRelegateToOtherUserAddHeader
        {
            get
            {
                return _mailboxRelegateToOtherUserAddHeader;
            }
            set
            {
                _mailboxRelegateToOtherUserAddHeader = value;
            }
        }

        /// <summary>
        /// The public folder accessors mirror the mailbox ones and carry the same lack of range
        /// checks.
        /// </summary>
        internal bool PublicFolderRetentionEnabled
        {
            get
            {
                return _publicFolderRetentionEnabled;
            }
            set
            {
                _publicFolderRetentionEnabled = value;
            }
        }

        /// <summary>
        /// As with the mailbox retention days, this accepts any int, while Validate requires 1 to
        /// 99.
        /// </summary>
        internal int PublicFolderRententionDays
        {
            get
            {
                return _publicFolderRetentionDays;
            }
            set
            {
                _publicFolderRetentionDays = value;
            }
        }

        internal string PublicFolderMoveToFolderName
        {
            get
            {
                return _publicFolderMoveToFolderName;
            }
            set
            {
                _publicFolderMoveToFolderName = value;
            }
        }

        internal FolderTypeEnum PublicFolderMoveToFolderType
        {
            get
            {
                return _publicFolderMoveToFolderType;
            }
            set
            {
                _publicFolderMoveToFolderType = value;
            }
        }

        internal bool PublicFolderMarkAsRead
        {
            get
            {
                return _publicFolderMarkAsRead;
            }
            set
            {
                _publicFolderMarkAsRead = value;
            }
        }

        internal Guid PublicFolderRedelegateToOtherUserUniqueID
        {
            get
            {
                return _publicFolderRedelegateToOtherUserUniqueID;
            }
            set
            {
                _publicFolderRedelegateToOtherUserUniqueID = value;
            }
        }

        internal bool PublicFolderRelegateToOtherUserAddHeader
        {
            get
            {
                return _publicFolderRelegateToOtherUserAddHeader;
            }
            set
            {
                _publicFolderRelegateToOtherUserAddHeader = value;
            }

        }

        /// <summary>
        /// None of the contact fields reachable through these accessors are checked by Validate, so
        /// an empty contact folder name still validates.
        /// </summary>
        internal string ContactMoveToFolderName
        {
            get
            {
                return _contactMoveToFolderName;
            }
            set
            {
                _contactMoveToFolderName = value;
            }
        }

        internal FolderTypeEnum ContactMoveToFolderType
        {
            get
            {
                return _contactMoveToFolderType;
            }
            set
            {
                _contactMoveToFolderType = value;
            }
        }

        internal bool ContactMarkAsRead
        {
            get
            {
                return _contactMarkAsRead;
            }
            set
            {
                _contactMarkAsRead = value;
            }
        }

        internal Guid ContactRedelegateToOtherUserUniqueID
        {
            get
            {
                return _contactRedelegateToOtherUserUniqueID;
            }
            set
            {
                _contactRedelegateToOtherUserUniqueID = value;
            }
        }

        internal bool ContactRelegateToOtherUserAddHeader
        {
            get
            {
                return _contactRelegateToOtherUserAddHeader;
            }
            set
            {
                _contactRelegateToOtherUserAddHeader = value;
            }
        }

        /// <summary>
        /// Carried only by the version 5 binary layout and by JSON.
        /// </summary>
        internal bool SupportFilteringOfContacts
        {
            get
            {
                return _supportFilteringOfContacts;
            }
            set
            {
                _supportFilteringOfContacts = value;
            }
        }

        /// <summary>
        /// Returns the literal 5, equal to VERSION and to the newest read branch. The three must
        /// move together when the write order changes.
        /// </summary>
        public override uint Version
        {
            get
            {
                return 5;
            }
        }

        /// <summary>
        /// Returns true only when both the mailbox group and the public folder group pass every
        /// check. The contact group, the mark-as-read flags and the redelegation fields are not
        /// examined. Retention days are range-checked even when retention is disabled.
        /// </summary>
        public bool Validate()
        {
            // Example: mailbox type Custom, name "Spam", 10 days, and public folder type
            // JunkEmail, name "X", 99 days, gives true. Changing either retention value to 0 or
            // 100, or either name to "", gives false.
            if ((_mailboxMoveToFolderType == FolderTypeEnum.PellaLorFolder || _mailboxMoveToFolderType == FolderTypeEnum.JunkEmail || _mailboxMoveToFolderType == FolderTypeEnum.Custom)
               && !String.IsNullOrEmpty(_mailboxMoveToFolderName)
               && (_mailboxRetentionDays >= 1 && _mailboxRetentionDays <= 99)
               && (_publicFolderMoveToFolderType == FolderTypeEnum.PellaLorFolder || _publicFolderMoveToFolderType == FolderTypeEnum.JunkEmail || _publicFolderMoveToFolderType == FolderTypeEnum.Custom)
               && !String.IsNullOrEmpty(_publicFolderMoveToFolderName)
               && (_publicFolderRetentionDays >= 1 && _publicFolderRetentionDays <= 99)
               )
            {
                return true;
            }
            return false;
        }

        #region IJSONSerializableObject Members

        /// <summary>
        /// Writes each field under a fixed key, with folder types as byte numbers. JsonDeserialize
        /// must use the same key strings, including spellings such as "MailboxRentionDays" and
        /// "MailboxRedelgateToOtherUserUniqueID", or the value falls back to its default on load.
        /// The final PartnerShortName entry comes from WhitelabelConfiguration rather than from
        /// this object and has no matching read.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(new[] {
                writer.CreateAttributeSerializer("MailboxMoveToFolderType", (byte)_mailboxMoveToFolderType),
                writer.CreateAttributeSerializer("MailboxMoveToFolderName", _mailboxMoveToFolderName),
                writer.CreateAttributeSerializer("MailboxMarkAsRead", _mailboxMarkAsRead),
                writer.CreateAttributeSerializer("MailboxRetentionEnabled", _mailboxRetentionEnabled),
                writer.CreateAttributeSerializer("MailboxRentionDays", _mailboxRetentionDays),
                writer.CreateAttributeSerializer("MailboxRedelgateToOtherUserUniqueID", _mailboxRedelegateToOtherUserUniqueID),
                writer.CreateAttributeSerializer("MailboxRedelegateToOtherUserAddHeader", _mailboxRelegateToOtherUserAddHeader),

                writer.CreateAttributeSerializer("PublicFolderMoveToFolderType", (byte)_publicFolderMoveToFolderType),
                writer.CreateAttributeSerializer("PublicFolderMoveToFolderName", _publicFolderMoveToFolderName),
                writer.CreateAttributeSerializer("PublicFolderMarkAsRead", _publicFolderMarkAsRead),
                writer.CreateAttributeSerializer("PublicFolderRetentionEnabled", _publicFolderRetentionEnabled),
                writer.CreateAttributeSerializer("PublicFolderRentionDays", _publicFolderRetentionDays),
                writer.CreateAttributeSerializer("PublicFolderRedelgateToOtherUserUniqueID", _publicFolderRedelegateToOtherUserUniqueID),
                writer.CreateAttributeSerializer("PublicFolderRedelegateToOtherUserAddHeader", _publicFolderRelegateToOtherUserAddHeader),

                writer.CreateAttributeSerializer("ContactMoveToFolderType", (byte)_contactMoveToFolderType),
                writer.CreateAttributeSerializer("ContactMoveToFolderName", _contactMoveToFolderName),
                writer.CreateAttributeSerializer("ContactMarkAsRead", _contactMarkAsRead),
                writer.CreateAttributeSerializer("ContactRedelgateToOtherUserUniqueID", _contactRedelegateToOtherUserUniqueID),
                writer.CreateAttributeSerializer("ContactRedelegateToOtherUserAddHeader", _contactRelegateToOtherUserAddHeader),
                writer.CreateAttributeSerializer("SupportFilteringOfContacts", _supportFilteringOfContacts),

                writer.CreateAttributeSerializer("PartnerShortName", WhitelabelConfiguration.PartnerShortName)
            });  
        }

        /// <summary>
        /// Binds each JSON key to a lambda that stores the value, paired with a fallback default.
        /// The keys match those in JsonSerialize except PartnerShortName, which is not read back.
        /// Unlike the older binary layouts, every contact field is carried here. Nothing in this
        /// method calls Validate, so an out-of-range value such as 0 retention days is stored as
        /// read.
        /// </summary>
        public void JsonDeserialize(JsonReader reader)
        {
            reader.Deserialize(new[] { 
                reader.CreateAttributeDeserializer("MailboxMoveToFolderType", (byte v) => { _mailboxMoveToFolderType = (FolderTypeEnum)v;}, (byte)FolderTypeEnum.PellaLorFolder),
                reader.CreateAttributeDeserializer("MailboxMoveToFolderName", (string v) => { _mailboxMoveToFolderName = v;}, DEFAULT_FOLDER_NAME),
                reader.CreateAttributeDeserializer("MailboxMarkAsRead", (bool v) => { _mailboxMarkAsRead = v;}, DEFAULT_MARK_AS_READ),
                reader.CreateAttributeDeserializer("MailboxRetentionEnabled", (bool v) => { _mailboxRetentionEnabled = v; }, DEFAULT_RETENTION_ENABLED),
                reader.CreateAttributeDeserializer("MailboxRentionDays", (int v) => { _mailboxRetentionDays = v;}, DEFAULT_RETENTION_DAYS),
                reader.CreateAttributeDeserializer("MailboxRedelgateToOtherUserUniqueID", (Guid v) => { _mailboxRedelegateToOtherUserUniqueID = v;}, Guid.Empty),
                reader.CreateAttributeDeserializer("MailboxRedelegateToOtherUserAddHeader", (bool v) => { _mailboxRelegateToOtherUserAddHeader = v;}, true),

                reader.CreateAttributeDeserializer("PublicFolderMoveToFolderType", (byte v) => { _publicFolderMoveToFolderType = (FolderTypeEnum)v;}, (byte)FolderTypeEnum.PellaLorFolder),
                reader.CreateAttributeDeserializer("PublicFolderMoveToFolderName", (string v) => { _publicFolderMoveToFolderName = v;}, DEFAULT_FOLDER_NAME),
                reader.CreateAttributeDeserializer("PublicFolderMarkAsRead", (bool v) => { _publicFolderMarkAsRead = v;}, DEFAULT_MARK_AS_READ),
                reader.CreateAttributeDeserializer("PublicFolderRetentionEnabled", (bool v) => { _publicFolderRetentionEnabled = v;}, DEFAULT_RETENTION_ENABLED),
                reader.CreateAttributeDeserializer("PublicFolderRentionDays", (int v) => { _publicFolderRetentionDays = v;}, DEFAULT_RETENTION_DAYS),
                reader.CreateAttributeDeserializer("PublicFolderRedelgateToOtherUserUniqueID", (Guid v) => { _publicFolderRedelegateToOtherUserUniqueID = v;}, Guid.Empty),
                reader.CreateAttributeDeserializer("PublicFolderRedelegateToOtherUserAddHeader", (bool v) => { _publicFolderRelegateToOtherUserAddHeader = v;}, true),

                reader.CreateAttributeDeserializer("ContactMoveToFolderType", (byte v) => { _contactMoveToFolderType = (FolderTypeEnum)v;}, (byte)FolderTypeEnum.PellaLorFolder),
                reader.CreateAttributeDeserializer("ContactMoveToFolderName", (string v) => { _contactMoveToFolderName = v;}, DEFAULT_FOLDER_NAME),
                reader.CreateAttributeDeserializer("ContactMarkAsRead", (bool v) => { _contactMarkAsRead = v;}, DEFAULT_MARK_AS_READ),
                reader.CreateAttributeDeserializer("ContactRedelgateToOtherUserUniqueID", (Guid v) => { _contactRedelegateToOtherUserUniqueID = v;}, Guid.Empty),
                reader.CreateAttributeDeserializer("ContactRedelegateToOtherUserAddHeader", (bool v) => { _contactRelegateToOtherUserAddHeader = v;}, true),
                reader.CreateAttributeDeserializer("SupportFilteringOfContacts", (bool v) => { _supportFilteringOfContacts = v;}, DEFAULT_SUPPORT_FILTERING_OF_CONTACTS)
            });
        }
        #endregion

        /// <summary>
        /// Returns an independent copy built by the private copy constructor, so changes to the
        /// clone do not affect this instance.
        /// </summary>
        public IPolicyActionSettings Clone()
        {
            return new MoveToFolderPolicyActionSettings(this);
        }


    }
}
