namespace PellaLor.Common.Plugin.v1
{
	/// <summary>
	/// Describes the current invocation type of the plug-in method.
	/// </summary>
	public enum PluginInvokeTypeEnum : byte
	{
		/// <summary>
		/// Generic setter/getter call
		/// </summary>
		Generic = 0x00,

		/// <summary>
		/// Getter is invoked
		/// </summary>
		Getter = 0x01,

		/// <summary>
		/// Setter is invoked
		/// </summary>
		Setter = 0x02,

		/// <summary>
		/// Function is invoked, and is only meant to be invoked on the server
		/// </summary>
		ServerOnly = 0x03
	}


	/// <summary>
	/// Describes the nnouncement type when calling <i>SetSettings</i> plug-in function.
	/// </summary>
	public enum SetSettingsTypeEnum : byte
	{
		/// <summary>
		/// Store settings only at server local file system. Settings doesn't belong to plugin
		/// </summary>
		StoreOnly,

		/// <summary>
		/// Store and distribute settings. Settings doesn't belong to plugin
		/// </summary>
		StoreAndDistribute,

		/// <summary>
		/// Distribute settings only. Settings belongs to plugin and already are stored in it's resources
		/// </summary>
		DistributeOnly
	}
}
