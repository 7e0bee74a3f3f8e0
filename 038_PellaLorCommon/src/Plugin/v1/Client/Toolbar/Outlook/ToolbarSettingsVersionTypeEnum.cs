using System;

namespace PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook
{
	/// <summary>
	/// Enumerations describes different types of settings where the toobar version is changed
	/// </summary>
	public enum ToolbarSettingsVersionTypeEnum : int
	{
		/// <summary>
		/// Obsolete
		/// </summary>
		[ObsoleteAttribute("This type is obsolete; Use ToolbarSettingsVersionTypeEnum.AttachmentOnly instead", false)]
		BodyOnly = 0x01,

		/// <summary>
		/// Set body only mail filtering when accessing web server
		/// </summary>
		AttachmentOnly = 0x02,
		
		// Obsolete
		[ObsoleteAttribute("This type is obsolete; Use ToolbarSettingsVersionTypeEnum.AttachmentOnly instead", false)]
		BodyAndAttachment = 0x03,

		/// <summary>
		/// Setting for enabling/disabling end user web proxy client functionality
		/// </summary>
		WebProxy = 0x04
	}
}
