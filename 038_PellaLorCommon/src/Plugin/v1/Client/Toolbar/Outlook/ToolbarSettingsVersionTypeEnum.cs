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
		WebProxy = 0x04,

		/// <summary>
		/// The names the Exchange edition gives the ways a toolbar's configuration arrives: in the mail's attachment
		/// (or its body, obsolete), handled while the sink waits (Sync), handed to the service to handle later (Async), or
		/// over the web proxy
		/// </summary>
		AttachmentVersion = AttachmentOnly,
		BodyVersion = 0x01,
		Sync = AttachmentOnly,
		Async = 0x05,
		AsyncOverWebProxy = WebProxy,
		// the names the Exchange transport agents give the body and the attachment versions of a toolbar's mail
		Version1 = BodyVersion,
		Version2 = AttachmentVersion
	}
}
