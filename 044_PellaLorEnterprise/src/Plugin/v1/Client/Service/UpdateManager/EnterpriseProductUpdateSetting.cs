using System;
using PellaLor.Common;
using PellaLor.Common.Update;
using PellaLor.Enterprise.Plugin.v1.Client.Service.UpdateManager.Resources.Text;

namespace PellaLor.Enterprise.Plugin.v1.Client.Service.UpdateManager
{
	/// <summary>
	/// Defines the update settings for the product itself.
	/// </summary>
	[Serializable]
	public sealed class EnterpriseProductUpdateSetting : ProductUpdateSetting
	{
		/// <summary>
		/// The GUID string is parsed each time an instance is built; a malformed value throws
		/// FormatException.
		/// </summary>
		private readonly Guid UPDATE_GUID = new Guid(WhitelabelConfiguration.ProductUpdateGuid);

		#region C# Constructors (2)

		/// <summary>
		/// Initializes a new instance of the <see cref="EnterpriseProductUpdateSetting"/> class
		/// </summary>
		public EnterpriseProductUpdateSetting()
			: base()
		{
			;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EnterpriseProductUpdateSetting"/> class
		/// </summary>
		private EnterpriseProductUpdateSetting(EnterpriseProductUpdateSetting clone)
			: base(clone)
		{
			;
		}
		#endregion C# Constructors

		#region C# Properties (5)

		/// <summary>
		/// Gets a value indicating whether the specified settings instance should be included when
		/// update settings are sent to the update script.
		/// </summary>
		public override bool IncludeUpdateSettings
		{
			// In a cluster these settings are left out of the update script, which also keeps the
			// product from being auto-scheduled.
			get { return !EnterpriseConfiguration.IsCluster; }
		}

		/// <summary>
		/// Gets the update order sequence for the current setting.
		/// </summary>
		/// <value>The update order.</value>
		public override int UpdateOrder
		{
			// The lowest possible order puts this update ahead of every other product setting.
			get { return Int32.MinValue; }
		}

		/// <summary>
		/// Gets the type of update.
		/// </summary>
		public override ProductUpdateTypeEnum UpdateType
		{
			get { return ProductUpdateTypeEnum.WinMSI; }
		}

		/// <summary>
		/// Gets Guid of the product update.
		/// </summary>
		public override Guid ModuleGUID
		{
			get { return UPDATE_GUID; }
		}
		/// <summary>
		/// Gets the version of the product that the settings serves.
		/// </summary>
		/// <value>The product version number.</value>
		public override long ProductVersionNumber
		{
			// The version is fixed in code and must be changed by hand for each release.
			get { return Conversion.ConvertVersionNumberToLong("5.0.7.6"); }
		}
		#endregion C# Properties

		#region C# Methods (4)

		/// <summary>
		/// Creates and initializes a new instance of a <see cref="ProductUpdateEngine"/>.
		/// </summary>
		/// <returns>
		/// Instance of a <see cref="ProductUpdateEngine"/>.
		/// </returns>
		public override ProductUpdateEngine CreateProductUpdateEngine()
		{
			return new EnterpriseProductUpdateEngine();
		}

		/// <summary>
		/// Gets a clone of the current instance.
		/// </summary>
		/// <returns>Returns a clone of the current instance.</returns>
		public override ProductUpdateSetting Clone()
		{
			// Uses the private copy constructor so that the base class copies its own state.
			return new EnterpriseProductUpdateSetting(this);
		}

		/// <summary>
		/// Gets full name of module to update.
		/// </summary>
		/// <param name="languageID">The language ID.</param>
		/// <returns>Returns full name of module.</returns>
		public override string GetModuleFullName(int languageID)
		{
			return EnterpriseProductUpdateSettingTextResources.GetText(languageID,
				EnterpriseProductUpdateSettingTextResources.TextIDUpdateModuleFullName);
		}

		/// <summary>
		/// Gets a description of the module.
		/// </summary>
		/// <param name="languageID">The language ID.</param>
		/// <returns>Returns full description of module.</returns>
		public override string GetModuleDescription(int languageID)
		{
			return EnterpriseProductUpdateSettingTextResources.GetText(languageID,
				EnterpriseProductUpdateSettingTextResources.TextIDUpdateModuleFullDescription);
		}
		#endregion C# Methods            
	}
}
