using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Web.Plugins.PageControl.QuarantineUnlock.WebMethods
{
	public sealed partial class QuarantineUnlockPageControlWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION>
	{
		/// <summary>
		/// Releases the quarantined mail of the user: the quarantine service delivers it to the user.
		/// </summary>
		private static void UnlockMail(Guid mailId, Guid userId)
		{
			ServerInteraction.UnlockQuarantinedEmails(new string[] { mailId.ToString("N") }, userId, MailDirectionEnum.Inbound);
		}
	}
}
