using PellaLor.Enterprise.Filters;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// Common interface for incoming messages procesors.
	/// </summary>
	public interface IMailProcessor
	{
		/// <summary>
		/// Determine if the SMTPSink should process this message.
		/// </summary>
		/// <param name="addrs">The recipients, reduced to only PellaLor recipients.</param>
		/// <returns>The length of array containing the actual disability, neg numbers indicates associated errors.</returns>
		int ShouldProcessMessage(ref string[] toAddrs, ref string fromAddrs);

		/// <summary>
		/// Called by SMTPSink to have the message processed by the filter modules
		/// </summary>
		/// <param name="fromAddr">The SMTP sender</param>
		/// <param name="toAddrs">The SMTP recipients</param>
		/// <param name="message">The raw message.</param>
		/// <returns>Filter result.</returns>
		FILTER_RESPONSE ProcessSMTPMessage(ref string messageID, ref string message, ref string fromAddr, ref string[] toAddrs, out string response); 
	}
}
