/*
 * Carries the reply to an unblock-message command as a version 1 command holding two folder IDs.
 * After the base command data, the inbox folder ID is written and then the move-to folder ID.
 * DeserializeObjectData reads them back in that same order, so the two methods must change
 * together.
 */
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1 {
	#region Using Directives

	using System;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Runtime.Serialization;

	using PellaLor.Common;
	using PellaLor.Common.IO.Serialization;

	using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.v1.IPC.Commands.v1;

	#endregion

	[ComVisible(false)]
	[Serializable]
	public class OWAUnblockMessageCommandResponse :
		OWABaseCommand, 
		IOWAUnblockMessageCommandResponse {
		private String _inboxFolderID;
		private String _moveToFolderID;

		public OWAUnblockMessageCommandResponse()
			: base(1) {
		}

		private OWAUnblockMessageCommandResponse(
			SerializationInfo info,
			StreamingContext context) : base (info, context) {
		}

		#region FastSerializableObject Members

		public override void DeserializeObjectData(
			SerializationReader reader) {
			base.DeserializeObjectData (reader);

			// Order mirrors SerializeObjectData: inbox first, then move-to.
			_inboxFolderID = reader.ReadString ();
			_moveToFolderID = reader.ReadString ();
		}

		public override void SerializeObjectData(SerializationWriter writer) {
			base.SerializeObjectData (writer);

			((BinaryWriter)writer).Write(_inboxFolderID);
			((BinaryWriter)writer).Write(_moveToFolderID);
		}

		#endregion

		public String InboxFolderID {
			get { return _inboxFolderID; }
		}

		public String MoveToFolderID {
			get { return _moveToFolderID; }
		}
	}
}
