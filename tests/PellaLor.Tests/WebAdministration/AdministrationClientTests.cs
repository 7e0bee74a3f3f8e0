using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using PellaLor.Common;
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Datatypes;
using PellaLor.Common.License;
using PellaLor.Common.Net.Rss;
using PellaLor.Common.Platform.IPC.Server;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Update;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Web.Controls.WebServices;
using PellaLor.Enterprise.License;
using PellaLor.Tests.Engine;
using Xunit;

namespace PellaLor.Tests.WebAdministration
{
	/// <summary>
	/// The service's side of the administration calls, as the editions' administration objects answer them
	/// (EnterpriseAdministration waits, with 042's ServerAdministrationInterface, for the usergroup directory
	/// base): the licence calls go to the edition's licence management; the rest is not asked here.
	/// </summary>
	public sealed class LicenseAdministrationServer : IPCServerInteractionEngine, IAdminInteraction
	{
		private readonly int _port;

		public LicenseAdministrationServer(int port)
			: base(WhitelabelConfiguration.EngineRemotingApplicationName)
		{
			_port = port;
		}

		protected override int IpcTcpPortNumber
		{
			get { return _port; }
		}

		public LicenseDataList GetLicenseData()
		{
			return ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true).Current.GetLicenseData();
		}

		public bool AvailabilityTest() { return true; }

		private static Exception NotAsked() { return new NotSupportedException("not asked by this test"); }

		public bool UseProductKey(LicenseKeyTypeEnum type, string licenseKey, int languageLCID, Guid usergroupID, out string processMessage) { throw NotAsked(); }
		public string[] GetExternalLicenseText() { throw NotAsked(); }
		public long GetPerformanceValue(byte type) { throw NotAsked(); }
		public ADGroupList GetActiveDirectoryGroups() { throw NotAsked(); }
		public WebServiceSecuritySettingsList GetWebServiceSecuritySettings() { throw NotAsked(); }
		public Triplet<string, string, int>[] GetWebserviceMethodDescription(bool reload) { throw NotAsked(); }
		public Dictionary<string, Type> GetWebserviceList() { throw NotAsked(); }
		public List<Pair<string, Guid>> GetPluginList() { throw NotAsked(); }
		public void ClearCache() { throw NotAsked(); }
		public void ForceLogin(Guid usergroupID) { }
		public void UserLoggedIn(Guid usergroupID, Guid uniqueUserID) { }
		public bool UnblockForcefullyBlockedInstallation(string code) { throw NotAsked(); }
		public IUsergroupList GetUsergroups() { throw NotAsked(); }
		public Guid CreateUsergroup(IUsergroup usergroup) { throw NotAsked(); }
		public void DeleteUsergroup(Guid usergroupID) { throw NotAsked(); }
		public void UpdateUsergroup(IUsergroup usergroup) { throw NotAsked(); }
		public bool ValidateUsergroupName(string usergroupName) { throw NotAsked(); }
		public void SendEmail(SupportContactTypeEnum type, string from, string subject, string body, bool sendCopy) { throw NotAsked(); }
		public void SendDeletedByUserEmail(Guid usergroupID, Guid mailboxID) { throw NotAsked(); }
		public void SendTestSpamMail(Guid uniqueUserID) { throw NotAsked(); }
		public void SendTestSpamMail(string emailAddress) { throw NotAsked(); }
		public ISettings GetUpdateManagerSettings() { throw NotAsked(); }
		public void SetUpdateManagerSettings(ISettings settings) { throw NotAsked(); }
		public void CheckForUpdate(Guid productUpdateGUID, int languageID, out bool isUpdateAvailable, out string updateDescription) { throw NotAsked(); }
		public void InitiateUpdate(Guid productUpdateGUID, bool async) { throw NotAsked(); }
		public UpdateManagerStateEnum GetUpdateManagerState() { throw NotAsked(); }
		public bool GetLatestNews(int languageId, out IRssItemList itemList, out string rssFeedUri) { throw NotAsked(); }
		public void LogException(Exception ex) { throw NotAsked(); }
		public void LogExceptionMessage(string message) { throw NotAsked(); }
		public object PluginMethodInvocation(Guid moduleGUID, string methodName, object[] parameters, bool returnValueExpected) { throw NotAsked(); }
		public object PolicyPluginMethodInvocation(Guid policyGUID, Guid moduleGUID, MailDirectionEnum mailDirection, string methodName, object[] parameters) { throw NotAsked(); }
		public PluginUserList GetPluginUserList(Guid usergroupID) { throw NotAsked(); }
		public IPluginUsergroupList GetPluginUsergroupList() { throw NotAsked(); }
		public QuarantinedEmailContent GetQuarantinedEmailContent(string mailID, Guid uniqueUserID, MailDirectionEnum mailDirection) { throw NotAsked(); }
		public QuarantinedEmailInfoList GetQuarantinedEmailList(Guid uniqueUserID, MailDirectionEnum mailDirection) { throw NotAsked(); }
		public void DeleteQuarantinedEmails(IEnumerable<string> mailIDs, Guid uniqueUserID, MailDirectionEnum mailDirection) { throw NotAsked(); }
		public void UnlockQuarantinedEmails(IEnumerable<string> mailIDs, Guid uniqueUserID, MailDirectionEnum mailDirection) { throw NotAsked(); }
		public void EmptyQuarantine(Guid uniqueUserID, MailDirectionEnum mailDirection) { throw NotAsked(); }
		public byte[] GetQuarantinedEmailData(string mailID, Guid uniqueUserID, MailDirectionEnum mailDirection) { throw NotAsked(); }
	}

	[Collection("Process state")]
	public class AdministrationClientTests
	{
		[Fact]
		public void TheAdministrationClientReadsTheServicesLicenceDataOverIPC()
		{
			using (EngineHarness harness = new EngineHarness())
			{
				harness.StoreLicense(EngineHarness.ValidLicense());

				int port = TestEnvironment.FreePort();
				using (LicenseAdministrationServer server = new LicenseAdministrationServer(port))
				{
					server.Start();
					try
					{
						IAdminInteraction client = IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ClientAdministrationInterface>.GetCurrent(
							() => Configuration.IpcTcpCompressionType, () => Configuration.IpcTcpServerAddress, () => port);

						// through the client's RemoteInvoke (no argument, a return value) and the product's IPC channel
						Assert.True(client.AvailabilityTest());
						LicenseDataList licenseData = client.GetLicenseData();
						Assert.Equal(1, licenseData.Count);
						Assert.Equal(EngineHarness.ValidLicense()[0].ProductCode, licenseData[0].ProductCode);
					}
					finally
					{
						IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ClientAdministrationInterface>.ReleaseObject();
					}
				}
			}
		}
	}
}
