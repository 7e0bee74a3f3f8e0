namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Summary for ISinkMailMessage.
	/// </summary>
	public interface ISinkMailMessage : IMailMessage
	{
		string[] GetProcessResults();
	}
}
