/*
 * Extends IExchangeServer with proxy client calls for server registration, integration with a
 * rescan flag, removal, updates from raw bytes, restart, and toolbar files.
 */
namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Summary for IProxyExchangeClient.
	/// </summary>
	public interface IProxyExchangeClient : IExchangeServer
	{
		byte SetPellaLorServer(string servername, string versionnumber);
		bool Integrate(bool mailboxStore, bool publicFolderStore, bool smtp, bool rescan);
		bool RemoveIntegration();
		bool RunUpdate(byte[] updateFile);
		bool Restart();

		bool PrepareToolbar(string path, string content);
		bool RemoveToolbar(string path);
	}
}
