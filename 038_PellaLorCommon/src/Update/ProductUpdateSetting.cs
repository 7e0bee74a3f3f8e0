using System;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Update
{
	/// <summary>
	/// Base class of the update settings of one updatable module (the product itself, a filter's
	/// data, an engine's definitions …): how its updates are started, when, and the engine that
	/// fetches and installs them. The update manager service keeps one per module in its
	/// <see cref="UpdateManagerService.UpdateSettings"/>.
	/// </summary>
	[Serializable]
	public abstract class ProductUpdateSetting : IJSONSerializableObject, IDisposable
	{
		#region constants
		private const int DAYS_IN_A_WEEK = 7;
		private const int HOURS_IN_A_DAY = 24;
		#endregion

		#region members
		private ProductUpdateInitiationTypeEnum _initiationType = ProductUpdateInitiationTypeEnum.Manual;
		private bool[,] _updateTime = new bool[DAYS_IN_A_WEEK, HOURS_IN_A_DAY];
		#endregion

		#region constructor
		protected ProductUpdateSetting()
		{
		}

		/// <summary>
		/// Copies the initiation type and the update times of another setting.
		/// </summary>
		protected ProductUpdateSetting(ProductUpdateSetting clone)
		{
			_initiationType = clone._initiationType;
			_updateTime = (bool[,])clone._updateTime.Clone();
		}
		#endregion

		#region properties
		/// <summary>
		/// Gets or sets how the module's updates are started.
		/// </summary>
		public ProductUpdateInitiationTypeEnum InitiationType
		{
			get { return _initiationType; }
			set { _initiationType = value; }
		}

		/// <summary>
		/// Gets or sets the hours an automatic update may run: a week of hour flags indexed
		/// [day, hour], day 0 being Monday.
		/// </summary>
		public bool[,] UpdateTime
		{
			get { return _updateTime; }
			set { _updateTime = value ?? new bool[DAYS_IN_A_WEEK, HOURS_IN_A_DAY]; }
		}

		/// <summary>
		/// Gets whether the setting takes part in the update settings (is listed, checked and
		/// scheduled).
		/// </summary>
		public virtual bool IncludeUpdateSettings
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the order in which the module is updated among others due at the same time;
		/// lower first.
		/// </summary>
		public virtual int UpdateOrder
		{
			get { return 0; }
		}

		/// <summary>Gets the kind of update.</summary>
		public abstract ProductUpdateTypeEnum UpdateType { get; }

		/// <summary>Gets the GUID of the updated module.</summary>
		public abstract Guid ModuleGUID { get; }

		/// <summary>Gets the version of the module that is installed, as a number.</summary>
		public abstract long ProductVersionNumber { get; }

		/// <summary>
		/// Gets the last-seen number the module already has: the update server offers only files
		/// above it. By default the installed version number.
		/// </summary>
		public virtual long LastSeenNumber
		{
			get { return ProductVersionNumber; }
		}
		#endregion

		#region methods
		/// <summary>
		/// Creates the engine that fetches and installs the module's updates.
		/// </summary>
		public abstract ProductUpdateEngine CreateProductUpdateEngine();

		/// <summary>
		/// How many updates of the product were missed, which the SMTP edition's notification manager reports once
		/// it passes <see cref="MissedUpdateCountNotificationThreshold"/>. Nothing counts them: none.
		/// </summary>
		public virtual int MissedUpdateCount
		{
			get { return 0; }
		}

		/// <summary>
		/// The number of missed updates above which the notification manager warns; 0 turns the warning off.
		/// </summary>
		public virtual int MissedUpdateCountNotificationThreshold
		{
			get { return 0; }
		}

		/// <summary>
		/// Gets the name under which the update server knows the module: its GUID.
		/// </summary>
		public virtual string BuildToolkitUpdateProductName()
		{
			return ModuleGUID.ToString("D").ToUpperInvariant();
		}

		/// <summary>
		/// Gets a copy of the setting.
		/// </summary>
		public virtual ProductUpdateSetting Clone()
		{
			ProductUpdateSetting clone = (ProductUpdateSetting)MemberwiseClone();
			clone._updateTime = (bool[,])_updateTime.Clone();
			return clone;
		}

		/// <summary>Gets the full name of the module in the given language.</summary>
		public abstract string GetModuleFullName(int languageID);

		/// <summary>Gets the description of the module in the given language.</summary>
		public abstract string GetModuleDescription(int languageID);

		/// <summary>
		/// The setting holds nothing to release; the enterprise administration's update dialog disposes the copy it has shown.
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// True when the initiation type is one the update manager knows.
		/// </summary>
		public bool Validate()
		{
			return Enum.IsDefined(typeof(ProductUpdateInitiationTypeEnum), _initiationType);
		}
		#endregion

		#region IJSONSerializableObject members
		/// <summary>
		/// Writes the module's GUID, how its updates are started and its update hours (as the update
		/// settings write them).
		/// </summary>
		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("ModuleGUID", ModuleGUID, true),
				writer.CreateAttributeSerializer("InitiationType", (int)_initiationType, true),
				writer.CreateAttributeSerializer("UpdateTime", UpdateManagerService.UpdateSettings.FormatUpdateTime(_updateTime), true));
		}

		/// <summary>
		/// Reads how the module's updates are started and its update hours; what the JSON leaves
		/// out stays as it is.
		/// </summary>
		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer("InitiationType", delegate(int v) { _initiationType = (ProductUpdateInitiationTypeEnum)v; }, (int)_initiationType, true),
				reader.CreateAttributeDeserializer("UpdateTime", delegate(string v) { if (v != null) _updateTime = UpdateManagerService.UpdateSettings.ParseUpdateTime(v); }, null, true));
		}
		#endregion
	}
}
