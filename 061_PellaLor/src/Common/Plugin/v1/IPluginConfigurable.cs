using System.Runtime.InteropServices;

namespace PellaLor.Common.Plugin.v1
{
	/// <summary>
	/// Defines a custom settings class providing mandatory settings when the type containing this interface
	/// supports an external user interface for its settings.
	/// </summary>
	[ComVisible(false)]
	public interface IPluginConfigurable<TSETTINGS> where TSETTINGS : ISettings
	{
		/// <summary>
		/// Gets the settings for the plugin
		/// </summary>
		TSETTINGS GetSettings();

		/// <summary>
		/// Updates the plugin settings
		/// </summary>
		/// <param name="settings">the updated settings</param>
		void SetSettings(TSETTINGS settings);
	}
}
