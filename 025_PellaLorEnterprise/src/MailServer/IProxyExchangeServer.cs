using PellaLor.Enterprise.MailServer;

namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Summary for IProxyExchangeServer.
	/// </summary>
	public interface IProxyExchangeServer : IExchangeServer
	{
        
        /// <summary>
        /// Determines whether the specified Microsoft Exchange Transport Service server shoud be exluded from rescan and toolbar preparatnion
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if the server should be excluded; otherwise, <c>false</c>.
        /// </returns>

        bool ExcludeScan();


		void Acknowledge(ACKNOWLEDGE_STATE state, string servername);
		bool IsAlive();
		/// <summary>
		/// Takes RSA exponent and modulus bytes, which let the returned credentials be protected
		/// with that public key.
		/// </summary>
		string[] GetCOMCredentials( byte[] exponent,byte[] modulus);
		bool VersionCheck(string versionnumber);
		bool[] IntegrationCheck();
		bool RegisterProxyExchangeClient(string servername);
		bool DeRegisterProxyExchangeClient(string servername);

		/// <summary>
		/// Returns a small signed status code for the cache lookup.
		/// </summary>
		sbyte CheckMessageInCache(string messageID);
		/// <summary>
		/// The obscurificated flag says whether content has already been transformed before it is
		/// stored.
		/// </summary>
		bool AddMessageToCache(string messageID, byte[] content, bool obscurificated);

		void ProcessProxyClientMessage(string messageUri);
		void ProcessProxyMessage(string messageUri, string messageID);
	}
}
