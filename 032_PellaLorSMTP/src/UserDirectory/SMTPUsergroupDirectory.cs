/*
 * Adapts the base usergroup directory to this product. When default usergroups are built, it fills
 * in administration-site, sender and company details. It also keeps the SMTP license manager's
 * usergroup list in step with usergroups being created and deleted. Both the create and delete
 * overrides run the base operation and the license update inside one writer lock on the base
 * SyncObject.
 */
using System;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Platform.Webserver;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.SMTP.License;

namespace PellaLor.SMTP.UserDirectory
{
	/// <summary>
	/// Directory containing usergroups for PellaLor SMTP
	/// </summary>
	public sealed class SMTPUsergroupDirectory : UsergroupDirectory
	{
		#region // Constructors //
		internal SMTPUsergroupDirectory()
		{
			// nop
		}
		#endregion
		
		#region // Methods //
		protected override IUsergroupList CreateDefaultUsergroupList()
		{
			// Every usergroup from the base list gets the engine address, the solution website
			// port and a fixed system sender address. Only the default and global groups receive
			// company name and contact data, and only the default group is renamed to the company
			// name.
			IUsergroupList list = base.CreateDefaultUsergroupList();
			foreach(IUsergroup ug in list)
			{
				ug.AdministrationModuleAddress = "http://" + Engine.Current.EngineAddress;
				ug.AdministrationModulePort = WebserverConfigurationFactory.Current.GetWebserverConfiguration().GetSolutionWebsitePort();
				ug.SystemFromAddress = "noreply@mailfilter.example";
				if(ug.UsergroupID == PluginUsergroupConstants.DEFAULT_USERGROUPID || ug.UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
				{
					if(ug.UsergroupID == PluginUsergroupConstants.DEFAULT_USERGROUPID)
					{
						ug.Name = Common.Configuration.CompanyName;
					}
					ug.CompanyName = Common.Configuration.CompanyName;
					ug.CompanyContactFullName = Common.Configuration.CompanyContact;
					ug.CompanyContactEmail = Common.Configuration.CompanyEmail;
				}
			}
			return list;
		}
		
		protected override void CreateUsergroup(IUsergroup usergroup, bool distribute)
		{
			using(ReaderWriterLockManager lockManager = new ReaderWriterLockManager(base.SyncObject, ReaderWriterLockTypeEnum.Writer))
			{
				base.CreateUsergroup(usergroup, distribute);
				// Checking first means that creating a usergroup whose ID is already licensed does
				// not add a second entry to the license list.
				if(!SMTPLicenseManagementFactory.Current.UsergroupInList(usergroup.UsergroupID))
				{
					SMTPLicenseManagementFactory.Current.AddNewUsergroup(usergroup.UsergroupID);
				}
			}
		}
		
		protected override void DeleteUsergroup(Guid usergroupID, bool distribute)
		{
			using(ReaderWriterLockManager lockManager = new ReaderWriterLockManager(base.SyncObject, ReaderWriterLockTypeEnum.Writer))
			{
				// The license entry is removed before the base delete, and both steps run under
				// the same writer lock.
				SMTPLicenseManagementFactory.Current.RemoveUsergroup(usergroupID);
				base.DeleteUsergroup(usergroupID, distribute);
			}
		}
		#endregion
	}
}
