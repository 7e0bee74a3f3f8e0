/*
 * Declares the setup operations that integrate the product with Exchange through PowerShell. They
 * set and test PowerShell credentials, grant impersonation, public-folder owner and mailbox
 * rights, and register, unregister or check transport routing agents. Most calls take the target
 * Exchange version and return a bool. The authentication type passed to SetPowershellCredentials
 * can be read back through PowerShellAuthenticationType, and an Exception property sits alongside.
 */
using System;
using System.Security;

using Microsoft.Win32;

using PellaLor.Common;
using PellaLor.Common.Core;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Windows;
using PellaLor.Exchange.Platform.Exchange.Server;


namespace PellaLor.Exchange.Platform.Exchange.Transport
{
    public interface ITransportRegistrationProvider
    {
        bool TestPowershellConnection(ExchangeServerVersionEnum exchangeServerVersion);
        void SetPowershellCredentials(Uri powerShellUri, String username, SecureString password, int powerShellAuthenticationType);
        bool AddImpersonationRights(ExchangeServerVersionEnum exchangeServerVersion, String username);
        bool AddPublicFolderOwnerRights(String publicFolderPath, String server, String username, ExchangeServerVersionEnum exchangeServerVersion);
        bool AddMailboxPermission(String mailbox, String username, ExchangeServerVersionEnum exchangeServerVersion);
        bool CheckMailboxPermission(String mailbox, String username, ExchangeServerVersionEnum exchangeServerVersion);

        /// <summary>
        /// Returns an enum rather than a bool, so it can tell a missing integration from an invalid
        /// registration.
        /// </summary>
        TransportRegistrationIntegrationStatusEnum CheckIntegrationStatus(String registrationName, ExchangeServerVersionEnum exchangeServerVersion);
        bool RegisterRoutingAgent(String registrationName, Type serviceHandlerType, ExchangeServerVersionEnum exchangeServerVersion);
        bool UnRegisterRoutingAgent(String registrationName, Type serviceHandlerType, ExchangeServerVersionEnum exchangeServerVersion);

        Exception Exception { get; }
        int PowerShellAuthenticationType { get; }
    }
}
