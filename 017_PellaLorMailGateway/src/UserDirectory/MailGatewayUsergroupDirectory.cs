/*
 * Adapts the shared usergroup directory to the mail gateway. Default usergroups receive this
 * engine's web administration address, port and sender address. Creating or deleting a usergroup
 * also updates the enterprise license list. Both of these steps run under the directory's writer
 * lock, so no other holder of that lock runs between the directory change and the license change.
 */
using System;

using PellaLor.Enterprise.License;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.License;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Platform.Webserver;
using PellaLor.Common.Threading;

namespace PellaLor.MailGateway.UserDirectory
{
    internal sealed class MailGatewayUsergroupDirectory : UsergroupDirectory
    {
        internal const string EVENTTAG_BEFORE_USERGROUP_DELETE = "USERGROUPDIRECTORYBEFOREDELETE";

        #region Contructors

        internal MailGatewayUsergroupDirectory()
        {
        }

        #endregion

        #region Overriden Methods

        protected override IUsergroupList CreateDefaultUsergroupList()
        {
            IUsergroupList defaultUsergroupList = base.CreateDefaultUsergroupList();

            foreach (IUsergroup defaultUsergroup in defaultUsergroupList)
            {
                defaultUsergroup.AdministrationModuleAddress = "http://" + MailGatewayEngine.Current.EngineAddress;
                defaultUsergroup.AdministrationModulePort = WebserverConfigurationFactory.Current.GetWebserverConfiguration().GetSolutionWebsitePort();
                defaultUsergroup.SystemFromAddress = WhitelabelConfiguration.ProductDefaultFromEmailAddress;

	            // Only the default and global usergroups receive the company details from
	            // Configuration, and only the default one is also renamed after the company.
	            if ((defaultUsergroup.UsergroupID == PellaLor.Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.DEFAULT_USERGROUPID) ||
	                (defaultUsergroup.UsergroupID == PellaLor.Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID))
	            {
                    if (defaultUsergroup.UsergroupID == PellaLor.Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.DEFAULT_USERGROUPID)
                    {
                        defaultUsergroup.Name = Configuration.CompanyName;
                    }
                    defaultUsergroup.CompanyName = Configuration.CompanyName;
                    defaultUsergroup.CompanyContactFullName = Configuration.CompanyContact;
                    defaultUsergroup.CompanyContactEmail = Configuration.CompanyEmail;
	            }
            }

            return defaultUsergroupList;
        }

        protected override void CreateUsergroup(IUsergroup usergroup, bool distribute)
        {
            using (var l = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                base.CreateUsergroup(usergroup, distribute);

                // The license list is checked first, so a usergroup it already holds is not added
                // a second time.
                EnterpriseLicenseManagementProvider licenseProvider = ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true);

                if (licenseProvider.Current.UsergroupInList(usergroup.UsergroupID) == false)
                {
                    licenseProvider.Current.AddNewUsergroup(usergroup.UsergroupID);
                }
            }
        }

        protected override void DeleteUsergroup(Guid usergroupID, bool distribute)
        {
            using (var l = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                EnterpriseLicenseManagementProvider licenseProvider = ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true);
                // The license entry is removed before the base deletion, and both happen inside
                // the same writer lock.
                licenseProvider.Current.RemoveUsergroup(usergroupID);

                base.DeleteUsergroup(usergroupID, distribute);
            }
        }
        #endregion
    }
}
