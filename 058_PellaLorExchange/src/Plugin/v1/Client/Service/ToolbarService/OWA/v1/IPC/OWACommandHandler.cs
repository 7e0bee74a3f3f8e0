/*
 * Defines the versioned command and response contracts exchanged with the OWA toolbar, plus the
 * server-side interface that handles them. Each command and response is fast-serializable and
 * carries its own version and the highest version it supports. ConvertVersion produces the same
 * object at another version. Block and unblock commands name messages by the user's SID, an OWA
 * folder ID and OWA message IDs, and their responses report the folders involved.
 */
using System;

using PellaLor.Common;
using PellaLor.Common.Core;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Net;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Distributed;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC
{
    public interface IOWABlockMessageCommand : IOWACommand
    {
        String Sid { get; }
        String OwaFolderID { get; }
        String[] OwaMsgIDs { get; }
        /// <summary>
        /// When true, OwaMsgIDs holds conversation IDs rather than single message IDs.
        /// </summary>
        Boolean IsConversationID { get; }
    }

    public interface IOWABlockMessageCommandResponse : IOWACommandResponse
    {
        String MoveFromFolderID { get; }
    }

    public interface IOWACommand : IFastSerializableObject
    {
        UInt32 CommandVersion { get; }
        UInt32 HighestSupportedCommandVersion { get; }

        IOWACommand ConvertVersion(UInt32 newCommandVersion);
    }

    public interface IOWACommandResponse : IFastSerializableObject
    {
        UInt32 CommandVersion { get; }
        IOWACommandResponse ConvertVersion(UInt32 newCommandVersion);
        UInt32 HighestSupportedCommandVersion { get; }
    }

    public interface IOWAGetUsergroupSettingsCommand : IOWACommand
    {
        Guid UsergroupID { get; }
    }

    public interface IOWAGetUsergroupSettingsCommandResponse : IOWACommandResponse
    {
        Byte[] Logo { get; }
        String LogoUrl { get; }
        String Message { get; }
        String MessageUrl { get; }
    }

    public interface IOWAIsFilteredCommand : IOWACommand
    {
        String Sid { get; }
    }

    public interface IOWAIsFilteredCommandResponse : IOWACommandResponse
    {
        Guid UsergroupID { get; }
    }

    /// <summary>
    /// Each toolbar operation takes one command and returns its matching response type. The last
    /// two members take no command and return a bool and a version string directly.
    /// </summary>
    public interface IOWAToolbarAdminInteraction
    {
        IOWAIsFilteredCommandResponse OWAToolbarIsFiltered(IOWAIsFilteredCommand cmd);
        IOWAGetUsergroupSettingsCommandResponse OWAToolbarGetUsergroupSettings(IOWAGetUsergroupSettingsCommand cmd);
        IOWABlockMessageCommandResponse OWAToolbarBlockMessages(IOWABlockMessageCommand cmd);
        IOWAUnblockMessageCommandResponse OWAToolbarUnblockMessages(IOWAUnblockMessageCommand cmd);

        Boolean OWAToolbarTestCommunication();
        String OWAGetSEMVersion();
    }

    public interface IOWAUnblockMessageCommand : IOWACommand
    {
        String Sid { get; }
        String OwaFolderID { get; }
        String[] OwaMsgIDs { get; }
        Boolean IsConversationID { get; }
    }

    public interface IOWAUnblockMessageCommandResponse : IOWACommandResponse
    {
        String InboxFolderID { get; }
        String MoveToFolderID { get; }
    }
}
