using System;
namespace PellaLor.Common.Plugin.v1.UserDirectory
{
	/// <summary>
	/// Contract that describes solution's usergroup settings
	/// </summary>
	public interface IPluginUsergroup
	{
		/// <summary>
		/// Usergroup unique global identifier
		/// </summary>
		Guid UsergroupID { get; }

		/// <summary>
		/// Usergroup name
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Usergroup's language ID
		/// </summary>
		int DefaultLanguageID { get; }

		/// <summary>
		/// Solution administration module network address
		/// </summary>
		string AdministrationModuleAddress { get; }

		/// <summary>
		/// Solution administration module network port
		/// </summary>
		int AdministrationModulePort { get; }

		/// <summary>
		/// Solution espam filter configuration for system announce email (SMTP sender)
		/// </summary>
		string SystemFromAddress { get;	 }

		/// <summary>
		/// Usergroup time zone setting
		/// </summary>
		TimeZoneTypeEnum TimeZoneType { get; }
	}
}
