/*
 * Block-message request carrying a SID, an OWA folder ID and message IDs. From version 2 it also
 * carries a flag marking the IDs as conversation IDs. The version decides the wire layout in both
 * directions, and ConvertVersion makes a copy in another layout.
 */
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1 {
    using System;
    using System.Runtime.Serialization;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    [Serializable()]
    public class OWABlockMessageCommand : OWABaseCommand, IOWABlockMessageCommand {
        #region Protected Constructor
        protected OWABlockMessageCommand(uint commandVersion)
            : base(commandVersion) {
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Public constructors always create version 2; version 1 instances come only from
        /// ConvertVersion or deserialization.
        /// </summary>
        public OWABlockMessageCommand()
            : this(2) {
        }

        public OWABlockMessageCommand(string sid, string owaFolderID, string[] owaMsgIDs, bool isConversationIDs)
            : this(sid, owaFolderID, owaMsgIDs, isConversationIDs, 2) {
        }

        protected OWABlockMessageCommand(string sid, string owaFolderID, string[] owaMsgIDs, bool isConversationIDs, uint commandVersion)
            : base(commandVersion) {
            _sid = sid;
            _owaFolderID = owaFolderID;
            _owaMsgIDs = owaMsgIDs;
            _isConversationIDs = isConversationIDs;
        }

        #endregion

        #region Deserialization Ctr Support
        protected OWABlockMessageCommand(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }
        #endregion

        #region FastSerializableObject Implementation

        public override void SerializeObjectData(PellaLor.Common.IO.Serialization.SerializationWriter writer) {
            base.SerializeObjectData(writer);
            writer.Write(_sid);
            writer.Write(_owaFolderID);
            writer.Write<string>(_owaMsgIDs);
            // The version 1 layout ends after the ID array, and version 2 appends the bool. The
            // reader branches on the version restored by the base call, so both sides agree.
            if (CommandVersion == 2) {
                writer.Write(_isConversationIDs);
            }
        }

        public override void DeserializeObjectData(PellaLor.Common.IO.Serialization.SerializationReader reader) {
            base.DeserializeObjectData(reader);
            _sid = reader.ReadString();
            _owaFolderID = reader.ReadString();
            _owaMsgIDs = reader.ReadStringArray();
            if (CommandVersion == 2) {
                _isConversationIDs = reader.ReadBoolean();
            }
        }
        #endregion

        #region Variables
        private string _sid;
        private string _owaFolderID;
        private string[] _owaMsgIDs;
        private bool _isConversationIDs;
        #endregion

        #region Public Properties
        public string Sid {
            get { return _sid; }
        }

        public string OwaFolderID {
            get { return _owaFolderID; }
        }

        public string[] OwaMsgIDs {
            get { return _owaMsgIDs; }
        }

        public bool IsConversationID {
            get { return _isConversationIDs; }
        }
        #endregion

        #region RPC Related
        /// <summary>
        /// The same version returns this instance. A request for 1 builds a version 1 copy, and a
        /// request for 2 from version 1 builds a version 2 copy; both set IsConversationID to
        /// false, so a version 2 command with the flag set loses it when converted to 1. Any other
        /// request, such as 3, returns null. Copies share the same message ID array.
        /// </summary>
        public virtual IOWACommand ConvertVersion(uint newCommandVersion) {
            if (newCommandVersion == CommandVersion) {
                return this;
            }
            else {
                if (newCommandVersion == 1) {
                    return new OWABlockMessageCommand(Sid, OwaFolderID, OwaMsgIDs, false, 1);
                }
                else {
                    if ((newCommandVersion == 2) && (CommandVersion == 1)) {
                        return new OWABlockMessageCommand(Sid, OwaFolderID, OwaMsgIDs, false, 2);
                    }
                }
            }
            return null;
        }
        #endregion
    }
}
