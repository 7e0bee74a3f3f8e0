namespace PellaLor.Common.Plugin.v1.Server
{
	/// <summary>
	/// All system plugins must implement this interface
	/// </summary>
	public interface ISystemPlugin
	{
		/// <summary>
		/// Determines if the module should be shown in GUI
		/// when a user is browsing available modules. System resources
		/// are often not visible in GUI
		/// </summary>
		/// <see cref="PellaLor.Common.Plugin.v1.IPluginModule.GetModuleFullName" />
		/// <see cref="PellaLor.Common.Plugin.v1.IPluginModule.GetModuleDescription" />
		bool Visible { get; }
	}
}
