namespace PellaLor.Common.Plugin.v1.Client.Filter
{
	/// <summary>
	/// Different kind of settings types fot the mail plug-in
	/// </summary>
	public enum MailFilterSettingsTypeEnum : int
	{
		/// <summary>
		/// Settings created from user level
		/// </summary>
		UserSettings = 0x01,
		
		/// <summary>
		/// Settings created from global level
		/// </summary>
		GlobalSettings = 0x02,

		User = UserSettings,
		USER_SETTINGS = UserSettings,
		Global = GlobalSettings,
		SERVER_SETTINGS = GlobalSettings,
		// The names of the SMTP edition's mail processor, which looks for the user's own (extended) settings first,
		// then for the policy's
		Extended = UserSettings,
		Custom = GlobalSettings
	}
}
