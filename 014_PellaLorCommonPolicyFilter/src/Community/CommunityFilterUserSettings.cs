/*
 * Per-user form of the community filter settings. It reuses the fields, version migration and
 * serialization of CommunityFilterSettings and answers the user-settings and toolbar interface
 * members with fixed values. Its static constructor publishes the BLOCKEMAIL and UNBLOCKEMAIL
 * event names that CommunityFilterBase subscribes to for reporting and revoking mails.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Policy.Filter.Community.Inbound;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Policy.Filter.Community
{
	[Serializable]
	public sealed class CommunityFilterUserSettings : CommunityFilterSettings, IMailFilterUserSettings, IMailFilterUserSettingsOutlookToolbar
	{
		/// <summary>
		/// Matches the base VERSION, so stored data takes the same migration path in the base
		/// callback.
		/// </summary>
		private const uint VERSION = 4;
		/// <summary>
		/// The inbound community filter's GUID, returned by ModuleGuid.
		/// </summary>
		private static readonly Guid MODULE_GUID = CommunityFilter.MODULE_GUID;

		static CommunityFilterUserSettings()
		{
			// Register for events
			PellaLor.Common.Threading.SolutionEventPool.Current.Publish(new Object[]{"BLOCKEMAIL", "UNBLOCKEMAIL"});
		}

		public CommunityFilterUserSettings()
		{
		}

		private CommunityFilterUserSettings(CommunityFilterUserSettings clone)
			: base(clone)
		{}
		// ----- Deserialization constructor -----
		private CommunityFilterUserSettings(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{}

		// Inherited
		public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
		{
			base.DeserializeObjectDataCallback(reader, version);
		}

		// Inherited
		public override void SerializeObjectDataCallback(SerializationWriter writer)
		{
			base.SerializeObjectDataCallback(writer);
		}

		// Inherited
		public override uint Version
		{
			get { return VERSION; }
		}

		#region IMailFilterUserSettings Members - inherited

		/// <summary>
		/// Always reports real settings; assigning a value has no effect.
		/// </summary>
		public bool IsNullSettings
		{
			get { return false; }
			set { return; }
		}

		public void Initialize()
		{
		}

		public string GetConfigurationAsString()
		{
			return String.Empty;
		}

		#endregion

		#region IMailFilterUserSettingsOutlookToolbar Members - inherited

		public Guid ModuleGuid
		{
			get { return MODULE_GUID; }
		}

		public Type OutlookAdministration
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Never changes the settings, so settingsUpdated is always false.
		/// </summary>
		public void ProcessToolbarCommand(ToolbarCommandDirectionEnum direction, IPluginUser user, Dictionary<String, String> keyValueSettings, out bool settingsUpdated)
		{
			settingsUpdated = false;
		}

		public bool FireToolbarEvents(ToolbarCommandTypeEnum actionType, object data)
		{
			return false;
		}

		#endregion

		#region IMailFilterUserSettings Members - inherited

		/// <summary>
		/// Copies through the private copy constructor, which chains to the base copy constructor,
		/// so the result keeps the user settings type.
		/// </summary>
		public IMailFilterUserSettings Clone()
		{
			return new CommunityFilterUserSettings(this);
		}

		#endregion

	} // End of: CommunityFilterUserSettings
}
