using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.SMTP.Administration.Client;
using PellaLor.SMTP.Web.Controls.Administration;

namespace PellaLor.SMTP.Administration
{
	/// <summary>
	/// The site's connection to the administration interface of the SMTP service (SYNENOR) over IPC.
	/// </summary>
	internal static class SMTPAdministrationFactory
	{
		/// <summary>
		/// The administration interface, created on first use and kept for the site's lifetime.
		/// </summary>
		public static SMTPClientAdministrationInterface Current
		{
			get { return IPCClientInteractionFactory<PellaLor.Common.Web.Controls.Administration.IAdminInteraction, IPCAdministrationClientInteractionConfiguration, SMTPClientAdministrationInterface>.Current; }
		}
	}
}
