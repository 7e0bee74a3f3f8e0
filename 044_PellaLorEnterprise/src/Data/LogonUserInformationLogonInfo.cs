/*
 * Holds one account's logon data: a username, a password, a flag stored alongside them and a user
 * group ID, all read-only once built. The public constructor is the only place the fields are set
 * directly. The other two constructors leave them unset until DeserializeObjectData fills them.
 * SerializeObjectData and DeserializeObjectData must handle the four fields in the same order, so
 * adding a field means changing both at the same position.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;


namespace PellaLor.Enterprise.Data
{
    /// <summary>
    /// Holds logon information for the user account object.
    /// </summary>
    [Serializable()]
    public sealed class LogonUserInformationLogonInfo : FastSerializableObject
    {
        private String _username;
        private String _password;
        private Boolean _encrypted;
        private Guid _usergroupID;

        private LogonUserInformationLogonInfo()
        { }

        public LogonUserInformationLogonInfo(string username, string password, bool encrypted, Guid usergroupID)
        {
            _username = username;
            _password = password;
            _encrypted = encrypted;
            _usergroupID = usergroupID;
        }

        /// <summary>
        /// Passes the SerializationInfo to the base class and assigns no fields here.
        /// </summary>
        private LogonUserInformationLogonInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public String Username
        {
            get { return _username; }
        }

        public Guid UsergroupID
        {
            get { return _usergroupID; }
        }

        public String Password
        {
            get { return _password; }
        }

        public Boolean Encrypted
        {
            get { return _encrypted; }
        } 


        #region PellaLor.Common.IO.Serialization.FastSerializableObject members

        /// <summary>
        /// Writes username, password, flag, then group ID; DeserializeObjectData reads them back in
        /// exactly this sequence.
        /// </summary>
        public override void SerializeObjectData(SerializationWriter writer)
        {
            writer.Write(_username);
            writer.Write(_password);
            writer.Write(_encrypted);
            writer.Write(_usergroupID);
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            _username = reader.ReadString();
            _password = reader.ReadString();
            _encrypted = reader.ReadBoolean();
            _usergroupID = reader.ReadGuid();
        }

        #endregion
    }
}
