using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;

namespace PellaLor.SMTP.UserDirectory
{
    /// <summary>
    /// Represents a user.
    /// </summary>
    [Serializable()]
    public sealed class ActiveDirectoryUser : User, IActiveDirectoryUser
    {
        #region Fields

        private const string DEFAULT_ADS_PATH = null;
        private string _adsPath;

        #endregion

        #region Methods

        /// <summary>
        /// Standard constructor.
        /// </summary>
        /// <param name="uniqueID">The unique ID.</param>
        /// <param name="username">The username.</param>
        /// <param name="name">The unique user name.</param>
        /// <param name="primarySMTPAddress">The primary SMTP address.</param>
        /// <param name="secondarySMTPAddresses">The secondary SMTP addresses.</param>
        /// <param name="usergroupID">The ID of the usergroup the user belongs to.</param>
        /// <param name="userState">The state of the user.</param>
        /// <param name="userType">The user type.</param>
        /// <param name="policyGUID">The user's policy ID.</param>
        /// <param name="userConfigurationPolicyGUID">The user's configuration policy ID.</param>
        /// <param name="languageID">The user's language.</param>
        /// <param name="securityType">The security type</param>
        /// <param name="adsPath">The Ads path</param>
        public ActiveDirectoryUser(Guid uniqueID, String username, String name, String primarySMTPAddress, String[] secondarySMTPAddresses, Guid usergroupID, UserStateEnum userState, UserTypeEnum userType, Guid policyGUID, Guid userConfigurationPolicyGUID, Int32 languageID, SecurityTypeEnum securityType, String adsPath)
        {
            // The base Populate has no AD path, so it is stored separately afterwards; null is
            // kept as given.
            Populate(uniqueID, username, name, primarySMTPAddress, secondarySMTPAddresses, usergroupID, userState, userType, policyGUID, userConfigurationPolicyGUID, languageID, securityType);
            this._adsPath              = adsPath;
        }

        /// <summary>
        /// Serializable constructor.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The serialization context.</param>
        internal ActiveDirectoryUser(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// An empty user, which the store fills (Populate) when it reads the user.
        /// </summary>
        public ActiveDirectoryUser()
        {
        }

        /// <summary>Populates all the properties from the fields given</summary>
        public void Populate(Guid uniqueID, String primarySMTPAddress, String[] secondarySMTPAddresses, Guid usergroupID, UserStateEnum userState, UserTypeEnum userType, Guid policyGUID, Guid userConfigurationPolicyGUID, Int32 languageID, SecurityTypeEnum securityType)
        {
            // Username and name are both filled with "[Unknown]"; the AD path is left as it was.
            this.Populate(uniqueID, "[Unknown]", "[Unknown]", primarySMTPAddress, secondarySMTPAddresses, usergroupID, userState, userType, policyGUID, userConfigurationPolicyGUID, languageID, securityType);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The directory type
        /// </summary>
        public override UserDirectoryTypeEnum UserDirectoryType
        {
            get { return UserDirectoryTypeEnum.ActiveDirectory; }
        }

        /// <summary>
        /// Gets the AD path the users was found in.
        /// </summary>
        public String AdsPath
        {
            get { return this._adsPath; }
        }

        #endregion

        #region ISerializable: Methods

        /// <summary>
        /// Deserializes the data into this object.
        /// </summary>
        /// <param name="reader">The reader containing the serialized data.</param>
        public override void DeserializeObjectData(SerializationReader reader)
        {
            // The read order must mirror SerializeObjectData: base data first, then the AD path.
            // Changing either side alone breaks reading of already serialized users.
            base.DeserializeObjectData(reader);

            this._adsPath = reader.ReadString();
        }

        /// <summary>
        /// Serializes the data in this object into the writer.
        /// </summary>
        /// <param name="writer">The serializer.</param>
        public override void SerializeObjectData(SerializationWriter writer)
        {
            base.SerializeObjectData(writer);

            // Written after the base data so DeserializeObjectData reads it back last.
            writer.Write(this._adsPath);
        }

        #endregion

        #region ICloneable<IPluginUser>: Methods

        /// <summary>
        /// Clones the object.
        /// </summary>
        public override IPluginUser Clone()
        {
            Guid uniqueID               = this.UniqueID;
            String username             = this.Username;
            String name                 = this.Name;
            String primarySMTPAddress   = this.PrimarySMTPAddress;

            // A new array is made so the clone and the original never share one; editing one
            // user's secondary addresses leaves the other intact. A null array throws here.
            String[] secondarySMTPAddresses = new String[this.SecondarySMTPAddresses.Length];
            Array.Copy(this.SecondarySMTPAddresses, secondarySMTPAddresses, secondarySMTPAddresses.Length);

            Guid usergroupID            = this.UsergroupID;
            UserStateEnum userState     = this.UserState;
            UserTypeEnum userType       = this.UserType;
            Guid policyGUID             = this.PolicyGUID;
            Guid userConfigurationPolicyGUID = this.UserConfigurationPolicyGUID;

            Int32 languageID            = this.LanguageID;
            SecurityTypeEnum securityType = this.SecurityType;
            string adsPath    = this.AdsPath;

            // Built through the public constructor, so every field, including the AD path, is
            // passed in one place; a field added later must be passed here too.
            return new ActiveDirectoryUser(uniqueID, username, name, primarySMTPAddress, secondarySMTPAddresses, usergroupID, userState, userType, policyGUID, userConfigurationPolicyGUID, languageID, securityType, adsPath);
        }

        #endregion
    }
}
