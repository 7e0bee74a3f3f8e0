namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Summary for IProxySinkMessage.
	/// </summary>
	public interface IProxySinkMessage : ISinkMailMessage
	{
		/// <summary>
		/// Sets the values that GetProcessResults returns.
		/// </summary>
		void SetProcessResults(string[] processResults);
	}
}
