using System;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.MailGateway.UserDirectory.DatabaseDirectory
{
    /// <summary>
    ///     Holds data for a MailGateway database user.
    /// </summary>
    /// <remarks>
    ///     <see cref="MailGatewayDatabaseUserDirectory"/>
    /// </remarks>
    [Serializable]
    public sealed class MailGatewayDatabaseUser : MailGatewayUser, IMailGatewayDatabaseUser
    {
        #region Constructor and Destructor

        #region MailGatewayDatabaseUser()
        /// <summary>
        ///     Instantiates a new instance of this class.
        /// </summary>
        public MailGatewayDatabaseUser() { }
        #endregion


        #region MailGatewayDatabaseUser(Guid uniqueID, string username, string name, string password, string primarySMTPAddress, string[] secondarySMTPAddresses, Guid usergroupID, UserStateEnum userState, UserTypeEnum userType, Guid policyGUID, Guid userConfigurationPolicyGUID, int languageID, SecurityTypeEnum securityType)
        /// <summary>
        ///     Instantiates a new instance of this class.
        /// </summary>
        /// <param name="uniqueID"><see cref="Common.Plugin.v1.UserDirectory.IPluginUserDirectoryEntity.UniqueID"/></param>
        /// <param name="username"><see cref="Enterprise.UserDirectory.DatabaseDirectory.IEnterpriseDatabaseUser.Username"/></param>
        /// <param name="name"><see cref="Common.Plugin.v1.UserDirectory.IPluginUser.Name"/></param>
        /// <param name="password"><see cref="Enterprise.UserDirectory.DatabaseDirectory.IEnterpriseDatabaseUser.Password"/></param>
        /// <param name="primarySMTPAddress"><see cref="Common.Plugin.v1.UserDirectory.IPluginUser.PrimarySMTPAddress"/></param>
        /// <param name="secondarySMTPAddresses"><see cref="Common.Plugin.v1.UserDirectory.IPluginUser.SecondarySMTPAddresses"/></param>
        /// <param name="usergroupID"><see cref="Common.Plugin.v1.UserDirectory.IPluginUser.UsergroupID"/></param>
        /// <param name="userState"><see cref="Common.Plugin.v1.UserDirectory.IPluginUser.UserState"/></param>
        /// <param name="userType"><see cref="Common.Plugin.v1.UserDirectory.IPluginUser.UserType"/></param>
        /// <param name="policyGUID"><see cref="Common.Plugin.v1.UserDirectory.IPluginUser.PellaLorRulePolicyGUID"/></param>
        /// <param name="userConfigurationPolicyGUID"><see cref="Common.Plugin.v1.UserDirectory.IPluginUser.PellaLorUserConfigurationPolicyGUID"/></param>
        /// <param name="languageID"><see cref="Common.Plugin.v1.UserDirectory.IPluginUser.LanguageID"/></param>
        /// <param name="securityType"><see cref="Common.Plugin.v1.UserDirectory.IPluginUser.SecurityType"/></param>
        public MailGatewayDatabaseUser(Guid uniqueID, string username, string name, string password, string primarySMTPAddress, string[] secondarySMTPAddresses, Guid usergroupID, Common.UserDirectory.UserStateEnum userState, Common.UserDirectory.UserTypeEnum userType, Guid policyGUID, Guid userConfigurationPolicyGUID, int languageID, Common.Plugin.v1.UserDirectory.SecurityTypeEnum securityType)
        {
            // All fields are set through Populate, and Clone also builds its copy through this
            // constructor, so a field added to Populate reaches both.
            this.Populate(uniqueID, username, name, password, primarySMTPAddress, secondarySMTPAddresses, usergroupID, userState, userType, policyGUID, userConfigurationPolicyGUID, languageID, securityType);
        }
        #endregion


        #region MailGatewayDatabaseUser(SerializationInfo info, StreamingContext context)
        /// <summary>
        ///     Deserialization constructor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        private MailGatewayDatabaseUser(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
        #endregion

        #endregion


        #region Methods

        #region Populate
        /// <summary>
        ///     Populates this class.
        /// </summary>
        /// <param name="uniqueID"><see cref="Common.Plugin.v1.UserDirectory.IPluginUserDirectoryEntity.UniqueID"/></param>
        /// <param name="username"><see cref="Enterprise.UserDirectory.DatabaseDirectory.IEnterpriseDatabaseUser.Username"/></param>
        /// <param name="name"><see cref="Common.Plugin.v1.UserDirectory.IPluginUser.Name"/></param>
        /// <param name="password"><see cref="Enterprise.UserDirectory.DatabaseDirectory.IEnterpriseDatabaseUser.Password"/></param>
        /// <param name="primarySMTPAddress"><see cref="Common.Plugin.v1.UserDirectory.IPluginUser.PrimarySMTPAddress"/></param>
        /// <param name="secondarySMTPAddresses"><see cref="Common.Plugin.v1.UserDirectory.IPluginUser.SecondarySMTPAddresses"/></param>
        /// <param name="usergroupID"><see cref="Common.Plugin.v1.UserDirectory.IPluginUser.UsergroupID"/></param>
        /// <param name="userState"><see cref="Common.Plugin.v1.UserDirectory.IPluginUser.UserState"/></param>
        /// <param name="userType"><see cref="Common.Plugin.v1.UserDirectory.IPluginUser.UserType"/></param>
        /// <param name="policyGUID"><see cref="Common.Plugin.v1.UserDirectory.IPluginUser.PellaLorRulePolicyGUID"/></param>
        /// <param name="userConfigurationPolicyGUID"><see cref="Common.Plugin.v1.UserDirectory.IPluginUser.PellaLorUserConfigurationPolicyGUID"/></param>
        /// <param name="languageID"><see cref="Common.Plugin.v1.UserDirectory.IPluginUser.LanguageID"/></param>
        /// <param name="securityType"><see cref="Common.Plugin.v1.UserDirectory.IPluginUser.SecurityType"/></param>
        public void Populate(Guid uniqueID, string username, string name, string password, string primarySMTPAddress, string[] secondarySMTPAddresses, Guid usergroupID, Common.UserDirectory.UserStateEnum userState, Common.UserDirectory.UserTypeEnum userType, Guid policyGUID, Guid userConfigurationPolicyGUID, int languageID, Common.Plugin.v1.UserDirectory.SecurityTypeEnum securityType)
        {
            // The base overload sets every field except the password. The password goes to the
            // field, not the Password property, so the password setter's SetUpdateFlag is not
            // called for it.
            this.Populate(uniqueID, username, name, primarySMTPAddress, secondarySMTPAddresses, usergroupID, userState, userType, policyGUID, userConfigurationPolicyGUID, languageID, securityType);
            this._password = password;
        }
        #endregion


        #region DeserializeObjectData
        /// <summary>
        ///     Deserialization logic.
        /// </summary>
        /// <param name="reader"></param>
        public override void DeserializeObjectData(Common.IO.Serialization.SerializationReader reader)
        {
            // Base data must be read first and the password last, mirroring SerializeObjectData.
            // Changing either order makes stored users unreadable.
            base.DeserializeObjectData(reader);
            this._password = reader.ReadString();
        }
        #endregion

        #region SerializeObjectData
        /// <summary>
        ///     Serialization logic.
        /// </summary>
        /// <param name="writer"></param>
        public override void SerializeObjectData(Common.IO.Serialization.SerializationWriter writer)
        {
            // The password is written after all base data, and DeserializeObjectData reads it in
            // the same position.
            base.SerializeObjectData(writer);
            writer.Write(this._password);
        }
        #endregion


        #region JsonDeserialize
        /// <summary>
        ///     Deserializes from JSON.
        /// </summary>
        /// <param name="reader"><see cref="Common.IO.Serialization.JSON.JsonReader"/></param>
        public override void JsonDeserialize(Common.IO.Serialization.JSON.JsonReader reader)
        {
            base.JsonDeserialize(reader);

            // Leading and trailing whitespace is removed from a password read from JSON. Null or
            // empty values are left as they are.
            if (!string.IsNullOrEmpty(this._password))
            {
                this._password = this._password.Trim();
            }
        }
        #endregion


        #region GetCustomJsonAttributeDeserializers
        /// <summary>
        ///     Retrieves custom <see cref="Common.IO.Serialization.JSON.JsonAttributeDeserializer"/>s.
        /// </summary>
        /// <param name="reader"><see cref="Common.IO.Serialization.JSON.JsonReader"/></param>
        /// <returns><see cref="Common.IO.Serialization.JSON.JsonAttributeDeserializer"/>s</returns>
        protected override Common.IO.Serialization.JSON.JsonAttributeDeserializer[] GetCustomJsonAttributeDeserializers(Common.IO.Serialization.JSON.JsonReader reader)
        {
            // The JSON value goes straight into the field, so reading it does not call
            // SetUpdateFlag.
            return new Common.IO.Serialization.JSON.JsonAttributeDeserializer[]
            {
                reader.CreateAttributeDeserializer("Password", delegate(string v) { this._password = v; })
            };
        }
        #endregion

        #region GetCustomJsonAttributeSerializers
        /// <summary>
        ///     Retrieves custom <see cref="Common.IO.Serialization.JSON.JsonAttributeSerializer"/>s.
        /// </summary>
        /// <param name="writer"><see cref="Common.IO.Serialization.JSON.JsonWriter"/></param>
        /// <returns><see cref="Common.IO.Serialization.JSON.JsonAttributeSerializer"/>s</returns>
        protected override Common.IO.Serialization.JSON.JsonAttributeSerializer[] GetCustomJsonAttributeSerializers(Common.IO.Serialization.JSON.JsonWriter writer)
        {
            return new Common.IO.Serialization.JSON.JsonAttributeSerializer[]
            {
                // Include Password only if it isn't a web serialization.
                writer.CreateAttributeSerializer("Password", this._password, !writer.IsWebSerialization())
            };
        }
        #endregion


        #region Clone
        /// <summary>
        ///     Clones the IPluginUser.
        /// </summary>
        /// <returns></returns>
        public override Common.Plugin.v1.UserDirectory.IPluginUser Clone()
        {
            Guid uniqueID = this.UniqueID;
            string username = this.Username;
            string name = this.Name;
            string password = this.Password;
            string primarySMTPAddress = this.PrimarySMTPAddress;
            // The address array is copied so the clone and this user do not share one array. A
            // null SecondarySMTPAddresses throws here.
            string[] secondarySMTPAddresses = new string[this.SecondarySMTPAddresses.Length];
            Array.Copy(this.SecondarySMTPAddresses, secondarySMTPAddresses, secondarySMTPAddresses.Length);
            Guid usergroupID = this.UsergroupID;
            Common.UserDirectory.UserStateEnum userState = this.UserState;
            Common.UserDirectory.UserTypeEnum userType = this.UserType;
            Guid policyGUID = this.PolicyGUID;
            Guid userConfigurationPolicyGUID = this.UserConfigurationPolicyGUID;
            int languageID = this.LanguageID;
            Common.Plugin.v1.UserDirectory.SecurityTypeEnum securityType = this.SecurityType;

            return (new MailGatewayDatabaseUser(uniqueID, username, name, password, primarySMTPAddress, secondarySMTPAddresses, usergroupID, userState, userType, policyGUID, userConfigurationPolicyGUID, languageID, securityType));
        }
        #endregion

        #region ValidatePassword
        /// <summary>
        ///     Validates that this user's password equals the specified password.
        /// </summary>
        /// <param name="password">The password to be validated.</param>
        /// <returns>true if this user's password is equal to the specified password; otherwise false.</returns>
        public bool ValidatePassword(string password)
        {
            // The stored Password is compared with HashPassword of the input, so it must hold that
            // hashed form, and a password stored unhashed never matches. The == comparison is
            // ordinal and case-sensitive.
            return this.Password == Common.Security.Password.HashPassword(password);
        }
        #endregion

        #endregion


        #region Properties

        #region Password
        /// <summary>
        ///     Get/Set this user's password.
        /// </summary>
        public string Password
        {
            get { return this._password; }
            set
            {
                // Every property setter here marks the user as changed through SetUpdateFlag. Code
                // that writes the fields directly does not.
                this._password = value;
                this.SetUpdateFlag();
            }
        }
        #endregion

        #region Username
        /// <summary>
        ///     Get/Set this user's username.
        /// </summary>
        public string Username
        {
            get { return this._username; }
            set
            {
                this._username = value;
                this.SetUpdateFlag();
            }
        }
        #endregion

        #region Name
        /// <summary>
        ///     Get/Set the user's alternative name (i.e. display name).
        /// </summary>
        public string Name
        {
            get { return this._name; }
            set
            {
                this._name = value;
                this.SetUpdateFlag();
            }
        }
        #endregion

        #region PrimarySMTPAddress
        /// <summary>
        ///     Get/Set the user's primary SMTP address.
        /// </summary>
        public string PrimarySMTPAddress
        {
            get { return this._primarySMTPAddress; }
            set
            {
                this._primarySMTPAddress = value;
                this.SetUpdateFlag();
            }
        }
        #endregion

        #region SecondarySMTPAddresses
        /// <summary>
        ///     Get/Set the user's secondary SMTP addresses.
        /// </summary>
        public string[] SecondarySMTPAddresses
        {
            // The stored array itself is returned, so editing its elements changes the user
            // without SetUpdateFlag.
            get { return this._secondarySMTPAddresses; }
            set
            {
                this._secondarySMTPAddresses = value;
                this.SetUpdateFlag();
            }
        }
        #endregion
        #endregion


        #region Properties overrides

        #region AutoGeneratedMailbox
        /// <summary>
        ///     Gets whether this user's mailbox was generated automatically.
        /// </summary>
        public override bool AutoGeneratedMailbox
        {
            // Detection depends only on this display-name prefix, compared case-sensitively.
            // Renaming the user changes the result, and a null name throws.
            get { return this._name.StartsWith("[Auto generated ", StringComparison.InvariantCulture); }
        }
        #endregion

        #region UserType
        /// <summary>
        ///     Get/Set userType.
        /// </summary>
        public new Common.UserDirectory.UserTypeEnum UserType
        {
            // This property hides the base UserType with new. Code that holds the object as its
            // base type uses the base member and never reaches this setter's SetUpdateFlag.
            get { return this._userType; }
            set
            {
                base._userType = value;
                this.SetUpdateFlag();
            }
        }
        #endregion

        #endregion


        #region Fields

        // The user's password.
        private string _password;
        #endregion
    }
}
