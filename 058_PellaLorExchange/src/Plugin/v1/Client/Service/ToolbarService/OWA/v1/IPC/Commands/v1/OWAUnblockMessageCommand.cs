/*
 * Request to unblock messages, reusing the block command's fields and wire format unchanged,
 * including the conversation flag that is written only at version 2. It differs from the block
 * command in its type and in ConvertVersion, which carries IsConversationID into the converted
 * copy.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1
{
    [Serializable]
    public sealed class OWAUnblockMessageCommand : OWABlockMessageCommand, IOWAUnblockMessageCommand
    {
        private const uint COMMAND_VERSION = 2;

        /// <summary>
        /// Uses the base's protected version constructor, so deserialization starts from version 2
        /// until the stream overrides it.
        /// </summary>
        public OWAUnblockMessageCommand() : base(COMMAND_VERSION) { }

        public OWAUnblockMessageCommand(string sid, string owaFolderID, string[] owaMsgIDs)
            : this(sid, owaFolderID, owaMsgIDs, false) { }

        public OWAUnblockMessageCommand(string sid, string owaFolderID, string[] owaMsgIDs, bool isConversationIDs)
            : this(sid, owaFolderID, owaMsgIDs, isConversationIDs, COMMAND_VERSION) { }

        private OWAUnblockMessageCommand(string sid, string owaFolderID, string[] owaMsgIDs, bool isConversationIDs, uint commandVersion)
            : base(sid, owaFolderID, owaMsgIDs, isConversationIDs, commandVersion) { }

        private OWAUnblockMessageCommand(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// The same version returns this instance. A target of 1 builds a version 1 copy and
        /// converting 1 to 2 builds a version 2 copy; both keep the flag value in memory, though
        /// the version 1 copy will not write it. Other targets return null.
        /// </summary>
        public override IOWACommand ConvertVersion(uint newCommandVersion)
        {
            if (newCommandVersion == CommandVersion)
            {
                return this;
            }
            if (newCommandVersion == 0x01)
            {
                return new OWAUnblockMessageCommand(Sid, OwaFolderID, OwaMsgIDs, IsConversationID, 0x01);
            }
            if (newCommandVersion == 0x02 && CommandVersion == 0x01)
            {
                return new OWAUnblockMessageCommand(Sid, OwaFolderID, OwaMsgIDs, IsConversationID, 0x02);
            }
            return null;
        }

        public override uint HighestSupportedCommandVersion
        {
            get { return COMMAND_VERSION; }
        }
    }
}
