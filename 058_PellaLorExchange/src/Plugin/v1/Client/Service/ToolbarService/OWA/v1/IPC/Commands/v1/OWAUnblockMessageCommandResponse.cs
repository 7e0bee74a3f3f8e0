/*
 * Reply to an unblock request carrying two folder IDs: the inbox folder and the folder that
 * messages are moved to. Serialization writes the base version, then the inbox ID, then the
 * move-to ID, and DeserializeObjectData reads them back in that same order. Swapping the order on
 * either side would swap the two values. Only version 1 exists.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1
{
    [Serializable]
    public class OWAUnblockMessageCommandResponse : OWABaseCommand, IOWAUnblockMessageCommandResponse
    {
        private const uint COMMAND_RESPONSE_VERSION = 1;

        private string _inboxFolderID;
        private string _moveToFolderID;

        public OWAUnblockMessageCommandResponse() : base(COMMAND_RESPONSE_VERSION) { }

        /// <summary>
        /// The second argument is stored as MoveToFolderID.
        /// </summary>
        public OWAUnblockMessageCommandResponse(string inboxFolderID, string spamfolderID) : base(COMMAND_RESPONSE_VERSION)
        {
            _inboxFolderID = inboxFolderID;
            _moveToFolderID = spamfolderID;
        }

        private OWAUnblockMessageCommandResponse(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Reads the inbox ID first and the move-to ID second, mirroring SerializeObjectData.
        /// </summary>
        public override void DeserializeObjectData(SerializationReader reader)
        {
            base.DeserializeObjectData(reader);
            _inboxFolderID = reader.ReadString();
            _moveToFolderID = reader.ReadString();
        }

        public override void SerializeObjectData(SerializationWriter writer)
        {
            base.SerializeObjectData(writer);
            writer.Write(_inboxFolderID);
            writer.Write(_moveToFolderID);
        }

        public string InboxFolderID
        {
            get { return _inboxFolderID; }
        }

        public string MoveToFolderID
        {
            get { return _moveToFolderID; }
        }

        public IOWACommandResponse ConvertVersion(uint newCommandVersion)
        {
            // Returns the instance itself only for 1, whatever version it was read with.
            if (newCommandVersion != 0x01) return null;
            return this;
        }

        public uint HighestSupportedCommandVersion
        {
            get { return 1; }
        }
    }
}
