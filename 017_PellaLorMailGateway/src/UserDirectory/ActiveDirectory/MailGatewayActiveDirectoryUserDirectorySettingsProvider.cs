/*
 * Settings provider that ties the gateway's Active Directory users to
 * MailGatewayActiveDirectoryUserDirectorySettings. All its behaviour comes from the generic base
 * class.
 */
using System.DirectoryServices;

using PellaLor.Common.Diagnostics;
using PellaLor.Enterprise.UserDirectory.ActiveDirectory;

namespace PellaLor.MailGateway.UserDirectory.ActiveDirectory
{
    /// <summary>
    /// Summary description for MailGatewayActiveDirectoryUserDirectorySettingsProvider.
    /// </summary>
    internal sealed class MailGatewayActiveDirectoryUserDirectorySettingsProvider : EnterpriseActiveDirectoryUserDirectorySettingsProviderEx<IMailGatewayActiveDirectoryUser, MailGatewayActiveDirectoryUserDirectorySettings>
    {
        #region Constructors

        /// <summary>
        /// Adds nothing beyond what the base class constructor does.
        /// </summary>
        internal MailGatewayActiveDirectoryUserDirectorySettingsProvider()
        {
        }
        #endregion
    }
}
