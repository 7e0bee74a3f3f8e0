using System;

namespace PellaLor.Common.Plugin.v1
{
	/// <summary>
	/// All plug-ins must implement this interface
	/// </summary>
	public interface IPluginModule : IDisposable
	{
		/// <summary>
		/// Returns the name of the module
		/// </summary>
		/// <param name="languageID">Language ( ISO 639-1)</param>
		/// <returns>module name</returns>
		string GetModuleDescription(int languageID);

		/// <summary>
		/// Returns full path  of the module
		/// </summary>
		/// <param name="languageID">Language ( ISO 639-1)</param>
		/// <returns>module url</returns>
		string GetModuleFullName(int languageID);

		/// <summary>
		/// The global unique identifier of the module
		/// </summary>
		Guid ModuleGUID
		{
			// Read-only identifier; implementations should return the same value for every call,
			// since the host tells modules apart by it across languages and loads.
			get;
		}
	}
}
