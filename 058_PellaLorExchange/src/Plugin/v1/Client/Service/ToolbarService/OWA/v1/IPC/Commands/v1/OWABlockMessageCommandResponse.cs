/*
 * Reply to a block request, carrying one folder ID stored as MoveFromFolderID. It exists only at
 * version 1, so ConvertVersion returns the instance itself for 1 and null for anything else.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1
{
    [Serializable]
    public class OWABlockMessageCommandResponse : OWABaseCommand, IOWABlockMessageCommandResponse
    {
        private const uint COMMAND_RESPONSE_VERSION = 1;

        private string _moveFromFolderID;

        public OWABlockMessageCommandResponse() : base(COMMAND_RESPONSE_VERSION) { }

        /// <summary>
        /// The version is fixed at 1 whatever the argument.
        /// </summary>
        public OWABlockMessageCommandResponse(string moveFromFolderID) : base(COMMAND_RESPONSE_VERSION)
        {
            _moveFromFolderID = moveFromFolderID;
        }

        protected OWABlockMessageCommandResponse(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Reads in the same order that SerializeObjectData writes: the base version, then the
        /// folder ID.
        /// </summary>
        public override void DeserializeObjectData(SerializationReader reader)
        {
            base.DeserializeObjectData(reader);
            _moveFromFolderID = reader.ReadString();
        }

        public override void SerializeObjectData(SerializationWriter writer)
        {
            base.SerializeObjectData(writer);
            writer.Write(_moveFromFolderID);
        }

        public string MoveFromFolderID
        {
            get { return _moveFromFolderID; }
        }

        public IOWACommandResponse ConvertVersion(uint newCommandVersion)
        {
            // Compares the target with 1, not with the instance's CommandVersion, so a
            // deserialized instance carrying another version still converts only to 1.
            if (newCommandVersion != 0x01) return null;
            return this;
        }

        public uint HighestSupportedCommandVersion
        {
            get { return 1; }
        }
    }
}
