/*
 * Defines the unblock counterpart of the block-message command. It reuses the inherited SID,
 * folder ID, message IDs and conversation flag, and defaults to command version 2. ConvertVersion
 * rebuilds the same data under another version through the private constructor.
 */
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1 {
	#region Using Directives

	using System;
	using System.Runtime.InteropServices;
	using System.Runtime.Serialization;

	#endregion

	[ComVisible(false)]
	[Serializable]
	public sealed class OWAUnblockMessageCommand :
		OWABlockMessageCommand,
		IOWAUnblockMessageCommand {
		public OWAUnblockMessageCommand() : base(2) {
		}

		public OWAUnblockMessageCommand(
			string sid,
			string owaFolderID,
			string[] owaMsgIDs,
			bool isConversationIDs) : this (sid, owaFolderID, owaMsgIDs, isConversationIDs, 2) {
		}

		private OWAUnblockMessageCommand(
			string sid,
			string owaFolderID,
			string[] owaMsgIDs,
			bool isConversationIDs,
			uint commandVersion)
				: base(sid, owaFolderID, owaMsgIDs, isConversationIDs, commandVersion) {
		}

		private OWAUnblockMessageCommand(
			SerializationInfo info,
			StreamingContext context) : base (info, context) {
		}

		#region IOWACommand Members

		/// <summary>
		/// Returns itself when the version already matches. Any other request for version 1 gets a
		/// copy tagged 1, and version 2 is produced only when upgrading from 1. Every other target
		/// returns null, so callers must handle null: for example, asking a version 2 command for
		/// version 3 or 0.
		/// </summary>
		public override IOWACommand ConvertVersion(uint newCommandVersion) {
			if (newCommandVersion == CommandVersion) {
				return this;
			}
			if (newCommandVersion == 1) {
				return new OWAUnblockMessageCommand(Sid, OwaFolderID, OwaMsgIDs, IsConversationID, 1);
			}
			if (newCommandVersion == 2 && CommandVersion == 1) {
				return new OWAUnblockMessageCommand(Sid, OwaFolderID, OwaMsgIDs, IsConversationID, 2);
			}
			return null;
		}

		#endregion

	}
}
