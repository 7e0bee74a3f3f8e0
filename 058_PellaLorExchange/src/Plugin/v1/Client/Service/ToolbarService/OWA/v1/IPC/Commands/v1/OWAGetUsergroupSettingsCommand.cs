/*
 * Carries a usergroup ID as a version 1 OWA command. The ID is written after the base class's data
 * and read back in that same order. Only version 1 can be converted to; any other version yields
 * null.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Policy;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1
{
	/// <summary>
	/// Command requesting the settings of a usergroup.
	/// </summary>
	[Serializable]
	public sealed class OWAGetUsergroupSettingsCommand : OWABaseCommand, IOWAGetUsergroupSettingsCommand {
		/// <summary>
		/// Serves as the version given to the base constructor, the only version ConvertVersion
		/// accepts, and the highest supported version.
		/// </summary>
		private const uint COMMAND_VERSION = 1;
		/// <summary>
		/// Remains Guid.Empty after the parameterless constructor until DeserializeObjectData fills
		/// it.
		/// </summary>
		private Guid _usergroupID = Guid.Empty;

		//Don't remove this constructor!
		public OWAGetUsergroupSettingsCommand()
			: base(COMMAND_VERSION) {
		}

		public OWAGetUsergroupSettingsCommand(Guid usergroupID)
			: base(COMMAND_VERSION) {
			_usergroupID = usergroupID;
		}

		OWAGetUsergroupSettingsCommand(SerializationInfo info, StreamingContext context)
			: base(info, context) {
	    }

		/// <summary>
		/// The base data goes first and the GUID last; DeserializeObjectData must read them in that
		/// same order or the fields would be misread.
		/// </summary>
		public override void SerializeObjectData(SerializationWriter writer) {
			base.SerializeObjectData(writer);

			writer.Write(_usergroupID);
		}

		public override void DeserializeObjectData(SerializationReader reader) {
			base.DeserializeObjectData(reader);

			// Commandversion has been read by base class

			_usergroupID = reader.ReadGuid();
		}

		public Guid UsergroupID {
			get {
				return _usergroupID;
			}
		}

		/// <summary>
		/// Returns this instance only for version 1; any other value, such as 2, returns null,
		/// which callers must handle.
		/// </summary>
		public IOWACommand ConvertVersion(uint newCommandVersion) {
			switch(newCommandVersion) {
				case COMMAND_VERSION:
					return this;
				default:
					return null;
			}
		}

		public uint HighestSupportedCommandVersion {
			get {
				return COMMAND_VERSION;
			}
		}
	}
}
