/*
 * Carries the reply to an is-filtered query as a version 1 command. Beyond the base command data,
 * its only payload is a user group GUID. The GUID is written after the base fields and read back
 * in the same order, and it is exposed read-only.
 */
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1 {
	#region Using Directives

	using System;
	using System.Runtime.InteropServices;
	using System.Runtime.Serialization;

	using PellaLor.Common;
	using PellaLor.Common.IO.Serialization;

	using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.v1.IPC.Commands.v1;

	#endregion

	[ComVisible(false)]
	[Serializable]
	public sealed class OWAIsFilteredCommandResponse :
		OWABaseCommand, 
		IOWAIsFilteredCommandResponse {
		/// <summary>
		/// Stays Guid.Empty until DeserializeObjectData fills it; nothing shown sets it otherwise.
		/// </summary>
		private Guid _usergroupID = Guid.Empty;

		public OWAIsFilteredCommandResponse()
			: base(1) {
		}

		private OWAIsFilteredCommandResponse(
			SerializationInfo info,
			StreamingContext context) : base (info, context) {
		}

		#region FastSerializableObject Members

		public override void SerializeObjectData(SerializationWriter writer) {
			base.SerializeObjectData (writer);

			// Must stay after the base fields to match the read order in DeserializeObjectData.
			writer.Write (_usergroupID);
		}

		public override void DeserializeObjectData(
			SerializationReader reader) {
			base.DeserializeObjectData (reader);

			_usergroupID = reader.ReadGuid ();
		}

		#endregion

		public Guid UsergroupID {
			get { return _usergroupID; }
		}
	}
}
