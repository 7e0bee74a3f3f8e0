/*
 * Carries a request to block messages: a sid, a folder ID, an array of message IDs and a flag
 * saying whether those IDs are conversation IDs. The flag belongs only to command version 2.
 * Serialization writes and reads it only when CommandVersion equals 2, so a version 1 command is
 * one bool shorter on the wire. ConvertVersion produces a copy at a version the other side
 * accepts, and HighestSupportedCommandVersion reports 2.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1
{
    [Serializable]
    public class OWABlockMessageCommand : OWABaseCommand, IOWABlockMessageCommand
    {
        /// <summary>
        /// A parameterless instance starts at this version; DeserializeObjectData then replaces it
        /// with the version read from the stream.
        /// </summary>
        private const uint COMMAND_VERSION = 2;

        private string _sid;
        private string _owaFolderID;
        private string[] _owaMsgIDs;
        private bool _isConversationIDs;

        /// <summary>
        /// Lets subclasses such as OWAUnblockMessageCommand set their own version while reusing
        /// this class's fields and serialization.
        /// </summary>
        protected OWABlockMessageCommand(uint commandVersion) : base(commandVersion) { }

        public OWABlockMessageCommand() : this(COMMAND_VERSION) { }

        public OWABlockMessageCommand(string sid, string owaFolderID, string[] owaMsgIDs)
            : this(sid, owaFolderID, owaMsgIDs, false) { }

        public OWABlockMessageCommand(string sid, string owaFolderID, string[] owaMsgIDs, bool isConversationIDs)
            : this(sid, owaFolderID, owaMsgIDs, isConversationIDs, COMMAND_VERSION) { }

        protected OWABlockMessageCommand(string sid, string owaFolderID, string[] owaMsgIDs, bool isConversationIDs, uint commandVersion)
            : base(commandVersion)
        {
            _sid = sid;
            _owaFolderID = owaFolderID;
            _owaMsgIDs = owaMsgIDs;
            _isConversationIDs = isConversationIDs;
        }

        protected OWABlockMessageCommand(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override void SerializeObjectData(SerializationWriter writer)
        {
            base.SerializeObjectData(writer);
            writer.Write(_sid);
            writer.Write(_owaFolderID);
            writer.Write(_owaMsgIDs);
            // At version 1 the flag is omitted, and DeserializeObjectData skips it by the same
            // test, so both sides stay aligned.
            if (CommandVersion == COMMAND_VERSION)
            {
                writer.Write(_isConversationIDs);
            }
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            base.DeserializeObjectData(reader);
            _sid = reader.ReadString();
            _owaFolderID = reader.ReadString();
            _owaMsgIDs = reader.ReadStringArray();
            // CommandVersion was just set by base.DeserializeObjectData, so this check follows the
            // sender's version.
            if (CommandVersion == COMMAND_VERSION)
            {
                _isConversationIDs = reader.ReadBoolean();
            }
        }

        public string Sid
        {
            get { return _sid; }
            set { _sid = value; }
        }

        public string OwaFolderID
        {
            get { return _owaFolderID; }
            set { _owaFolderID = value; }
        }

        public string[] OwaMsgIDs
        {
            get { return _owaMsgIDs; }
            set { _owaMsgIDs = value; }
        }

        public bool IsConversationID
        {
            get { return _isConversationIDs; }
            set { _isConversationIDs = value; }
        }

        /// <summary>
        /// The same version returns this instance. A target of 1 always builds a new version 1 copy
        /// with the flag set to false, and converting 1 to 2 builds a version 2 copy, also with
        /// false. Any other request, such as 3, returns null. The message ID array is shared with
        /// the copy, not cloned.
        /// </summary>
        public virtual IOWACommand ConvertVersion(uint newCommandVersion)
        {
            if (newCommandVersion == CommandVersion)
            {
                return this;
            }
            if (newCommandVersion == 0x01)
            {
                return new OWABlockMessageCommand(Sid, OwaFolderID, OwaMsgIDs, false, 0x01);
            }
            if (newCommandVersion == 0x02 && CommandVersion == 0x01)
            {
                return new OWABlockMessageCommand(Sid, OwaFolderID, OwaMsgIDs, false, 0x02);
            }
            return null;
        }

        public virtual uint HighestSupportedCommandVersion
        {
            get { return COMMAND_VERSION; }
        }
    }
}
