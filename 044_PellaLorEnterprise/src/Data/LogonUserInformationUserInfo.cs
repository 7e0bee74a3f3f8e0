using System;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Enterprise.Data
{
    /// <summary>
    /// This class is used as the type of UserInfoObject returned from UserExists
    /// on the LogonPluginBase classes.
    /// </summary>
    [Serializable]
    public sealed class LogonUserInformationUserInfo : FastSerializableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogonUserInformationUserInfo"/> class.
        /// </summary>
        private LogonUserInformationUserInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogonUserInformationUserInfo"/> class.
        /// </summary>
        /// <param name="uniqueID">The Unique ID of the user.</param>
        /// <param name="domain">The name of the domain the user belongs to.</param>
        /// <param name="username">The username of the user.</param>
        /// <param name="securityType">The <see cref="SecurityTypeEnum"/> of the user.</param>
        /// <param name="usergroupID">The ID of the Usergroup.</param>
        /// <param name="languageID">The Language ID of the user.</param>
        public LogonUserInformationUserInfo(Guid uniqueID, string domain, string username, SecurityTypeEnum securityType, Guid usergroupID, int languageID)
        {
            _uniqueID = uniqueID;
            _domain = domain;
            _username = username;
            _securityType = securityType;
            _usergroupID = usergroupID;
            _languageID = languageID;
        }

        /// <summary>
        /// Used by standard .NET serialization, since the class is marked Serializable; the base
        /// constructor handles the stored state.
        /// </summary>
        private LogonUserInformationUserInfo(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {}

        /// <summary>
        /// The Unique ID of the user.
        /// </summary>
        public Guid UniqueID
        {
            get
            {
                return _uniqueID;
            }
        }

        /// <summary>
        /// The name of the domain the user belongs to.
        /// </summary>
        public string Domain
        {
            get
            {
                return _domain;
            }
        }

        /// <summary>
        /// The username of the user.
        /// </summary>
        public string Username
        {
            get
            {
                return _username;
            }
        }

        /// <summary>
        /// The <see cref="SecurityTypeEnum"/> of the user.
        /// </summary>
        public SecurityTypeEnum SecurityType
        {
            get
            {
                return _securityType;
            }
        }
     
        /// <summary>
        /// The ID of the Usergroup the user belongs to.
        /// </summary>
        public Guid UsergroupID
        {
            get
            {
                return _usergroupID;
            }
        }

        /// <summary>
        /// The Language ID of the user.
        /// </summary>
        public int LanguageID
        {
            get 
            { 
                return _languageID; 
            }
        }

        private Guid _uniqueID;
        private string _domain;
        private string _username;
        private SecurityTypeEnum _securityType;
        private Guid _usergroupID;
        private int _languageID;


        #region FastSerializableObject Members

        public override void SerializeObjectData(PellaLor.Common.IO.Serialization.SerializationWriter writer)
        {
            // Write order defines the binary layout: ID, domain, username, security type, group
            // ID, language ID. DeserializeObjectData must read in the same order and with the same
            // widths.
            writer.Write(_uniqueID);
            writer.Write(_domain);
            writer.Write(_username);
            // The security type is stored as one byte, so any SecurityTypeEnum value above 255
            // would be cut down and read back as a different value.
            writer.Write((byte)_securityType);
            writer.Write(_usergroupID);
            // The language ID is written as a full 32-bit integer and must be read back with
            // ReadInt32.
            writer.Write(_languageID);
        }

        public override void DeserializeObjectData(PellaLor.Common.IO.Serialization.SerializationReader reader)
        {
            // Reads must mirror SerializeObjectData field for field; changing either side alone
            // shifts every later field and corrupts the record.
            _uniqueID = reader.ReadGuid();
            _domain = reader.ReadString();
            _username = reader.ReadString();
            // The byte is cast straight to the enum with no range check, so an undefined byte
            // value yields an enum value that names no member.
            _securityType = (SecurityTypeEnum) reader.ReadByte();
            _usergroupID = reader.ReadGuid();
            _languageID = reader.ReadInt32();
        }
        #endregion
    }
}
