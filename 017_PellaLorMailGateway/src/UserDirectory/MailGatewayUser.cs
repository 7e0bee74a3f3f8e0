/*
 * Abstract mail gateway user record that holds identity, SMTP addresses, policy and state fields
 * and moves them through two formats. The JSON form combines base attributes with extra ones
 * supplied by subclasses. The binary form writes and reads the fields in one fixed order. Populate
 * or either deserialize method fills the fields; the settable properties then mark the object as
 * changed, and the save and delete methods hand it to the enterprise directory store and clear
 * that mark. Equality and hashing depend only on the unique ID.
 */
using System;
using System.Runtime.Serialization;

using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.UserDirectory;


namespace PellaLor.MailGateway.UserDirectory
{
	/// <summary>
	/// Base class of user.
	/// Because .Net don't have multi insert, the serialization used explicitly
	/// throughout the code.
	/// </summary>
	[Serializable]
	public abstract class MailGatewayUser : FastSerializableObject, IMailGatewayUser
	{
		#region Protected constants

		protected const string DEFAULT_USERNAME_UNKNOWN_USER = "[Unknown]";

		protected const string DEFAULT_NAME_UNKNOWN_USER = "[Unknown]";

		protected static readonly Guid DEFAULT_UNKNOWN_POLICY = Guid.Empty;

		protected static int DEFAULT_LANGUAGEID = 2057;

		#endregion


		#region Protected fields

		/// <summary>
		/// Protected so subclasses can assign identity and address fields, which have no public
		/// setters here.
		/// </summary>
		protected Guid _uniqueID;
		protected string _username;
		protected string _name;
		protected UserStateEnum _userState;
		protected string _primarySMTPAddress;
		/// <summary>
		/// Populate and both deserialize methods turn a null list into an empty array, and
		/// SerializeObjectData reads Length with no null check.
		/// </summary>
		protected string[] _secondarySMTPAddresses;

		#endregion


		#region Private fields

		private Guid _usergroupID;

		private Guid _policyGUID;
		private Guid _userConfigurationPolicyGUID;
		private int _languageID;
		protected UserTypeEnum _userType;
		private SecurityTypeEnum _securityType;

		#endregion


		/// <summary>
		/// Pending-change bit flags: setters OR in Updated, SetDeleteFlag ORs in Deleted, and the
		/// save and delete methods reset it to None. Both serialization formats carry it, so a
		/// pending change survives a round trip.
		/// </summary>
		private SolutionUserUpdateTypeEnum _userUpdateTypeEnum = SolutionUserUpdateTypeEnum.None;


		#region Construction

		/// <summary>
		/// Until Populate or a deserialize method runs, every field keeps its default and the
		/// secondary address array is null.
		/// </summary>
		protected MailGatewayUser()
		{
			// Dummy constructor to be serializable
		}

		/// <summary>The serialization constructor.</summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The serialization context.</param>
		protected MailGatewayUser(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}


		/// <summary>
		/// Assigns fields directly instead of through the property setters, so the update flag is
		/// left untouched. Unlike JsonDeserialize, it does not trim or lowercase addresses or
		/// names.
		/// </summary>
		public void Populate(Guid uniqueID, string username, string name,
			string primarySMTPAddress, string[] secondarySMTPAddresses, Guid usergroupID,
			UserStateEnum userState, UserTypeEnum userType, Guid policyGUID,
			Guid userConfigurationPolicyGUID, int languageID,
			SecurityTypeEnum securityType)
		{
			_uniqueID = uniqueID;
			_username = username;
			_name = name;
			_primarySMTPAddress = primarySMTPAddress;
			_secondarySMTPAddresses = secondarySMTPAddresses;
			if (_secondarySMTPAddresses == null)
				_secondarySMTPAddresses = new string[0];
			_usergroupID = usergroupID;
			_userState = userState;
			_userType = userType;
			_policyGUID = policyGUID;
			_userConfigurationPolicyGUID = userConfigurationPolicyGUID;
			_languageID = languageID;
			_securityType = securityType;
		}

		#endregion


		#region Public methods

		/// <summary>
		/// Subclass attribute deserializers are passed in the same call as the base ones; the last
		/// argument of each entry is that attribute's default. Enums are read as bytes, but
		/// UserUpdateType is read as an int.
		/// </summary>
		public virtual void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(GetCustomJsonAttributeDeserializers(reader),
				reader.CreateAttributeDeserializer<Guid>(@"UniqueID", v => _uniqueID = v, default(Guid)),
				reader.CreateAttributeDeserializer<string>(@"Username", v => _username = v, null),
				reader.CreateAttributeDeserializer<string>(@"Name", v => _name = v, null),
				reader.CreateAttributeDeserializer<string>(@"PrimarySMTPAddress", v => _primarySMTPAddress = v, null),
				reader.CreateAttributeDeserializer<string>(@"SecondarySMTPAddresses", (string[] v) => _secondarySMTPAddresses = v, (string[])null),
				reader.CreateAttributeDeserializer<Guid>(@"UsergroupID", v => _usergroupID = v, default(Guid)),
				reader.CreateAttributeDeserializer<byte>(@"UserState", v => _userState = (UserStateEnum)v, 0),
				reader.CreateAttributeDeserializer<byte>(@"UserType", v => _userType = (UserTypeEnum)v, 0),
				reader.CreateAttributeDeserializer<Guid>(@"PolicyGuid", v => _policyGUID = v, default(Guid)),
				reader.CreateAttributeDeserializer<Guid>(@"UserConfigurationPolicyGuid", v => _userConfigurationPolicyGUID = v, default(Guid)),
				reader.CreateAttributeDeserializer<int>(@"LanguageID", v => _languageID = v, int.MinValue),
				reader.CreateAttributeDeserializer<byte>(@"SecurityType", v => _securityType = (SecurityTypeEnum)v, (byte)1),
				reader.CreateAttributeDeserializer<int>(@"UserUpdateType", v => _userUpdateTypeEnum = (SolutionUserUpdateTypeEnum)v, (int)SolutionUserUpdateTypeEnum.None));

			if (_primarySMTPAddress != null)
			{
				_primarySMTPAddress = _primarySMTPAddress.Trim().ToLowerInvariant();
			}

			if (_secondarySMTPAddresses != null)
			{
				var c = _secondarySMTPAddresses.Length;
				// Elements are replaced in place in the array that was read. A null element would
				// throw on Trim.
				for (var index = 0; index != c; ++index)
				{
					_secondarySMTPAddresses[index] = _secondarySMTPAddresses[index].Trim().ToLowerInvariant();
				}
			}
			else
			{
				// Keeps the array non-null for SerializeObjectData and callers of
				// SecondarySMTPAddresses.
				_secondarySMTPAddresses = new string[0];
			}

			// The guard leaves a null name as null instead of throwing on Trim.
			if (!string.IsNullOrEmpty(_name))
			{
				_name = _name.Trim();
			}

			if (!string.IsNullOrEmpty(_username))
			{
				_username = _username.Trim();
			}
		}


		/// <summary>
		/// Enums are written as ints, while JsonDeserialize reads state, type and security back as
		/// bytes, so those values must fit in 0 to 255.
		/// </summary>
		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(GetCustomJsonAttributeSerializers(writer),
				writer.CreateAttributeSerializer(@"UniqueID", _uniqueID),
				writer.CreateAttributeSerializer(@"Username", _username),
				writer.CreateAttributeSerializer(@"Name", _name),
				writer.CreateAttributeSerializer(@"PrimarySMTPAddress", _primarySMTPAddress),
				writer.CreateAttributeSerializer(@"SecondarySMTPAddresses", _secondarySMTPAddresses),
				writer.CreateAttributeSerializer(@"UsergroupID", _usergroupID),
				writer.CreateAttributeSerializer(@"UserState", (int)_userState),
				writer.CreateAttributeSerializer(@"UserType", (int)_userType),
				writer.CreateAttributeSerializer(@"PolicyGuid", _policyGUID),
				writer.CreateAttributeSerializer(@"UserConfigurationPolicyGUID", _userConfigurationPolicyGUID),
				writer.CreateAttributeSerializer(@"LanguageID", _languageID),
				writer.CreateAttributeSerializer(@"SecurityType", (int)_securityType),
				writer.CreateAttributeSerializer(@"UserUpdateType", _userUpdateTypeEnum, false));
		}


		/// <summary>
		/// Binary layout: fields in a fixed order with the three enums narrowed to one byte each,
		/// then the secondary address count and each address, then the update flag as an int. With
		/// two secondary addresses the stream holds the count 2 followed by two strings.
		/// </summary>
		public override void SerializeObjectData(SerializationWriter writer)
		{
			writer.Write(_uniqueID);
			writer.Write(_username);
			writer.Write(_name);
			writer.Write((byte)_userState);
			writer.Write((byte)_userType);
			writer.Write((byte)_securityType);
			writer.Write(_usergroupID);
			writer.Write(_policyGUID);
			writer.Write(_userConfigurationPolicyGUID);
			writer.Write(_languageID);
			writer.Write(_primarySMTPAddress);
			var count = _secondarySMTPAddresses.Length;
			writer.Write(count);
			for (var i = 0; i != count; ++i)
			{
				writer.Write(_secondarySMTPAddresses[i]);
			}

			writer.Write((int)_userUpdateTypeEnum);
		}


		/// <summary>
		/// Must read in exactly the order and width SerializeObjectData writes. Shifting one field
		/// misreads every field after it.
		/// </summary>
		public override void DeserializeObjectData(SerializationReader reader)
		{
			_uniqueID = reader.ReadGuid();
			_username = reader.ReadString();
			_name = reader.ReadString();
			_userState = (UserStateEnum)reader.ReadByte();
			_userType = (UserTypeEnum)reader.ReadByte();
			_securityType = (SecurityTypeEnum)reader.ReadByte();
			_usergroupID = reader.ReadGuid();
			_policyGUID = reader.ReadGuid();
			_userConfigurationPolicyGUID = reader.ReadGuid();
			_languageID = reader.ReadInt32();
			_primarySMTPAddress = reader.ReadString();
			var count = reader.ReadInt32();
			// A count of 0 yields an empty array, keeping the non-null rule.
			_secondarySMTPAddresses = new string[count];
			for (int i = 0; i != count; ++i)
			{
				_secondarySMTPAddresses[i] = reader.ReadString();
			}

			_userUpdateTypeEnum = (SolutionUserUpdateTypeEnum)reader.ReadInt32();
		}


		/// <summary>
		/// Saves object to data store.
		/// </summary>
		public void SaveToStore()
		{
			// The flag is reset only after the store call returns, so if that call throws, the
			// pending change stays marked.
			EnterpriseBaseUserDirectory<IMailGatewayUser>.SaveUserToStore(this);
			_userUpdateTypeEnum = SolutionUserUpdateTypeEnum.None;
		}

		/// <summary>
		/// Saves object to data store.
		/// </summary>
		/// <param name="reloadUserCache">Whether user cache should be reloaded.</param>
		public void SaveToStore(bool reloadUserCache)
		{
			EnterpriseBaseUserDirectory<IMailGatewayUser>.SaveUserToStore(this, reloadUserCache);
			_userUpdateTypeEnum = SolutionUserUpdateTypeEnum.None;
		}

		public void DeleteFromStore()
		{
			// Deletes by UniqueID alone. Any Deleted bit set earlier is cleared afterwards along
			// with the rest of the flag.
			EnterpriseBaseUserDirectory<IMailGatewayUser>.DeleteUserFromStore(this.UniqueID);
			_userUpdateTypeEnum = SolutionUserUpdateTypeEnum.None;
		}

		#endregion


		#region Public properties

		public UserStateEnum UserState
		{
			get{return _userState;}
			// Every assignment marks the user as updated, even when the new value equals the old
			// one.
			set
			{
				_userState = value;
				SetUpdateFlag();
			}
		}

	    public SecurityTypeEnum SecurityType
		{
			get { return _securityType; }
			set { _securityType = value; SetUpdateFlag(); }
		}

		public Guid PolicyGUID
		{
			get { return _policyGUID; }
			set { _policyGUID = value; SetUpdateFlag(); }
		}

		public Guid UserConfigurationPolicyGUID
		{
			get { return _userConfigurationPolicyGUID; }
			set { _userConfigurationPolicyGUID = value; SetUpdateFlag(); }
		}

		public int LanguageID
		{
			get { return _languageID; }
			set { _languageID = value; SetUpdateFlag(); }
		}

		public Guid UsergroupID
		{
			get { return _usergroupID; }
			set
			{
				_usergroupID = value;
				SetUpdateFlag();
			}
		}

		
		/// <summary>
		/// Read-only. The flag changes only through SetUpdateFlag, SetDeleteFlag, the deserialize
		/// methods and the store methods.
		/// </summary>
		public SolutionUserUpdateTypeEnum UpdateType
		{
			get { return _userUpdateTypeEnum; }
		}


		public void SetUpdateFlag()
		{
			// OR keeps earlier bits: after SetDeleteFlag and then any setter, both Deleted and
			// Updated are set.
			_userUpdateTypeEnum |= SolutionUserUpdateTypeEnum.Updated;
		}


		public void SetDeleteFlag()
		{
			_userUpdateTypeEnum |= SolutionUserUpdateTypeEnum.Deleted;
		}

		#endregion


		#region Public readonly properties

		/// <summary>
		/// The identity and address properties have no setters; they change only through Populate,
		/// deserialization or subclass code.
		/// </summary>
		public Guid UniqueID
		{
			get { return _uniqueID; }
		}

		public string Username
		{
			get { return _username; }
		}

		public string Name
		{
			get { return _name; }
		}

		public string PrimarySMTPAddress 
		{
			get { return _primarySMTPAddress; }
		}

		/// <summary>
		/// Returns the internal array itself, so editing its elements changes this user without
		/// setting the update flag.
		/// </summary>
		public string[] SecondarySMTPAddresses
		{
			get { return _secondarySMTPAddresses; }
		}

		#endregion


		#region Abstract methods and properties.

		/// <summary>
		/// Subclasses supply extra JSON attributes that are handled in the same Deserialize and
		/// Serialize calls as the base attributes.
		/// </summary>
		protected abstract JsonAttributeDeserializer[] GetCustomJsonAttributeDeserializers(JsonReader reader);
		protected abstract JsonAttributeSerializer[] GetCustomJsonAttributeSerializers(JsonWriter writer);
		public abstract bool AutoGeneratedMailbox { get; }
		public abstract IPluginUser Clone();
		
		#endregion


		#region Object implementation

		public UserTypeEnum UserType
		{
			get{return _userType;}
			set
			{
				_userType = value;
				SetUpdateFlag();
			}
		}
		
		/// <summary>
		/// Compares only unique IDs, so two users with different fields but the same ID are equal.
		/// A null argument throws.
		/// </summary>
		public bool Equals(IPluginUser other)
		{
			return UniqueID.Equals(other.UniqueID);
		}

		/// <summary>
		/// Hashes the same ID that Equals compares, so equal users produce equal hash codes.
		/// </summary>
		public override int GetHashCode()
		{
			return _uniqueID.GetHashCode();
		}

		#endregion
	}
}
