/*
 * Holds the settings of one mail domain (name, type, catch-all mailbox, usergroup, auto-detect
 * expiry and three spam-related switches) and converts them to and from two forms: a versioned
 * binary stream through the serialize and deserialize callbacks, and a named-attribute JSON form.
 * Identity rests on _uniqueID alone, because Equals and GetHashCode compare nothing else, so the
 * other fields may change while the object sits in a hash-based collection. Saving and deleting
 * are handed to DomainDirectoryProvider, which tags the domain with its cluster key before passing
 * it to the data manager.
 */
using System;

using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using System.Runtime.Serialization;

namespace PellaLor.MailGateway.UserDirectory
{
	[Serializable()]
	public sealed class Domain : Settings, IDomain
	{
		#region Variables
		/// <summary>
		/// Reported through Version and written with every binary save. It must equal the newest
		/// case in DeserializeObjectDataCallback, since SerializeObjectDataCallback writes exactly
		/// the field list that case 3 reads. A new field needs a new number and a new case.
		/// </summary>
		private const int VERSION = 3;

		/// <summary>
		/// Set only by the parameterised constructor or by deserialization, as is _usergroupID. It
		/// is the sole basis of equality and hash code.
		/// </summary>
		private Guid _uniqueID;
		private string _domainName;
		private DomainTypeEnum _domainType;
		private Guid _catchAllMailboxID;
		private Guid _usergroupID;
		private DateTime _autoDetectMailboxesExpirationDateTime;

        private bool _honeypotEnabled;
		public const Boolean DEFAULT_HONEYPOTENABLED = false;

		private bool _guardAgainstDictionaryAttacks;
		public const Boolean DEFAULT_GUARD_AGAINST_DICTIONARY_ATTACKS = false;

		private bool _greylistingEnabled;
		public const Boolean DEFAULT_GREYLISTINGENABLED = false;

		#endregion

		#region Constructors
		/// <summary>
		/// Leaves every field at its type default: empty Guids, a null name, DateTime.MinValue and
		/// false for the three switches.
		/// </summary>
		public Domain()
		{
		}

		public Domain(Guid uniqueID, String domainName, DomainTypeEnum domainType, Guid catchAllMailboxID, DateTime autoDetectMailboxesExpirationDateTime, bool honeypotEnabled, bool guardAgainstDictionaryAttacks, bool greylistingEnabled, Guid usergroupID)
		{
			_uniqueID = uniqueID;
			_domainName = domainName;
			_domainType = domainType;
			_catchAllMailboxID = catchAllMailboxID;
			_usergroupID = usergroupID;
			_autoDetectMailboxesExpirationDateTime = autoDetectMailboxesExpirationDateTime;
			_honeypotEnabled = honeypotEnabled;
			_guardAgainstDictionaryAttacks = guardAgainstDictionaryAttacks;
			_greylistingEnabled = greylistingEnabled;
		}

		private Domain(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		#endregion

		#region Serialization
		public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, UInt32 version)
		{
			// Fields absent from an older stream keep their current values. A version 2 stream
			// leaves the three switches false, matching the DEFAULT_ constants, and a version 1
			// stream also leaves the expiry at DateTime.MinValue. A version not listed here reads
			// nothing and leaves every field as it was.
			switch (version)
			{
				case 3:
					_uniqueID = reader.ReadGuid();
					_domainName = reader.ReadString();
					// The domain type is stored as a single byte, mirroring the cast in
					// SerializeObjectDataCallback.
					_domainType = (DomainTypeEnum)reader.ReadByte();
					_catchAllMailboxID = reader.ReadGuid();
					_usergroupID = reader.ReadGuid();
					_autoDetectMailboxesExpirationDateTime = reader.ReadDateTime(DateTime.MinValue);
					_honeypotEnabled = reader.ReadBoolean(DEFAULT_HONEYPOTENABLED);
					_guardAgainstDictionaryAttacks = reader.ReadBoolean(DEFAULT_GUARD_AGAINST_DICTIONARY_ATTACKS);
					_greylistingEnabled = reader.ReadBoolean(DEFAULT_GREYLISTINGENABLED);
					break;
				case 2:
					_uniqueID = reader.ReadGuid();
					_domainName = reader.ReadString();
					_domainType = (DomainTypeEnum)reader.ReadByte();
					_catchAllMailboxID = reader.ReadGuid();
					_usergroupID = reader.ReadGuid();
					_autoDetectMailboxesExpirationDateTime = reader.ReadDateTime(DateTime.MinValue);
					break;
				case 1:
					_uniqueID = reader.ReadGuid();
					_domainName = reader.ReadString();
					_domainType = (DomainTypeEnum)reader.ReadByte();
					_catchAllMailboxID = reader.ReadGuid();
					_usergroupID = reader.ReadGuid();
					break;
			}
		}

		public override void SerializeObjectDataCallback(SerializationWriter writer)
		{
			// The write order must match the read order of case 3 field for field. Swapping two
			// writes would shift every later value on load.
			writer.Write(_uniqueID);
			writer.Write(_domainName);
			writer.Write((Byte)_domainType);
			writer.Write(_catchAllMailboxID);
			writer.Write(_usergroupID);
			writer.Write(_autoDetectMailboxesExpirationDateTime);
			writer.Write(_honeypotEnabled);
			writer.Write(_guardAgainstDictionaryAttacks);
			writer.Write(_greylistingEnabled);
		}
		#endregion

		#region IJSONSerializableObject Members

        public JsonAttributeSerializer[] GetJsonAttributeSerializers(JsonWriter writer)
        {
            return new JsonAttributeSerializer[] {
                writer.CreateAttributeSerializer("UniqueID", _uniqueID, true),
                writer.CreateAttributeSerializer("DomainName", _domainName, true),
                writer.CreateAttributeSerializer("DomainType", (byte)_domainType, true),
                writer.CreateAttributeSerializer("CatchAllMailboxID", _catchAllMailboxID, true),
                writer.CreateAttributeSerializer("UsergroupID", _usergroupID, true),
                writer.CreateAttributeSerializer("AutoDetectMailboxesExpirationDateTime", _autoDetectMailboxesExpirationDateTime, true),
                writer.CreateAttributeSerializer("HoneypotEnabled", _honeypotEnabled, true),
                writer.CreateAttributeSerializer("GuardAgainstDictionaryAttacks", _guardAgainstDictionaryAttacks, true),
                writer.CreateAttributeSerializer("GreylistingEnabled", _greylistingEnabled, true)
            };
        }

		/// <summary>
		/// Writes the attributes built by GetJsonAttributeSerializers. The names used there must
		/// match the names JsonDeserialize looks for.
		/// </summary>
		public void JsonSerialize(JsonWriter writer)
		{
            writer.Serialize(GetJsonAttributeSerializers(writer));
		}

		public void JsonDeserialize(JsonReader reader)
		{
			// Each deserializer names an attribute, gives a setter for its field and pairs it with
			// a value. These values are the empty ones (Guid.Empty, null, DateTime.MinValue,
			// false), except for DomainType, which is paired with DiscardTemporarily.
			reader.Deserialize(new JsonAttributeDeserializer[] {
			    reader.CreateAttributeDeserializer("UniqueID", delegate(Guid v) { _uniqueID = v; }, Guid.Empty, true),
			    reader.CreateAttributeDeserializer("DomainName", delegate(string v) { _domainName = v; }, null, true),
			    reader.CreateAttributeDeserializer<byte>("DomainType", delegate(byte v) { _domainType = (DomainTypeEnum) v; }, ((int)DomainTypeEnum.DiscardTemporarily), true),
			    reader.CreateAttributeDeserializer("CatchAllMailboxID", delegate(Guid v) { _catchAllMailboxID = v; }, Guid.Empty, true),
			    reader.CreateAttributeDeserializer("UsergroupID", delegate(Guid v) { _usergroupID = v; }, Guid.Empty, true),
			    reader.CreateAttributeDeserializer("AutoDetectMailboxesExpirationDateTime", delegate(DateTime v) { _autoDetectMailboxesExpirationDateTime = v; }, DateTime.MinValue, true),
			    reader.CreateAttributeDeserializer("HoneypotEnabled", delegate(Boolean v) { _honeypotEnabled = v; }, false, true),
			    reader.CreateAttributeDeserializer("GuardAgainstDictionaryAttacks", delegate(Boolean v) { _guardAgainstDictionaryAttacks = v; }, false, true),
			    reader.CreateAttributeDeserializer("GreylistingEnabled", delegate(Boolean v) { _greylistingEnabled = v; }, false, true)
			});

	        // After loading, values that do not belong to the chosen type are cleared. For
	        // example, a domain read as UseCatchAllMailbox keeps its catch-all ID but has its
	        // expiry reset to DateTime.MinValue. A domain read as AutoDetectMailboxes keeps its
	        // expiry but loses the catch-all ID, and any other type loses both.
	        if (DomainType != DomainTypeEnum.AutoDetectMailboxes)
	        {
	            _autoDetectMailboxesExpirationDateTime = DateTime.MinValue;
	        }

	        if (DomainType != DomainTypeEnum.UseCatchAllMailbox)
	        {
	            _catchAllMailboxID = Guid.Empty;
	        }
		}
		#endregion
		#region Public Methods

		#region Properties
		public Guid UniqueID
		{
			get { return _uniqueID; }
		}


		/// <summary>
		/// The setter changes only the type. Unlike JsonDeserialize, it does not clear the
		/// catch-all ID or expiry left over from the previous type.
		/// </summary>
		public DomainTypeEnum DomainType
		{
			get { return _domainType; }
			set { _domainType = value; }
		}

		public Guid CatchAllMailboxID
		{
			get { return _catchAllMailboxID; }
			set { _catchAllMailboxID = value; }
		}

		public String DomainName
		{
			get { return _domainName; }
			set { _domainName = value; }
		}
		/// <summary>
		/// Represents if the honey pot for the domain is enabled or not.
		/// </summary>
		public Boolean HoneypotEnabled
		{
			get { return _honeypotEnabled; }
			set { _honeypotEnabled = value; }
		}

		/// <summary>
		/// Represents if the domain should guard against a dictionary attack.
		/// </summary>
		public Boolean GuardAgainstDictionaryAttacks
		{
			get { return _guardAgainstDictionaryAttacks; }
			set { _guardAgainstDictionaryAttacks = value; }
		}

		/// <summary>
		/// Represents if greylisting is enabled for the domain.
		/// </summary>
		public Boolean GreylistingEnabled
		{
			get { return _greylistingEnabled; }
			set { _greylistingEnabled = value; }
		}

		/// <summary>
		/// Represents the usergroup associated with this domain
		/// </summary>
		public Guid UsergroupID
		{
			get { return _usergroupID; }
		}

		public DateTime AutoDetectMailboxesExpirationDateTime
		{
			get { return _autoDetectMailboxesExpirationDateTime; }
			set { _autoDetectMailboxesExpirationDateTime = value; }
		}
		#endregion

		#region Storage Methods
		/// <summary>
		/// Delegates to DomainDirectoryProvider.SaveToStore, which wraps this domain with the
		/// directory's cluster key before handing it to the data manager.
		/// </summary>
		public void SaveToStore()
		{
			DomainDirectoryProvider.SaveToStore(this);
		}

		public void DeleteFromStore()
		{
			DomainDirectoryProvider.DeleteFromStore(this);
		}
		#endregion

		#region Method Overridings
		public override bool Equals(object obj)
		{
			// A null or non-IDomain argument yields false, because the is test fails before the
			// typed overload runs.
			return (((obj is IDomain) == true) && (Equals((obj as IDomain)) == true));
		}

		#region IEquatable<IDomain> Members

		public bool Equals(IDomain domain)
		{
			// Compares only UniqueID, so two domains with different names or settings but the same
			// ID count as equal.
			return (UniqueID.Equals(domain.UniqueID) == true);
		}

		#endregion

		public override int GetHashCode()
		{
			return _uniqueID.GetHashCode();
		}


		#endregion
		#endregion

		#region ISerializationVersionControl Members

	    public override uint Version
	    {
            get { return VERSION; }
        }

		#endregion
	}
}
