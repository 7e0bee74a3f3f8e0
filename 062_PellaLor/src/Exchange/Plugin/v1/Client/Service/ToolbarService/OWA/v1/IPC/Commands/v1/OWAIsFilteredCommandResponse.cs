/*
 * Carries the reply to an is-filtered query: a command-version-1 message whose only payload beyond
 * the base command fields is a user group Guid, written after the base data and read back in the
 * same order.
 */
using System;
using System.Runtime.InteropServices;
using PellaLor.Common.IO.Serialization;
using System.Runtime.Serialization;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.TransportService.v1;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1
{
    #region response commands

    [Serializable]
    [ComVisible(false)]
    public sealed class OWAIsFilteredCommandResponse
        : OWABaseCommand, IOWAIsFilteredCommandResponse
    {
        /// <summary>
        /// Stays Guid.Empty until DeserializeObjectData fills it, since nothing else assigns it.
        /// </summary>
        private Guid _usergroupID = Guid.Empty;

        public OWAIsFilteredCommandResponse()
            : base(1)
        {
        }

        private OWAIsFilteredCommandResponse(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }

        #region IFastSerializableObject Members

        public override void SerializeObjectData(SerializationWriter writer)
        {
            base.SerializeObjectData(writer);
            writer.Write(_usergroupID);
        }

        /// <summary>
        /// Must mirror SerializeObjectData exactly, with base fields first and then the Guid, or
        /// the stream is misread.
        /// </summary>
        public override void DeserializeObjectData(SerializationReader reader)
        {
            base.DeserializeObjectData(reader);
            _usergroupID = reader.ReadGuid();
        }

        #endregion IFastSerializableObject Members

        #region IOWAIsFilteredCommandResponse Members

        public Guid UsergroupID
        {
            get { return _usergroupID; }
        }

        #endregion IOWAIsFilteredCommandResponse Members
    }

    #endregion response commands
}
