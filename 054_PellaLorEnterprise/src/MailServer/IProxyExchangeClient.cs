using System.Security.Cryptography;


namespace PellaLor.Enterprise.MailServer
{
    /// <summary>
    /// Description of IProxyExchangeClient interface.
    /// IProxyExchangeClient methods returns a byte value which follows
    /// the status code structure defined in bwgenerictypes.reg file
    /// The constant names defined for return value(s) are interface/return value
    /// specific therefore parameter name contains method name
    /// </summary>
    public interface IProxyExchangeClient : IExchangeServer
    {
        /// <summary>
        /// sets the PellaLor server name
        /// </summary>
        /// <param name="servername">the name of the PellaLor server</param>
        /// <param name="versionnumber">SEMEngine version</param>
        /// <returns>a byte value of status_code for set result<see cref="PellaLor.Enterprise.MailServer.Constants"/></returns>
        byte SetPellaLorServer(string servername, string versionnumber);

        /// <summary>
        /// Adds a rescan flag to the three store flags that IExchangeIntegrator.Integrate takes.
        /// </summary>
        bool Integrate(bool mailboxStore, bool publicFolderStore, bool smtp, bool rescan);

        bool RemoveIntegration();

        /// <summary>
        /// The update arrives as a byte array over the proxy channel rather than as a file path.
        /// </summary>
        bool RunUpdate(byte[] updateFile);

        bool Restart();

        /// <summary>
        /// Prepare toolbar for proxy exchange sever.
        /// </summary>
        /// <returns></returns>
        bool PrepareToolbar(string path, string content);
        /// <summary>
        /// Takes a path and no content, unlike PrepareToolbar, which takes both.
        /// </summary>
        bool RemoveToolbar(string path);
    }
}
