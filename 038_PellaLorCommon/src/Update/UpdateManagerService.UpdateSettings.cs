using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Service;

namespace PellaLor.Common.Update
{
	public abstract partial class UpdateManagerService
	{
		/// <summary>
		/// The settings of the update manager: the update setting of every updatable module, in
		/// update order, one per module GUID.
		/// </summary>
		[Serializable]
		public sealed class UpdateSettings : Settings, IPluginServiceSettings, IEnumerable<ProductUpdateSetting>
		{
			#region constants
			private const uint VERSION = 1;
			#endregion

			#region members
			private List<ProductUpdateSetting> _settings;
			#endregion

			#region constructor
			public UpdateSettings()
				: this(new List<ProductUpdateSetting>())
			{
			}

			public UpdateSettings(List<ProductUpdateSetting> settings)
			{
				_settings = settings ?? new List<ProductUpdateSetting>();
			}

			public UpdateSettings(SerializationReader reader)
				: base(reader)
			{
			}

			private UpdateSettings(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}
			#endregion

			#region methods
			/// <summary>
			/// Gets the setting of a module; null when there is none.
			/// </summary>
			public ProductUpdateSetting GetUpdateSetting(Guid moduleGUID)
			{
				return _settings.Find(delegate(ProductUpdateSetting setting) { return setting.ModuleGUID == moduleGUID; });
			}

			/// <summary>
			/// Gets the settings that take part in the update settings
			/// (<see cref="ProductUpdateSetting.IncludeUpdateSettings"/>).
			/// </summary>
			public List<ProductUpdateSetting> GetIncludeUpdateSettings()
			{
				return _settings.FindAll(delegate(ProductUpdateSetting setting) { return setting.IncludeUpdateSettings; });
			}

			public IEnumerator<ProductUpdateSetting> GetEnumerator()
			{
				return _settings.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return _settings.GetEnumerator();
			}

			public override uint Version
			{
				get { return VERSION; }
			}

			public override void SerializeObjectDataCallback(SerializationWriter writer)
			{
				writer.Write(_settings.Count);
				foreach (ProductUpdateSetting setting in _settings)
				{
					writer.WriteObject(setting);
				}
			}

			/// <summary>
			/// Settings whose type can no longer be read are dropped.
			/// </summary>
			public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
			{
				_settings = new List<ProductUpdateSetting>();
				if (version == VERSION)
				{
					int count = reader.ReadInt32(0);
					for (int i = 0; i != count; ++i)
					{
						ProductUpdateSetting setting = reader.ReadObject(null) as ProductUpdateSetting;
						if (setting != null)
						{
							_settings.Add(setting);
						}
					}
				}
			}

			public IPluginServiceSettings Clone()
			{
				return new UpdateSettings(_settings.ConvertAll(delegate(ProductUpdateSetting setting) { return setting.Clone(); }));
			}

			public bool Validate()
			{
				return true;
			}
			#endregion

			#region IJSONSerializableObject members
			/// <summary>
			/// Writes how each module is updated: its GUID, initiation type and update hours.
			/// </summary>
			public void JsonSerialize(JsonWriter writer)
			{
				List<Guid> moduleGuids = new List<Guid>(_settings.Count);
				List<int> initiationTypes = new List<int>(_settings.Count);
				List<string> updateTimes = new List<string>(_settings.Count);
				foreach (ProductUpdateSetting setting in _settings)
				{
					moduleGuids.Add(setting.ModuleGUID);
					initiationTypes.Add((int)setting.InitiationType);
					updateTimes.Add(FormatUpdateTime(setting.UpdateTime));
				}

				writer.Serialize(
					writer.CreateAttributeSerializer("ModuleGUIDs", moduleGuids, true),
					writer.CreateAttributeSerializer("InitiationTypes", initiationTypes, true),
					writer.CreateAttributeSerializer("UpdateTimes", updateTimes, true));
			}

			/// <summary>
			/// Reads how each module is updated into the settings of the same module GUID; modules
			/// that are not in these settings are ignored.
			/// </summary>
			public void JsonDeserialize(JsonReader reader)
			{
				List<Guid> moduleGuids = new List<Guid>();
				List<int> initiationTypes = new List<int>();
				List<string> updateTimes = new List<string>();

				reader.Deserialize(
					reader.CreateAttributeDeserializer<Guid>("ModuleGUIDs", v => { moduleGuids = v; }, moduleGuids, true),
					reader.CreateAttributeDeserializer<int>("InitiationTypes", v => { initiationTypes = v; }, initiationTypes, true),
					reader.CreateAttributeDeserializer<string>("UpdateTimes", v => { updateTimes = v; }, updateTimes, true));

				for (int i = 0; i < moduleGuids.Count; ++i)
				{
					ProductUpdateSetting setting = GetUpdateSetting(moduleGuids[i]);
					if (setting != null)
					{
						if (i < initiationTypes.Count)
						{
							setting.InitiationType = (ProductUpdateInitiationTypeEnum)initiationTypes[i];
						}
						if (i < updateTimes.Count)
						{
							setting.UpdateTime = ParseUpdateTime(updateTimes[i]);
						}
					}
				}
			}

			/// <summary>
			/// Writes the week of hour flags as 168 characters '0'/'1', day by day from Monday.
			/// </summary>
			internal static string FormatUpdateTime(bool[,] updateTime)
			{
				char[] flags = new char[updateTime.GetLength(0) * updateTime.GetLength(1)];
				int offset = 0;
				for (int day = 0; day != updateTime.GetLength(0); ++day)
				{
					for (int hour = 0; hour != updateTime.GetLength(1); ++hour)
					{
						flags[offset++] = updateTime[day, hour] ? '1' : '0';
					}
				}
				return new string(flags);
			}

			internal static bool[,] ParseUpdateTime(string flags)
			{
				bool[,] updateTime = new bool[7, 24];
				for (int i = 0; flags != null && i < flags.Length && i < 7 * 24; ++i)
				{
					updateTime[i / 24, i % 24] = flags[i] == '1';
				}
				return updateTime;
			}
			#endregion
		}
	}
}
