using System;
using System.Runtime.Serialization;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;

namespace PellaLor.SMTP.UserDirectory
{
    /// <summary>
    /// Base class of the SMTP edition's users (the database and Active Directory users): the fields every user
    /// has, their serialization, and the pending changes (updated, deleted) that the user directory applies when
    /// the user is saved to the store.
    /// </summary>
    [Serializable]
    public abstract class User : FastSerializableObject, ISMTPUser
    {
        #region Fields

        private Guid _uniqueID;
        private string _username;
        private string _name;
        private string _primarySMTPAddress;
        private string[] _secondarySMTPAddresses = new string[0];
        private Guid _usergroupID;
        private UserStateEnum _userState;
        private UserTypeEnum _userType;
        private Guid _policyGUID;
        private Guid _userConfigurationPolicyGUID;
        private int _languageID;
        private SecurityTypeEnum _securityType;
        private SolutionUserUpdateTypeEnum _updateType = SolutionUserUpdateTypeEnum.None;

        #endregion

        #region Construction

        protected User()
        {
        }

        protected User(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Sets every field of the user; a missing list of secondary addresses is an empty one.
        /// </summary>
        public void Populate(Guid uniqueID, string username, string name, string primarySMTPAddress, string[] secondarySMTPAddresses, Guid usergroupID,
                             UserStateEnum userState, UserTypeEnum userType, Guid policyGUID, Guid userConfigurationPolicyGUID, int languageID, SecurityTypeEnum securityType)
        {
            _uniqueID = uniqueID;
            _username = username;
            _name = name;
            _primarySMTPAddress = primarySMTPAddress;
            _secondarySMTPAddresses = secondarySMTPAddresses ?? new string[0];
            _usergroupID = usergroupID;
            _userState = userState;
            _userType = userType;
            _policyGUID = policyGUID;
            _userConfigurationPolicyGUID = userConfigurationPolicyGUID;
            _languageID = languageID;
            _securityType = securityType;
        }

        #endregion

        #region Serialization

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
            writer.Write(_secondarySMTPAddresses.Length);
            foreach (string address in _secondarySMTPAddresses)
            {
                writer.Write(address);
            }
            writer.Write((int)_updateType);
        }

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
            _secondarySMTPAddresses = new string[reader.ReadInt32()];
            for (int i = 0; i != _secondarySMTPAddresses.Length; ++i)
            {
                _secondarySMTPAddresses[i] = reader.ReadString();
            }
            _updateType = (SolutionUserUpdateTypeEnum)reader.ReadInt32();
        }

        #endregion

        #region Store

        /// <summary>
        /// Hands the user's pending changes to the user directory, which writes them to the store.
        /// </summary>
        public void SaveToStore()
        {
            SaveToStore(true);
        }

        /// <summary>
        /// Hands the user's pending changes to the user directory, which writes them to the store and reloads its
        /// users.
        /// </summary>
        public void SaveToStore(bool reloadUserCache)
        {
            PluginUserList list = new PluginUserList();
            list.Add(this);
            ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.SetUserList(list);
            _updateType = SolutionUserUpdateTypeEnum.None;
        }

        /// <summary>
        /// Deletes the user from the store through the user directory.
        /// </summary>
        public void DeleteFromStore()
        {
            SetDeleteFlag();
            SaveToStore(true);
        }

        public void SetUpdateFlag()
        {
            _updateType |= SolutionUserUpdateTypeEnum.Updated;
        }

        public void SetDeleteFlag()
        {
            _updateType |= SolutionUserUpdateTypeEnum.Deleted;
        }

        #endregion

        #region Properties

        public abstract UserDirectoryTypeEnum UserDirectoryType { get; }

        public SolutionUserUpdateTypeEnum UpdateType
        {
            get { return _updateType; }
        }

        public Guid UniqueID
        {
            get { return _uniqueID; }
        }

        public string Username
        {
            get { return _username; }
            set { _username = value; SetUpdateFlag(); }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; SetUpdateFlag(); }
        }

        public string PrimarySMTPAddress
        {
            get { return _primarySMTPAddress; }
            set { _primarySMTPAddress = value; SetUpdateFlag(); }
        }

        public string[] SecondarySMTPAddresses
        {
            get { return _secondarySMTPAddresses; }
            set { _secondarySMTPAddresses = value ?? new string[0]; SetUpdateFlag(); }
        }

        public Guid UsergroupID
        {
            get { return _usergroupID; }
            set { _usergroupID = value; SetUpdateFlag(); }
        }

        public UserStateEnum UserState
        {
            get { return _userState; }
            set { _userState = value; SetUpdateFlag(); }
        }

        public UserTypeEnum UserType
        {
            get { return _userType; }
            set { _userType = value; SetUpdateFlag(); }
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

        #endregion

        #region Object implementation

        public abstract IPluginUser Clone();

        public bool Equals(IPluginUser other)
        {
            return other != null && UniqueID.Equals(other.UniqueID);
        }

        public override int GetHashCode()
        {
            return _uniqueID.GetHashCode();
        }

        #endregion
    }
}
