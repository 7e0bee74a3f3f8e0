/*
 * Abstract base for directory users. It holds identity, login name, display name and SMTP
 * addresses, plus the type, state, security level, usergroup, policies and language, mostly with
 * defaults. Identity, naming and addresses are read-only here, while state, security, group,
 * policies and language can be set directly. Subclasses supply persistence (save, delete, and the
 * update and delete flags), cloning and JSON serialization. The protected copy constructor lets
 * them duplicate every field.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;

namespace PellaLor.Enterprise.UserDirectory
{
    /// <summary>
    /// Generic base implementation for the different user classes
    /// </summary>
    [Serializable]
    public abstract class EnterpriseUser : Settings, IEnterpriseUser
    {
        #region Constants (3) 

        protected const PellaLor.Common.UserDirectory.UserTypeEnum DEFAULT_USERTYPE =
            PellaLor.Common.UserDirectory.UserTypeEnum.User;
        /// <summary>
        /// A single shared zero-length array is the default for every user created without
        /// secondary addresses.
        /// </summary>
        protected static readonly String[] DEFAULT_SECONDARYSMTPADDRESSES = { };
        protected const PellaLor.Common.UserDirectory.UserStateEnum DEFAULT_USERSTATE =
            PellaLor.Common.UserDirectory.UserStateEnum.Open;
        protected const PellaLor.Common.Plugin.v1.UserDirectory.SecurityTypeEnum DEFAULT_SECURITYTYPE =
            PellaLor.Common.Plugin.v1.UserDirectory.SecurityTypeEnum.User;

        #endregion Constants 

        #region Fields (16) 

        protected System.Guid _uniqueID = Guid.Empty;
        protected string _username = String.Empty;
        protected string _name = String.Empty;
        protected string _primarySMTPAddress = String.Empty;
        protected string[] _secondarySMTPAddresses = DEFAULT_SECONDARYSMTPADDRESSES;
        protected PellaLor.Common.UserDirectory.UserTypeEnum _userType = DEFAULT_USERTYPE;
        /// <summary>
        /// Has no initializer, so a new user starts at the enum's zero value.
        /// </summary>
        protected PellaLor.Common.UserDirectory.UserStateEnum _userState;
        protected PellaLor.Common.Plugin.v1.UserDirectory.SecurityTypeEnum _securityType = DEFAULT_SECURITYTYPE;
        protected Guid _usergroupID = Guid.Empty;
        protected Guid _policyGUID = Guid.Empty;
        protected Guid _userConfigurationPolicyGUID = Guid.Empty;
        protected int _languageID = 2057;

        #endregion Fields 

        #region Constructors (4) 

        protected EnterpriseUser()
        {
        }

        /// <summary>
        /// Copies every field of this class from the given user. The secondary address array goes
        /// through CloneableHelper.Clone, and the other fields are plain values or strings assigned
        /// directly. With no explicit base call, the Settings part is built by its parameterless
        /// constructor, not copied.
        /// </summary>
        protected EnterpriseUser(EnterpriseUser clone)
        {
            _uniqueID = clone._uniqueID;

            _username = clone._username;
            _name = clone._name;
            _primarySMTPAddress = clone._primarySMTPAddress;
            _secondarySMTPAddresses = CloneableHelper.Clone(clone._secondarySMTPAddresses);
            _userType = clone._userType;
            _userState = clone._userState;
            _securityType = clone._securityType;
            _usergroupID = clone._usergroupID;
            _policyGUID = clone._policyGUID;
            _userConfigurationPolicyGUID = clone._userConfigurationPolicyGUID;
            _languageID = clone._languageID;
        }

        /// <summary>
        /// Assigns none of this class's fields itself. They keep their initializer values, which C#
        /// sets before base(info, context) runs.
        /// </summary>
        protected EnterpriseUser(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context


            )
            : base(info, context)
        {
            
        }

        #endregion Constructors 


        #region IUser Members

        public string PrimarySMTPAddress
        {
            get { return _primarySMTPAddress; }
        }
        public string[] SecondarySMTPAddresses
        {
            get { return _secondarySMTPAddresses; }
        }

        public System.Guid UniqueID
        {
            get { return _uniqueID; }
        }

        public string Name
        {
            get { return _name; }
        }

        public virtual PellaLor.Common.UserDirectory.UserStateEnum UserState
        {
            get
            {
                return _userState;
            }
            set
            {
                _userState = value;
            }
        }


        /// <summary>
        /// Declared with new, so code holding a Settings reference reaches the base member of the
        /// same name, not this field. The same applies to PolicyGUID, LanguageID and UsergroupID.
        /// </summary>
        public new PellaLor.Common.Plugin.v1.UserDirectory.SecurityTypeEnum SecurityType
        {
            get { return _securityType; }

            set { _securityType = value; }
        }

       


        public new Guid PolicyGUID
        {
            get { return _policyGUID; }
            set { _policyGUID = value; }
        }

        public Guid UserConfigurationPolicyGUID
        {
            get { return _userConfigurationPolicyGUID; }
            set { _userConfigurationPolicyGUID = value; }
        }

        /// <summary>
        /// EnterpriseLanguageID is sent to the client so the UI can adapt to the
        /// users preference.
        /// </summary>
        public new int LanguageID
        {
            get { return _languageID; }
            set { _languageID = value; }
        }

        public new Guid UsergroupID
        {
            get { return _usergroupID; }

            set { _usergroupID = value; }
        }

        #endregion


        #region ISolutionUser Members

        public PellaLor.Common.UserDirectory.UserTypeEnum UserType
        {
            get { return _userType; }
        }


        #endregion

        #region IUser Members

      
        public string Username
        {
            get { return _username; }
        }

        #endregion

        #region PellaLor.Common.Plugin.v1.UserDirectory.IPluginUser Members
        /// <summary>
        /// Users are equal when their UniqueID values match; all other fields are ignored. Two
        /// users that both still have Guid.Empty compare equal, and a null argument throws
        /// NullReferenceException.
        /// </summary>
        public bool Equals(IPluginUser other)
        {
            return (_uniqueID.Equals(other.UniqueID));
        }
        #endregion

        #region ISolutionUser Members

        /// <summary>
        /// SaveToStore(bool) is the overload the database directory calls with false when it stores
        /// a merged user.
        /// </summary>
        public abstract void SaveToStore();
        public abstract void SaveToStore(bool reloadUserCache);
        public abstract void DeleteFromStore();
        public abstract void SetUpdateFlag();
        public abstract void SetDeleteFlag();


        /// <summary>
        /// Read as flags by the directory, which tests it for the Deleted bit.
        /// </summary>
        public abstract SolutionUserUpdateTypeEnum UpdateType { get; }

        #endregion

        #region ICloneable<PluginUser> Members

        /// <summary>
        /// Each subclass returns its own copy, typically built with the copy constructor above.
        /// </summary>
        public abstract IPluginUser Clone();

        #endregion

        #region PellaLor.Common.IO.Serialization.JSON.IJSONSerializableObject Members

        public abstract void JsonSerialize(PellaLor.Common.IO.Serialization.JSON.JsonWriter writer);
        public abstract void JsonDeserialize(PellaLor.Common.IO.Serialization.JSON.JsonReader reader);


        #endregion
    }
}
