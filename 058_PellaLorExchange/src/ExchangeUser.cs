using System;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Enterprise.UserDirectory.ActiveDirectory;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise;
using PellaLor.Enterprise.License;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Exchange.UserDirectory.ExtendedProperties;

namespace PellaLor.Exchange
{
    namespace UserDirectory
    {
        /// <summary>
        /// Represents a Exchange User Directory User.
        /// </summary>
        [Serializable]
        public sealed class ExchangeUser : EnterpriseUser, IExchangeUser
        {
            private const string     DEFAULT_ADS_PATH = null;
            private const uint       VERSION          = 1;

            private string           _adsPath;
            private string           _distinguishedName = String.Empty;
            private string           _legacyExchangeDN  = String.Empty;
            private string           _exchangeHomeServerName = String.Empty;
            private bool             _hiddenFromAddressBook;
            private string           _sid               = String.Empty;
            private IExchangeUserExtendedProperties _extendedProperties;
             /// <summary>
            /// Initializes a new instance of the <see cref="ExchangeUser"/> class.
            /// </summary>
            public ExchangeUser()
            {
            }

            /// <summary>
            /// Copy constructor.
            /// </summary>
            /// <param name="clone"></param>
            private ExchangeUser(ExchangeUser clone) : base(clone)
            {
                // String fields are shared by reference, which is harmless because strings are
                // immutable; the secondary address array is handled in the base copy constructor.
                _adsPath               = clone._adsPath;
                _legacyExchangeDN      = clone._legacyExchangeDN;
                _exchangeHomeServerName = clone._exchangeHomeServerName;
                _hiddenFromAddressBook = clone._hiddenFromAddressBook;
                _sid                   = clone._sid;
                _distinguishedName     = clone._distinguishedName;

                // The extended properties are cloned rather than shared, so editing the copy's
                // properties does not change the source user; null stays null.
                _extendedProperties = clone._extendedProperties != null ? clone._extendedProperties.Clone() : null;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="ExchangeUser"/> class.
            /// </summary>
            /// <param name="uniqueID">       1 - Unique identifier bound to this user</param>
            /// <param name="username">      2 - The username, if present, used to log in.</param>
            /// <param name="name">          4 - Either the real name, if present, or the primary SMTP address - this is used for display purpose primarily.</param>
            /// <param name="primarySMTPAddress">8 - Primary SMTP address of the user.</param>
            /// <param name="secondarySMTPAddresses">16 - The secondary SMTP addresses.</param>
            /// <param name="usergroupID">   32 - Unique Identifier bound to the "user group" chosen for this user.</param>
            /// <param name="userState">     64 - Indicates whether the user has PellaLor turned on or off.</param>
            /// <param name="userType">      128 - The type of directory entry the user resides in.</param>
            /// <param name="policyGUID">    256 - Unique identifier bound to the policy used by this user.</param>
            /// <param name="userConfigurationPolicyGUID">     512 - Unique identifier bound to the user configuration policy applied to this user</param>
            /// <param name="languageID">    1024 - Language Identifier ( Microsoft locale identifier - LINDIDs )</param>
            /// <param name="securityType">  2048 - Indicates the way the user's identity was verified when added/updated in the user directory</param>
            /// <param name="adsPath">       2048 - The ADsPath to the active directory object represented by this Exchange user</param>
            /// <param name="legacyExchangeDN">     4096 - The legacy exchange DN.</param>
            /// <param name="exchangeHomeServerName">8192 - The home server of this exchange user.</param>
            /// <param name="hiddenFromAddressBook">16384 - Is the user hidden from address book? (Exchange2000/2003)</param>
            /// <param name="SID">                  32768 - the unique security identifier bound to this exchange user.</param>
            public ExchangeUser(Guid               uniqueID,
                                string             username,
                                string             name,
                                string             primarySMTPAddress,
                                string[]           secondarySMTPAddresses,
                                Guid               usergroupID,
                                UserStateEnum      userState,
                                UserTypeEnum       userType,
                                Guid               policyGUID,
                                Guid               userConfigurationPolicyGUID,
                                int                languageID,
                                SecurityTypeEnum   securityType,
                                string             adsPath,
                                string             legacyExchangeDN,
                                string             exchangeHomeServerName,
                                bool               hiddenFromAddressBook,
                                string             SID)
            {
                Populate(uniqueID, username, name, primarySMTPAddress, secondarySMTPAddresses, usergroupID, userState, userType,
                         policyGUID, userConfigurationPolicyGUID, languageID, securityType, adsPath, legacyExchangeDN, exchangeHomeServerName,
                         hiddenFromAddressBook, SID);
            }

            /// <summary>
            /// Populate variables in a <see cref="IUser"/> object.
            /// </summary>
            /// <param name="uniqueID">       1 - Unique identifier bound to this user</param>
            /// <param name="username">      2 - The username, if present, used to log in.</param>
            /// <param name="name">          4 - Either the real name, if present, or the primary SMTP address - this is used for display purpose primarily.</param>
            /// <param name="primarySMTPAddress">8 - Primary SMTP address of the user.</param>
            /// <param name="secondarySMTPAddresses">16 - The secondary SMTP addresses.</param>
            /// <param name="usergroupID">   32 - Unique Identifier bound to the "user group" chosen for this user.</param>
            /// <param name="userState">     64 - Indicates whether the user has PellaLor turned on or off.</param>
            /// <param name="userType">      128 - The type of directory entry the user resides in.</param>
            /// <param name="policyGUID">    256 - Unique identifier bound to the policy used by this user.</param>
            /// <param name="userConfigurationPolicyGUID">     512 - Unique identifier bound to the user configuration policy applied to this user</param>
            /// <param name="languageID">    1024 - Language Identifier ( Microsoft locale identifier - LINDIDs )</param>
            /// <param name="securityType">  2048 - Indicates the way the user's identity was verified when added/updated in the user directory</param>
            /// <param name="adsPath">       2048 - The ADsPath to the active directory object represented by this Exchange user</param>
            /// <param name="legacyExchangeDN">     4096 - The legacy exchange DN.</param>
            /// <param name="exchangeHomeServerName">8192 - The home server of this exchange user.</param>
            /// <param name="hiddenFromAddressBook">16384 - Is the user hidden from address book? (Exchange2000/2003)</param>
            /// <param name="SID">                  32768 - the unique security identifier bound to this exchange user.</param>
            public void Populate(Guid               uniqueID,
                                 string             username,
                                 string             name,
                                 string             primarySMTPAddress,
                                 string[]           secondarySMTPAddresses,
                                 Guid               usergroupID,
                                 UserStateEnum      userState,
                                 UserTypeEnum       userType,
                                 Guid               policyGUID,
                                 Guid               userConfigurationPolicyGUID,
                                 int                languageID,
                                 SecurityTypeEnum   securityType,
                                 string             adsPath,
                                 string             legacyExchangeDN,
                                 string             exchangeHomeServerName,
                                 bool               hiddenFromAddressBook,
                                 string             SID)
            { 
                // Populate overwrites every identity field but leaves the distinguished name and
                // extended properties untouched, so calling it on an existing user keeps those two
                // values.
                _uniqueID = uniqueID;
                _username = username;
                _name     = name;
                _primarySMTPAddress = primarySMTPAddress;
                _secondarySMTPAddresses = secondarySMTPAddresses;
                _usergroupID = usergroupID;
                _userState = userState;
                _userType = userType;
                _policyGUID = policyGUID;
                _userConfigurationPolicyGUID = userConfigurationPolicyGUID;
                _languageID               = languageID;
                _securityType             = securityType;
                _adsPath                  = adsPath;
                _legacyExchangeDN         = legacyExchangeDN;
                _exchangeHomeServerName   = exchangeHomeServerName;
                _hiddenFromAddressBook    = hiddenFromAddressBook;
                _sid                      = SID;
            }

            #region Serialization

            /// <summary>
            /// Runtime serialization constructor required by the Serializable attribute; all state
            /// is restored by the base class.
            /// </summary>
            private ExchangeUser(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
            }

            /// <summary>
            /// Deserializes the data from the object.
            /// </summary>
            /// <param name="reader">The data.</param>
            /// <param name="version">The version of the serialized data.</param>
            public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, UInt32 version)
            {
                // Only data written with the current VERSION is read; any other version leaves
                // every field at its prior value, so a stream from another layout produces a user
                // with constructor defaults instead of failing.
                if (version == VERSION)
                {
                    // Fields are read in exactly the order SerializeObjectDataCallback writes
                    // them; moving, adding or removing a read without the matching write shifts
                    // every later field, and a layout change should go with a new VERSION.
                    _uniqueID                    = reader.ReadGuid(Guid.Empty);
                    _adsPath                     = reader.ReadString(String.Empty);
                    _username                    = reader.ReadString(String.Empty);
                    _name                        = reader.ReadString(String.Empty);
                    // The byte defaults apply when the reader has no stored value; for example an
                    // absent state byte yields FilterDisabled, and the language falls back to
                    // 2057.
                    _userState                   = (UserStateEnum)reader.ReadByte((Byte)UserStateEnum.FilterDisabled);
                    _userType                    = (UserTypeEnum)reader.ReadByte((Byte)UserTypeEnum.User);
                    _securityType                = (SecurityTypeEnum)reader.ReadByte((Byte)SecurityTypeEnum.User);
                    _usergroupID                 = reader.ReadGuid(Guid.Empty);
                    _policyGUID                  = reader.ReadGuid(Guid.Empty);
                    _userConfigurationPolicyGUID = reader.ReadGuid(Guid.Empty);
                    _languageID                  = reader.ReadInt32(2057);
                    _primarySMTPAddress          = reader.ReadString(String.Empty);

                    // The count is written first so the loop below knows how many strings follow;
                    // a negative count from damaged data makes the array allocation throw, and
                    // zero yields an empty array rather than null.
                    Int32 len                    = reader.ReadInt32(0);
                    _secondarySMTPAddresses      = new String [len];

                    for (int i = 0; i != len; i++)
                    {
                        _secondarySMTPAddresses[i]= reader.ReadString(String.Empty);
                    }

                    // The distinguished name is stored in the binary form even though Populate
                    // never sets it; it reaches an instance only through this read or the copy
                    // constructor.
                    _distinguishedName       = reader.ReadString(String.Empty);
                    _legacyExchangeDN        = reader.ReadString(String.Empty);
                    _exchangeHomeServerName  = reader.ReadString(String.Empty);
                    _hiddenFromAddressBook   = reader.ReadBoolean(false);
                    _sid                     = reader.ReadString(String.Empty);
                    // The "as" cast yields null when the stored object is not an
                    // IExchangeUserExtendedProperties, so callers must handle a null
                    // ExtendedProperties.
                    _extendedProperties      = reader.ReadObject(null) as IExchangeUserExtendedProperties;

                }
            }

            /// <summary>
            /// Serializes the data from the object.
            /// </summary>
            /// <param name="writer">The data.</param>
            public override void SerializeObjectDataCallback(SerializationWriter writer)
            {
                // Each write here pairs with a read in DeserializeObjectDataCallback in the same
                // position, so the two methods must change together.
                writer.Write(_uniqueID);
                writer.Write(_adsPath);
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

                // A null secondary address array throws here; Populate and the JSON reader are the
                // paths that fill it, and only the JSON reader replaces null with an empty array.
                Int32 len = _secondarySMTPAddresses.Length;
                writer.Write(len);

                for (int i=0; i!=len; i++)
                {
                    writer.Write(_secondarySMTPAddresses[i]);
                }

                writer.Write(_distinguishedName);
                writer.Write(_legacyExchangeDN);
                writer.Write(_exchangeHomeServerName);
                writer.Write(_hiddenFromAddressBook);
                writer.Write(_sid);
                // The extended properties go last as a nested object and may be null; the read
                // side casts back and gets null for a missing or foreign type.
                writer.WriteObject(_extendedProperties);
            }

            public override uint Version
            {
                get { return VERSION; }
            }

            #endregion

            #region Json Serialization

            /// <summary>
            /// An Object Serializer for <see cref="PellaLor.Common.IO.Serialization.JSON"/>
            /// </summary>
            public override void JsonSerialize(JsonWriter writer)
            {
                // The JSON form carries only the shared user fields; the ADsPath, legacy DN, home
                // server, hidden flag, SID, distinguished name and extended properties are never
                // written, so a JSON round trip loses them.
                writer.Serialize(
                    writer.CreateAttributeSerializer("UniqueID", this._uniqueID, true),
                    writer.CreateAttributeSerializer("Name", this._name, true),
                    writer.CreateAttributeSerializer("Username", this._username, true),
                    writer.CreateAttributeSerializer("PrimarySMTPAddress", this._primarySMTPAddress, true),
                    writer.CreateAttributeSerializer("SecondarySMTPAddresses", this._secondarySMTPAddresses, true),
                    writer.CreateAttributeSerializer("UsergroupID", this._usergroupID, true),
                    writer.CreateAttributeSerializer<int>("UserState", (int)this._userState, true),
                    writer.CreateAttributeSerializer<int>("UserType", (int)this._userType, true),
                    writer.CreateAttributeSerializer("PolicyGuid", this._policyGUID, true),
                    writer.CreateAttributeSerializer("UserConfigurationPolicyGUID", this._userConfigurationPolicyGUID, true),
                    writer.CreateAttributeSerializer<int>("LanguageID", this._languageID, true),
                    writer.CreateAttributeSerializer<int>("SecurityType", (int)this._securityType, true)
                    );
            }

            /// <summary>
            /// An Object Deserializer for <see cref="PellaLor.Common.IO.Serialization.JSON"/>
            /// </summary>
            public override void JsonDeserialize(JsonReader reader)
            {
                // The JSON key for the configuration policy here ends in "Guid" while
                // JsonSerialize writes "GUID"; the keys must agree for the value to be read back.
                reader.Deserialize(
                    reader.CreateAttributeDeserializer("UniqueID", delegate(Guid v) { _uniqueID = v; }, Guid.Empty, true),
                    reader.CreateAttributeDeserializer("Name", delegate(string v) { _name = v; }, null, true),
                    reader.CreateAttributeDeserializer("Username", delegate(string v) { _username = v; }, null, true),
                    reader.CreateAttributeDeserializer("PrimarySMTPAddress", delegate(string v) { _primarySMTPAddress = v; }, null, true),
                    reader.CreateAttributeDeserializer("SecondarySMTPAddresses", delegate(string[] v) { _secondarySMTPAddresses = v; }, null, true),
                    reader.CreateAttributeDeserializer("UsergroupID", delegate(Guid v) { _usergroupID = v; }, Guid.Empty, true),
                    reader.CreateAttributeDeserializer("UserState", delegate(byte v) { _userState = (UserStateEnum)v; }, (byte)UserStateEnum.FilterDisabled, true),
                    reader.CreateAttributeDeserializer("UserType", delegate(byte v) { _userType = (UserTypeEnum)v; }, (byte)0, true),
                    reader.CreateAttributeDeserializer("PolicyGuid", delegate(Guid v) { _policyGUID = v; }, Guid.Empty, true),
                    reader.CreateAttributeDeserializer("UserConfigurationPolicyGuid", delegate(Guid v) { _userConfigurationPolicyGUID = v; }, Guid.Empty, true),
                    reader.CreateAttributeDeserializer("LanguageID", delegate(int v) { _languageID = v; }, Int32.MinValue, true),
                    reader.CreateAttributeDeserializer("SecurityType", delegate(byte v) { _securityType = (SecurityTypeEnum)v; }, (byte)1, true)
                    );

                if (_primarySMTPAddress != null)
                    _primarySMTPAddress = _primarySMTPAddress.Trim().ToLowerInvariant();

                if (_secondarySMTPAddresses != null)
                {
                    // Each element is trimmed without a null check, so a JSON array holding a null
                    // entry throws here.
                    for (int i = 0, len = _secondarySMTPAddresses.Length; i != len; i++)
                        _secondarySMTPAddresses[i] = _secondarySMTPAddresses[i].Trim().ToLowerInvariant();
                }
                else
                {
                    // A missing address list becomes an empty array, which keeps
                    // SerializeObjectDataCallback from failing on the length read.
                    _secondarySMTPAddresses = new string[0];
                }

                // Names keep their case and are only trimmed; null and empty values are left as
                // they are.
                if (!String.IsNullOrEmpty(_name))
                    _name = _name.Trim();

                if (!String.IsNullOrEmpty(_username))
                    _username = _username.Trim();
            }

            #endregion

            #region Method

            /// <summary>
            /// Save to store. Can throw exception if MaxNumUsers would be exceeded.
            /// </summary>
            public override void SaveToStore()
            {
                // Saving goes through the shared directory store, which may throw when the
                // licensed user count would be exceeded.
                EnterpriseBaseUserDirectory<IExchangeUser>.SaveUserToStore(this);
            }

            /// <summary>
            /// Save to the store. Supports the option of reloading of UserCache instance after the operation has been carried out.
            /// </summary>
            /// <param name="reloadUserCache">When set to true the <see cref="BaseUserDirectory{T}.Instance"/> property holds the latest information.</param>
            public override void SaveToStore(bool reloadUserCache)
            {
                EnterpriseBaseUserDirectory<IExchangeUser>.SaveUserToStore(this, reloadUserCache);
            }

            /// <summary>
            /// Delete from the store, set the delete flag to true or alternatively set value in other manners.
            /// </summary>
            public override void DeleteFromStore()
            {
                // Deletion is keyed only by UniqueID, so the other fields of this instance play no
                // part.
                EnterpriseBaseUserDirectory<IExchangeUser>.DeleteUserFromStore(this.UniqueID);
            }

            /// <summary>
            /// Sets the update flag.
            /// </summary>
            public override void SetUpdateFlag()
            {
            }

            /// <summary>
            /// Sets the delete flag.
            /// </summary>
            public override void SetDeleteFlag()
            {
            }

            #endregion

            /// <summary>
            /// Gets the type of the update. Only used for service communications and the <see cref="Solution"/>
            /// </summary>
            /// <value>The type of the update.</value>
            public override SolutionUserUpdateTypeEnum UpdateType
            {
                get { return SolutionUserUpdateTypeEnum.None; }
            }

            /// <summary>
            /// The legacy exchange DN bound to this user.
            /// </summary>
            /// <value>The legacy exchange DN.</value>
            public String LegacyExchangeDN
            {
                get
                {
                    return _legacyExchangeDN;
                }
            }

            /// <summary>
            /// The exchange home server name bound to this user.
            /// </summary>
            /// <value>The exchange home server name.</value>
            public String ExchangeHomeServerName
            {
                get
                {
                    return _exchangeHomeServerName;
                }
            }

            /// <summary>
            /// <b>true</b> if [hidden from address book]; otherwise, <b>false</b>.
            /// </summary>
            /// <value><c>true</c> if [hidden from address book]; otherwise, <c>false</c>.</value>
            public bool HiddenFromAddressBook
            {
                get { return _hiddenFromAddressBook; }
            }

            /// <summary>
            /// The ads path to the active directory object represented by this user object.
            /// </summary>
            /// <value>The ads path.</value>
            public String AdsPath
            {
                get { return _adsPath; }
            }

            /// <summary>
            /// The SID of the user.
            /// </summary>
            public string Sid
            {
                get { return _sid; }
            }

            public IExchangeUserExtendedProperties ExtendedProperties
            {
                get
                {
                    return _extendedProperties;
                }
                set
                {
                    _extendedProperties = value;
                }
            }

            /// <summary>
            /// The hash depends only on the unique identifier, so two users with the same
            /// identifier hash alike whatever their other fields hold; changing the identifier
            /// while the user is a key in a hashed collection loses it.
            /// </summary>
            public override int GetHashCode()
            {
                return _uniqueID.GetHashCode();
            }

            public override string ToString()
            {
            
                string _userStateString = "";

                // FilterDisabled is compared as a whole value, while the other states are tested
                // as flags and joined with " & ", for example "FilterEnabled & AntivirusEnabled";
                // any other flag set alone gives an empty state text.
                if (_userState == UserStateEnum.FilterDisabled)
                {
                    _userStateString = "FilterDisabled";
                }
                else
                {
                    if ((_userState & UserStateEnum.FilterEnabled) == UserStateEnum.FilterEnabled)
                        _userStateString += "FilterEnabled";

                    if ((_userState & UserStateEnum.MonitorAntivirusEvents) == UserStateEnum.MonitorAntivirusEvents)
                    {
                        if (_userStateString.Length != 0)
                            _userStateString += " & ";
                        _userStateString += "AntivirusEnabled";
                    }
                }

                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(1024);

                stringBuilder.AppendFormat("UniqueID={0}, Username={1} ; UserType={2} ; UserState={3} ; UserGroupID={4} ; ADSPath={5} ; LegacyExchangeDN={6} ; ExchangeHomeServer={7} ; HiddenFromAddressBook={8} ; SID={9} ; {10}",
                                           _uniqueID.ToString(),
                                           _username,
                                           Enum.GetName(typeof (UserTypeEnum), _userType),
                                           _userStateString,
                                           _usergroupID,
                                           _adsPath,
                                           _legacyExchangeDN,
                                           _exchangeHomeServerName,
                                           _hiddenFromAddressBook,
                                           _sid,
                                           _extendedProperties != null ? _extendedProperties.ToString() : "ExtendedProperties=[NULL]");

                // Null and empty addresses are told apart in the output as "[NULL]" and "[EMPTY]",
                // since both look blank when printed.
                stringBuilder.AppendFormat(" ; PrimarySMTP={0}", _primarySMTPAddress == null ? "[NULL]" : String.IsNullOrEmpty(_primarySMTPAddress) ? "[EMPTY]" : _primarySMTPAddress);

                if (_secondarySMTPAddresses != null)
                {
                    int slen = _secondarySMTPAddresses.Length;

                    // An empty secondary list is reported as "[length=0]" and a null one as
                    // "NULL", so the summary shows which of the two the user holds.
                    if (slen != 0)
                    {
                        for (int i = 0; i != slen; i++)
                        {
                            stringBuilder.AppendFormat(" ; SecondarySMTP_{0}={1}", i, _secondarySMTPAddresses[i] == null ? "[NULL]" : String.IsNullOrEmpty(_secondarySMTPAddresses[i]) ? "[EMPTY]" : _secondarySMTPAddresses[i]);
                        }
                    }
                    else
                    {
                        stringBuilder.Append(" ; SecondarySMTP=[length=0]");
                    }
                }
                else
                {
                    stringBuilder.Append(" ; SecondarySMTP=NULL");
                }

                return stringBuilder.ToString();
            }

            public override IPluginUser Clone()
            {
                // The copy constructor gives the clone its own extended properties object; the
                // base class copies the shared fields.
                return new ExchangeUser(this);
            }
        }
    }
}
