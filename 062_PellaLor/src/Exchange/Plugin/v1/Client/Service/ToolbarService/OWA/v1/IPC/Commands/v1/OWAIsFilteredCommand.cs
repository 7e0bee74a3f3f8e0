/*
 * Version 1 request carrying one SID string, serialized after the base version and read back from
 * the same position.
 */
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1
{
    using System;
    using System.Runtime.Serialization;
    using PellaLor.Common.IO.Serialization;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    [Serializable()]
    public sealed class OWAIsFilteredCommand : OWABaseCommand, IOWAIsFilteredCommand
    {
        #region Local variables

        private string _sid;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves the SID null until DeserializeObjectData sets it.
        /// </summary>
        public OWAIsFilteredCommand()
            : base(1)
        {
        }

        public OWAIsFilteredCommand(string sid)
            : base(1)
        {
            _sid = sid;
        }
 
        #endregion

        #region Deserialization Ctr Support
        private OWAIsFilteredCommand(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            
        }
        #endregion

        #region FastSerializableObject Implementation

        public override void SerializeObjectData(SerializationWriter writer)
        {
            // The base call must come first so the version precedes the SID, matching the read
            // order in DeserializeObjectData.
            base.SerializeObjectData(writer);
            writer.Write(_sid);
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            base.DeserializeObjectData(reader);
            _sid = reader.ReadString();
        }
        #endregion
    }
}
