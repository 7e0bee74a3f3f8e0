namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService
{
	/// <summary>
	/// The names the service's catch-all grid gives the texts of <see cref="ExtendedSMTPFilteringTextResource"/>.
	/// </summary>
	internal static class SMTPFilteringTextType
	{
		internal const int CatchAllMailboxDomainsHead = ExtendedSMTPFilteringTextResource.TextIDDomains;
	}
}
