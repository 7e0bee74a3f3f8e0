/*
 * Requests that messages be unblocked, reusing the block command's fields (session id, folder id,
 * message or conversation ids) and differing only in its default command version of 2 and in how
 * ConvertVersion rebuilds it for another version.
 */
using System;
using System.Runtime.InteropServices;
using PellaLor.Common.IO.Serialization;
using System.Runtime.Serialization;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.TransportService.v1;
using PellaLor.Exchange.Logging;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1
{
    [Serializable]
    [ComVisible(false)]
    public sealed class OWAUnblockMessageCommand : OWABlockMessageCommand, IOWAUnblockMessageCommand
    {
        public OWAUnblockMessageCommand()
            : base(2)
        {
        }

        /// <summary>
        /// Public construction always yields version 2; the private overload is the only way to
        /// pick version 1.
        /// </summary>
        public OWAUnblockMessageCommand(string sid,
                                        string owaFolderID, string[] owaMsgIDs, bool isConversationIDs)
            : this(sid, owaFolderID, owaMsgIDs, isConversationIDs, 2)
        {
        }

        private OWAUnblockMessageCommand(string sid,
                                         string owaFolderID, string[] owaMsgIDs, bool isConversationIDs, uint commandVersion)
            : base(sid, owaFolderID, owaMsgIDs, isConversationIDs, commandVersion)
        {
        }

        private OWAUnblockMessageCommand(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }

        #region IOWACommand Members

        /// <summary>
        /// The same version returns this instance, version 1 is built from any other version, and
        /// version 2 only from version 1; any other request, such as 3 from a version-2 instance,
        /// returns null.
        /// </summary>
        public override IOWACommand ConvertVersion(uint newCommandVersion)
        {
            if (newCommandVersion == CommandVersion)
                return this;
            if (newCommandVersion == 1)
                return new OWAUnblockMessageCommand(Sid,
                                                    OwaFolderID, OwaMsgIDs, IsConversationID, 1);
            if (newCommandVersion == 2 && CommandVersion == 1)
                return new OWAUnblockMessageCommand(Sid,
                                                    OwaFolderID, OwaMsgIDs, IsConversationID, 2);
            return null;
        }

        #endregion
    }
}
