using System;
using System.Collections;
using System.Collections.Generic;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Tests.Engine
{
	/// <summary>
	/// The usergroup directory of the harness's edition (as 017's MailGatewayUsergroupDirectoryProvider
	/// over its usergroup directory): it holds the default usergroup, whose system address sends the
	/// engine's notification mails.
	/// </summary>
	internal sealed class HarnessUsergroupDirectoryProvider : EnterpriseUsergroupDirectoryProvider
	{
		protected override IUsergroupDirectory CreateUsergroupDirectoryInstance()
		{
			HarnessUsergroupDirectory directory = new HarnessUsergroupDirectory();
			HarnessDirectoryUsergroup usergroup = new HarnessDirectoryUsergroup();
			usergroup.UsergroupID = PluginUsergroupConstants.DEFAULT_USERGROUPID;
			usergroup.Name = "Default";
			usergroup.DefaultLanguageID = 2057;
			usergroup.SystemFromAddress = EngineHarness.SYSTEM_FROM_ADDRESS;
			directory.Add(usergroup);
			return directory;
		}
	}

	internal sealed class HarnessUsergroupDirectory : IUsergroupDirectory
	{
		private readonly IReaderWriterLock _syncObject = new ReaderWriterLock();
		private readonly HarnessUsergroupList _usergroups = new HarnessUsergroupList();

		public IReaderWriterLock SyncObject { get { return _syncObject; } }
		public IUsergroupList Usergroups { get { return _usergroups; } }

		public Guid Add(IUsergroup usergroup)
		{
			if (usergroup.UsergroupID == Guid.Empty)
			{
				((HarnessDirectoryUsergroup)usergroup).UsergroupID = Guid.NewGuid();
			}
			_usergroups.Items.Add(usergroup);
			return usergroup.UsergroupID;
		}

		public void Remove(Guid usergroupID)
		{
			_usergroups.Items.RemoveAll(usergroup => usergroup.UsergroupID == usergroupID);
		}

		public bool ValidateUsergroupName(string usergroupName)
		{
			return !string.IsNullOrEmpty(usergroupName) && _usergroups.Items.TrueForAll(usergroup => usergroup.Name != usergroupName);
		}

		public bool IsClusterMaster { get { return true; } }
		public string[] ClusterObjectKeys { get { return new string[0]; } }
		public void OnClusterObjectUpdateCallback(string clusterObjectKey) { }

		public void Dispose()
		{
			_syncObject.Dispose();
		}
	}

	internal sealed class HarnessUsergroupList : Settings, IUsergroupList
	{
		public readonly List<IUsergroup> Items = new List<IUsergroup>();

		public int Count { get { return Items.Count; } }

		public IUsergroup GetUsergroup(Guid usergroupID)
		{
			return Items.Find(usergroup => usergroup.UsergroupID == usergroupID);
		}

		public IEnumerator<IUsergroup> GetEnumerator() { return Items.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	internal sealed class HarnessDirectoryUsergroup : Settings, IUsergroup
	{
		public Guid UsergroupID { get; set; }
		public string Name { get; set; }
		public int DefaultLanguageID { get; set; }
		public float StatisticalMoneyRatio { get; set; }
		public string StatisticalCurrencySymbol { get; set; }
		public string AdministrationModuleAddress { get; set; }
		public int AdministrationModulePort { get; set; }
		public string SystemFromAddress { get; set; }
		public string CompanyName { get; set; }
		public string CompanyContactFullName { get; set; }
		public string CompanyContactEmail { get; set; }
		public Guid[] PluginsAllowed { get; set; }
		public UserStateEnum DefaultUserState { get; set; }
		public IUsergroupCriteria Criteria { get; set; }
		public WildcardList TopDomains { get; set; }
		public bool EnableNewPluginsAutomatically { get; set; }
		public IUsergroupExtendedProperties ExtendedProperties { get; set; }
		public DateTime DeleteTime { get; set; }
		public TimeZoneTypeEnum TimeZoneType { get; set; }

		public bool Validate()
		{
			return UsergroupID != Guid.Empty && !string.IsNullOrEmpty(Name);
		}
	}
}
