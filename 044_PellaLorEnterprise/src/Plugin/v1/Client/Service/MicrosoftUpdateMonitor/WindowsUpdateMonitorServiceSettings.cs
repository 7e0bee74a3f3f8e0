using System;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Update;

namespace PellaLor.Enterprise.Plugin.v1.Client.Service.MicrosoftUpdateMonitor
{
	/// <summary>
	/// Represents the settings of the Microsoft Update monitor service: whether it checks for missing Windows updates,
	/// the hours of the week it checks at, and what the last check found of Microsoft Update (the administration asks
	/// to turn it on while it is supported but off).
	/// </summary>
	[Serializable]
	public sealed class WindowsUpdateMonitorServiceSettings : Settings, IPluginServiceSettings
	{
		private const UInt32 VERSION = 1;

		private const int DAYS_IN_A_WEEK = 7;
		private const int HOURS_IN_A_DAY = 24;

		private Boolean _monitoringEnabled;

		private Boolean[,] _updateTime = new Boolean[DAYS_IN_A_WEEK, HOURS_IN_A_DAY];

		private TriState _microsoftUpdateServiceEnabled = TriState.Unknown;

		public WindowsUpdateMonitorServiceSettings() { }

		private WindowsUpdateMonitorServiceSettings(WindowsUpdateMonitorServiceSettings clone) : this()
		{
			_monitoringEnabled = clone._monitoringEnabled;
			_updateTime = (Boolean[,])clone._updateTime.Clone();
			_microsoftUpdateServiceEnabled = clone._microsoftUpdateServiceEnabled;
		}

		public WindowsUpdateMonitorServiceSettings(SerializationReader reader) : base(reader) {}

		public WindowsUpdateMonitorServiceSettings(SerializationInfo info, StreamingContext context) : base(info, context) {}

		/// <summary>
		/// Whether the service checks at the hours of <see cref="UpdateTime"/>; a check asked for (CheckNow) runs either way.
		/// </summary>
		public Boolean MonitoringEnabled
		{
			get { return _monitoringEnabled; }
			set { _monitoringEnabled = value; }
		}

		/// <summary>
		/// The hours of the week to check at, indexed [day, hour], day 0 being Monday.
		/// </summary>
		public Boolean[,] UpdateTime
		{
			get { return _updateTime; }
			set { _updateTime = value ?? new Boolean[DAYS_IN_A_WEEK, HOURS_IN_A_DAY]; }
		}

		/// <summary>
		/// True or False when the last check found Microsoft Update supported and on or off; Unknown when it is not
		/// supported or not checked yet.
		/// </summary>
		public TriState MicrosoftUpdateServiceEnabled
		{
			get { return _microsoftUpdateServiceEnabled; }
			set { _microsoftUpdateServiceEnabled = value; }
		}

		public override void SerializeObjectDataCallback(SerializationWriter writer)
		{
			writer.Write(_monitoringEnabled);
			writer.Write(UpdateManagerService.UpdateSettings.FormatUpdateTime(_updateTime));
			writer.Write((SByte)_microsoftUpdateServiceEnabled);
		}

		public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
		{
			if (version == VERSION)
			{
				_monitoringEnabled = reader.ReadBoolean(false);
				_updateTime = UpdateManagerService.UpdateSettings.ParseUpdateTime(reader.ReadString(null));
				_microsoftUpdateServiceEnabled = (TriState)reader.ReadSByte((SByte)TriState.Unknown);
			}
		}

		public override UInt32 Version
		{
			get { return VERSION; }
		}

		#region [IJSON members]

		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("MonitoringEnabled", _monitoringEnabled, true),
				writer.CreateAttributeSerializer("UpdateTime", UpdateManagerService.UpdateSettings.FormatUpdateTime(_updateTime), true),
				writer.CreateAttributeSerializer("MicrosoftUpdateServiceEnabled", (int)_microsoftUpdateServiceEnabled, true));
		}

		/// <summary>
		/// Reads whether the service checks and its hours; what the last check found is the service's own to set.
		/// </summary>
		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer("MonitoringEnabled", delegate(Boolean v) { _monitoringEnabled = v; }, _monitoringEnabled, true),
				reader.CreateAttributeDeserializer("UpdateTime", delegate(String v) { if (v != null) _updateTime = UpdateManagerService.UpdateSettings.ParseUpdateTime(v); }, null, true));
		}

		#endregion [IJSON members]

		#region [ICloneable<IPluginServiceSettings> members]

		public IPluginServiceSettings Clone()
		{
			return new WindowsUpdateMonitorServiceSettings(this);
		}

		#endregion [ICloneable<IPluginServiceSettings> members]

		public Boolean Validate()
		{
			return true;
		}
	}
}
