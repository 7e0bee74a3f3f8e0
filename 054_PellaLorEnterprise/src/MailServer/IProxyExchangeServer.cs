using System;



namespace PellaLor.Enterprise.MailServer
{
    /// <summary>
    /// the status of running process on the ProxyExchangeClient
    /// </summary>
    [Serializable]
    public enum ACKNOWLEDGE_STATE : byte
    {
        /// <summary>
        /// No values are set, so the members are numbered in order from 0 and each check has an OK
        /// state and a state that asks for action; inserting a member changes every value after it.
        /// </summary>
        CREDENTIALS_OK, CREDENTIALS_UPDATE_NEEDED,
        VERSION_CHECK_OK, VERSION_CHECK_UPDATE_NEEDED,
        INTEGRATION_CHECK_OK, INTEGRATION_CHECK_INTEGRATION_STATE_NEEDED,
        // The names the Exchange connector gives the states a proxy client acknowledges.
        NeedConfig = CREDENTIALS_UPDATE_NEEDED,
        NeedUpdate = VERSION_CHECK_UPDATE_NEEDED,
        NeedIntegration = INTEGRATION_CHECK_INTEGRATION_STATE_NEEDED,
        CLIENT_READY_FOR_INTEGRATION = INTEGRATION_CHECK_OK
    }

    /// <summary>
    /// Description of the IProxyExchangeServer interface.
    /// the IProxyExchangeServer methods collectively return a value which is a byte on the "const_status_code" enum
    /// within the bwgenericstypes.enr file
    /// this means the contained methods which are named after such that we can ascertain context
    /// from within the source
    /// </summary>
    public interface IProxyExchangeServer : IExchangeServer
    {
        bool ExcludeScan();

        void Acknowledge(ACKNOWLEDGE_STATE state, string servername);
        bool IsAlive();
        /// <summary>
        /// The RSA exponent and modulus are passed separately, as the raw bytes of a public key.
        /// </summary>
        string[] GetCOMCredentials(byte[] exponent, byte[] modulus);
        bool VersionCheck(string versionnumber);
        bool[] IntegrationCheck();
        bool RegisterProxyExchangeClient(string servername);
        bool DeRegisterProxyExchangeClient(string servername);

        /// <summary>
        /// Returns an sbyte rather than a bool, so the result may hold more than two states,
        /// including negative ones.
        /// </summary>
        sbyte CheckMessageInCache(string messageID);

        //added for saving bandwidth consumption
        bool AddMessageToCache(string messageID, byte[] content, bool obscurificated);

        void ProcessProxyClientMessage(string messageUri);
        void ProcessProxyMessage(string messageUri, string messageID);
    }
}
