/*
 * Gives the base type-provider bootstrapper the MailboxSearchControl type by overriding its
 * mailbox-search control type method.
 */
using System;
using PellaLor.Common.Web.Controls.Bootstrapping;

namespace PellaLor.SMTP.Administration.Controls.Bootstrapping
{
	public sealed class SMTPTypeProviderBoostrapper : BaseTypeProviderBoostrapper
	{
		public SMTPTypeProviderBoostrapper()
		{
		}

		protected override Type GetMailboxSearchControlType()
		{
			return typeof(MailboxSearchControl);
		}
	}
}
