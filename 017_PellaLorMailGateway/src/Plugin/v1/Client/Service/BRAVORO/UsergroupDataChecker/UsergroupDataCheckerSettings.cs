using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;

using PellaLor.Common;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;


namespace PellaLor.MailGateway.Plugin.v1.Client.Service.BRAVORO.UsergroupDataChecker
{
	/// <summary>
	/// Provides client side service settings for PellaLor Usergroup Data Checker Service setting.
	/// </summary>
	[Serializable]
	public sealed class UsergroupDataCheckerSettings : FastSerializableObject, IPluginServiceSettings
	{
		#region THIS

		/// <summary>
		/// Source version.
		/// </summary>
		private const uint VERSION = 1;

		/// <summary>
		/// Holds the server domains.
		/// </summary>
		private List<string> _serverdomainList = new List<string>(0);

		/// <summary>
		/// Holds the notification addresses.
		/// </summary>
		private List<string> _notificationEmailAddresses = new List<string>(0);

		/// <summary>
		/// Constructs a new object.
		/// </summary>
		public UsergroupDataCheckerSettings()
		{
		}

		/// <summary>
		/// Constructs a new object as a clone.
		/// </summary>
		/// <param name="clone">The source.</param>
		private UsergroupDataCheckerSettings(UsergroupDataCheckerSettings clone)
		{
			// Each list is copied through CloneableHelper so the clone and the source never share
			// a list; edits made in one settings object do not show up in the other.
			_serverdomainList = CloneableHelper.Clone(clone._serverdomainList);
			_notificationEmailAddresses = CloneableHelper.Clone(clone._notificationEmailAddresses);
		}

		#endregion

		#region FastSerializableObject

		/// <summary>
		/// Constructs a new object from a serialization context.
		/// </summary>
		private UsergroupDataCheckerSettings(
			SerializationInfo info,
			StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Serializes added object data to a FastSerializer.
		/// </summary>
		public override void SerializeObjectData(SerializationWriter writer)
		{
			// The binary order is the format: server domains first, then notification addresses.
			// DeserializeObjectData must read in exactly this order, and a new field may only be
			// appended after these two.
			writer.Write(_serverdomainList);
			writer.Write(_notificationEmailAddresses);
		}

		/// <summary>
		/// Deserializes added object data to a FastSerializer.
		/// </summary>
		public override void DeserializeObjectData(SerializationReader reader)
		{
			// Reads back in the same order the writer used. Unlike JsonDeserialize, no null check
			// follows here, so the lists hold whatever the reader returns.
			_serverdomainList = reader.ReadList<string>();
			_notificationEmailAddresses = reader.ReadList<string>();
		}

		#endregion

		#region IPluginServiceSettings Implementation

		/// <summary>
		/// Gets the version of the settings.
		/// </summary>
		public uint Version
		{
			get
			{
				// The constant is the settings version reported to the plug-in framework; raise it
				// when the serialized shape changes.
				return VERSION;
			}
		}

		/// <summary>
		/// Provides the setting for: Server domains.
		/// </summary>
		public List<string> ServerDomainList
		{
			get
			{
				// The live list is returned, not a copy, so callers edit the settings in place.
				return _serverdomainList;
			}
		}

		/// <summary>
		/// Provides the setting for: Notification mail addresses.
		/// </summary>
		public List<string> NotificationEmailAddresses
		{
			get
			{
				return _notificationEmailAddresses;
			}
		}
		#endregion

		/// <summary>
		/// Causes this object to serialize itself to JSON.
		/// </summary>
		/// <param name="writer"></param>
		public void JsonSerialize(JsonWriter writer)
		{
			// The JSON name "ServerdomainList" differs in case from the property ServerDomainList;
			// saved JSON depends on this exact spelling, so keep the writer and reader names
			// identical.
			writer.Serialize(
				writer.CreateAttributeSerializer("ServerdomainList", _serverdomainList, true),
				writer.CreateAttributeSerializer("NotificationEmailAddresses", _notificationEmailAddresses, true)
			);
		}

		/// <summary>
		/// Causes this object to deserialize itself from JSON.
		/// </summary>
		/// <param name="reader"></param>
		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer<string>("ServerdomainList", delegate(List<string> v) { _serverdomainList = v; }, null, true),
				reader.CreateAttributeDeserializer<string>("NotificationEmailAddresses", delegate(List<string> v) { _notificationEmailAddresses = v; }, null, true)
			);

			// A list missing from the JSON leaves the field null, so empty lists replace it and
			// the getters never hand out null.
			if (_serverdomainList == null)
			{
				_serverdomainList = new List<string>();
			}

			if (_notificationEmailAddresses == null)
			{
				_notificationEmailAddresses = new List<string>();
			}
		}

		/// <summary>
		/// Returns deep copy of this object.
		/// </summary>
		/// <returns>The result.</returns>
		public IPluginServiceSettings Clone()
		{
			return new UsergroupDataCheckerSettings(this);
		}

		/// <summary>
		/// Method for validating content of this IPluginServiceSettings object
		/// </summary>
		/// <returns>True if content is valid, false otherwise</returns>
		public bool Validate()
		{
			//there is no thing to validate in this plugin settings
			return true;
		}
	}
}
