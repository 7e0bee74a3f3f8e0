/*
 * Supplies the enterprise user-directory base class with mail-gateway versions of its directory
 * and its settings provider, picked by the configured user-directory type: a database-backed one
 * or an Active Directory one.
 */
using PellaLor.Common.Resources;
using PellaLor.Enterprise;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.MailGateway.UserDirectory.ActiveDirectory;
using PellaLor.MailGateway.UserDirectory.DatabaseDirectory;

namespace PellaLor.MailGateway.UserDirectory
{
    internal sealed class MailGatewayUserDirectoryProvider
        : EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>
    {
        internal MailGatewayUserDirectoryProvider()
        {
        }

        /// <summary>
        /// Database and ActiveDirectory each map to their mail-gateway directory; any other
        /// configured type returns null.
        /// </summary>
        protected override IMailGatewayUserDirectory<IMailGatewayUser> CreateEnterpriseDirectory()
        {
            switch (EnterpriseConfiguration.UserDirectoryType)
            {
                case UserDirectoryTypeEnum.Database:
                    return new MailGatewayDatabaseUserDirectory();
                case UserDirectoryTypeEnum.ActiveDirectory:
                    return new MailGatewayActiveDirectoryUserDirectory();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Uses the same switch on the configured type as `CreateEnterpriseDirectory`, so the
        /// settings provider matches the directory kind; other types again yield null.
        /// </summary>
        protected override IEnterpriseUserDirectorySettingsProvider CreateEnterpriseUserDirectorySettingsProvider()
        {
            switch (EnterpriseConfiguration.UserDirectoryType)
            {
                case UserDirectoryTypeEnum.Database:
                    return new MailGatewayDatabaseUserDirectorySettingsProvider();
                case UserDirectoryTypeEnum.ActiveDirectory:
                    return new MailGatewayActiveDirectoryUserDirectorySettingsProvider();
                default:
                    return null;
            }
        }
    }
}
