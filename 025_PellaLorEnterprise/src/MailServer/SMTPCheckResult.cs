namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// What the engine's SMTP check (IExchangeServer.DoSMTPCheck) tells an SMTP sink or transport agent about a mail:
	/// nothing to do, a mail to local users to filter (whose content the verdict may replace), or a local user's mail
	/// out, filtered and sent on as it is.
	/// </summary>
	public enum SMTPCheckResult
	{
		None = 0,
		Local = 1,
		LocalFiltered = 2
	}
}
