using System;

namespace PellaLor.Common.Plugin.v1.Client.Filter
{
	/// <summary>
	/// The different kind of license type that the pellalor license
	/// has to provide in order for the plug-in to be visible for the
	/// pellalor client
	/// </summary>
	[Flags]
	public enum MailFilterLicenseTypeRequiredEnum : int
	{
		/// <summary>
		/// No license type required
		/// </summary>
		None = 0x01,

		/// <summary>
		/// AntiSpam license type is required
		/// </summary>
		AntiSpam = 0x02,

		/// <summary>
		/// AntiVirus license type is required
		/// </summary>
		AntiVirus = 0x04,

		/// <summary>
		/// Any filter licence: anti-spam or anti-virus.
		/// </summary>
		AnyFilter = AntiSpam | AntiVirus,

		// The same types under the names their callers use.
		Normal = None,
		LicenseTypeEnum_GlobalLicense = None,
		Spam = AntiSpam,
		Antivirus = AntiVirus,
		ClienServerVirusCheck = AntiVirus,
		/// <summary>
		/// The name the enterprise administration's statistics web methods give the licence type of the total rows (the enterprise engine's
		/// statistics factory calls it <see cref="Normal"/>).
		/// </summary>
		Standard = None,

		/// <summary>
		/// The names the filters' administration controls (the mail filters', the enterprise engine's) give the licence type of their filter: the
		/// spam filters need <see cref="AntiSpam"/>, the antivirus filter <see cref="AntiVirus"/>.
		/// </summary>
		SenderFilter = AntiSpam,
		Security = AntiSpam,
		Company = AntiSpam,
		Advanced = AntiSpam,
		Premium = AntiSpam,
		CommunityPremiumLicense = AntiSpam,
		RelatedToOutboundDomains = AntiSpam,
		Extended = AntiSpam,
		GlobalFilter = AntiVirus,
		// The names the SMTP edition's filter list and dialog give the licences of its two products.
		PellaLorGatewayServer = AntiSpam,
		InfoServer = AntiSpam,
		VIRUSfighterServer = AntiVirus,
		VirusServer = AntiVirus,
		// the names the Exchange edition gives the licence of its greylisting and of its secure (antivirus) filters
		GreyListingFilter = AntiSpam,
		Secure = AntiVirus,
		// the name the Exchange edition's site gives the antivirus licence its licence helper checks
		VIRUSfighter = AntiVirus
	}
}
