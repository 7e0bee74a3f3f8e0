/*
 * Carries the reply to an unblock request: an inbox folder id and a move-to folder id, serialized
 * after the base command fields and read back in that same order.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using PellaLor.Common.IO.Serialization;
using System.Runtime.Serialization;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.TransportService.v1;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1
{
    #region response commands

    [Serializable]
    [ComVisible(false)]
    public class OWAUnblockMessageCommandResponse
        : OWABaseCommand, IOWAUnblockMessageCommandResponse
    {
        /// <summary>
        /// Both ids are null until deserialized, as no setter exists.
        /// </summary>
        private string _inboxFolderID;
        private string _moveToFolderID;

        public OWAUnblockMessageCommandResponse()
            : base(1)
        {
        }

        private OWAUnblockMessageCommandResponse(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }

        #region IFastSerializableObject Members

        public override void DeserializeObjectData(SerializationReader reader)
        {
            base.DeserializeObjectData(reader);
            _inboxFolderID = reader.ReadString();
            _moveToFolderID = reader.ReadString();
        }

        /// <summary>
        /// The casts send each string through BinaryWriter.Write(string), which length-prefixes it
        /// and throws on null, so both ids must be set before an instance is serialized.
        /// </summary>
        public override void SerializeObjectData(SerializationWriter writer)
        {
            base.SerializeObjectData(writer);
            ((BinaryWriter)writer).Write(_inboxFolderID);
            ((BinaryWriter)writer).Write(_moveToFolderID);
        }

        #endregion IFastSerializableObject Members


        public string InboxFolderID
        {
            get { return _inboxFolderID; }
        }

        public string MoveToFolderID
        {
            get { return _moveToFolderID; }
        }
    }

    #endregion response commands
}
