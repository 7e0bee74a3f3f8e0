/*
 * Supplies the mail gateway's usergroup directory to the enterprise provider by overriding its
 * factory method for the directory instance.
 */
using PellaLor.Enterprise.UserDirectory;

using PellaLor.Common.UserDirectory;

namespace PellaLor.MailGateway.UserDirectory
{
    #region IDomainDirectoryProvider Interface

    internal sealed class MailGatewayUsergroupDirectoryProvider : EnterpriseUsergroupDirectoryProvider
    {
        #region Contstructo

        internal MailGatewayUsergroupDirectoryProvider()
        {
        }
        #endregion

        #region Overriden Methods

        protected override IUsergroupDirectory CreateUsergroupDirectoryInstance()
        {
            return new MailGatewayUsergroupDirectory();
        }
        #endregion
    }
    #endregion

}
