/*
 * Version 1 request for a user group's settings, carrying one GUID that is written after the base
 * version and read back from the same position.
 */
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1
{
    using System;
    using System.Runtime.Serialization;
    using PellaLor.Common.IO.Serialization;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    [Serializable()]
    public sealed class OWAGetUsergroupSettingsCommand : OWABaseCommand, IOWAGetUsergroupSettingsCommand
    {
        #region Local variables

        /// <summary>
        /// Stays Guid.Empty with the parameterless constructor. No property exposes it, so only
        /// serialization reads it.
        /// </summary>
        private System.Guid _usergroupID = Guid.Empty;

        #endregion

        #region Constructors

        public OWAGetUsergroupSettingsCommand()
            : base(1)
        {
            
        }

        public OWAGetUsergroupSettingsCommand(Guid usergroupID)
            : base(1)
        {
            _usergroupID = usergroupID;
        }
        
        #endregion

        #region Deserialization Ctr Support
        private OWAGetUsergroupSettingsCommand(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
        #endregion

        #region FastSerializableObject Implementation

        public override void SerializeObjectData(SerializationWriter writer)
        {
            base.SerializeObjectData(writer);
            // Must be written after the base call so its position matches ReadGuid in
            // DeserializeObjectData.
            writer.Write(_usergroupID);
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            base.DeserializeObjectData(reader);
            _usergroupID = reader.ReadGuid();
        }
        #endregion
    }
}
