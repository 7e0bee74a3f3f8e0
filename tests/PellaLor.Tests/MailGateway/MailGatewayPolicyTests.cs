using System;
using System.Net;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.MailGateway.Administration.Client;
using PellaLor.MailGateway.UserDirectory;
using PellaLor.MailGateway.UserDirectory.DatabaseDirectory;
using PellaLor.Tests.WebAdministration;
using Xunit;

using InboundSenderFilter = PellaLor.Common.Policy.Filter.Sender.Inbound.SenderFilter;

namespace PellaLor.Tests.MailGateway
{
	/// <summary>
	/// The gateway's policy at work behind the licence login (see GatewayBehindLogin): a mailbox of company.test whose
	/// policy's inbound sender filter blocks the senders of bad.test and quarantines what it blocks, as the
	/// administration saves them in the gateway's database; the quarantine is read as the site reads it, through the
	/// administration interface of the service over IPC.
	/// </summary>
	[Collection("Process state")]
	public class MailGatewayPolicyTests
	{
		private const string Mailbox = "bob@company.test";
		private static readonly Guid INBOUND_QUARANTINE = new Guid("{724CF6BF-06F9-4398-A31F-493E39B0927F}");
		// where the policy manager keeps the policy list in the product's database
		private const string PolicyKey = "Configuration\\Policy";
		private const string PolicyName = "Policies";

		private readonly Guid _userID = Guid.NewGuid();
		private readonly Guid _policyGuid = Guid.NewGuid();

		/// <summary>An installation whose database holds the mailbox, its domain and its policy.</summary>
		private GatewayInstallation Install()
		{
			GatewayInstallation installation = new GatewayInstallation();
			installation.SaveSettings(delegate(PellaLor.MailGateway.Data.MailGatewayDataManager dataManager)
			{
				new DomainDirectory().AddDomain(new Domain(Guid.NewGuid(), "company.test", DomainTypeEnum.PassThrough, Guid.Empty, DateTime.MinValue,
					false, false, false, PluginUsergroupConstants.DEFAULT_USERGROUPID));
				ClusterAwareDataList<IMailGatewayDatabaseUser> users = new ClusterAwareDataList<IMailGatewayDatabaseUser>(1, "test");
				users.Add(new MailGatewayDatabaseUser(_userID, "bob", "Bob", "secret", Mailbox, new string[0], PluginUsergroupConstants.DEFAULT_USERGROUPID,
					UserStateEnum.FilterEnabled, UserTypeEnum.NormalUser, _policyGuid, Guid.Empty, 1033, SecurityTypeEnum.Normal));
				dataManager.SetUserInformation(users, false);

				SenderFilterSettings senderFilter = new SenderFilterSettings();
				senderFilter.GlobalBlackListDomains = new[] { "bad.test" };
				PolicySettings policy = new PolicySettings(_policyGuid, PluginUsergroupConstants.DEFAULT_USERGROUPID, "Default", true);
				policy.GetMailFilterSettings(MailDirectionEnum.Inbound).Add(new PolicyMailFilterSettings(InboundSenderFilter.MODULE_GUID, MailFilterLicenseTypeRequiredEnum.SenderFilter, senderFilter));
				policy.GetBlockActionsSettings(MailDirectionEnum.Inbound).Add(new PolicyActionSettings(INBOUND_QUARANTINE, PolicyActionTypeEnum.Block, null));
				PolicySettingsListEx policies = new PolicySettingsListEx();
				policies.Policies.Add(policy);
				dataManager.SetConfigurationValue(PolicyKey, PolicyName, policies);
			});
			return installation;
		}

		/// <summary>
		/// The mailbox's inbound quarantine as the site reads it from the service (the administration interface over IPC),
		/// once it holds a mail of the subject.
		/// </summary>
		private QuarantinedEmailInfo FindInQuarantine(GatewayInstallation installation, string subject)
		{
			IAdminInteraction administration = IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, MailGatewayClientAdministrationInterface>.GetCurrent(
				() => Configuration.IpcTcpCompressionType, () => Configuration.IpcTcpServerAddress, () => installation.IpcPort);
			try
			{
				for (int attempt = 0; attempt != 150; attempt++)
				{
					QuarantinedEmailInfoList quarantine = administration.GetQuarantinedEmailList(_userID, MailDirectionEnum.Inbound);
					QuarantinedEmailInfo found = quarantine == null ? null : quarantine.Find(info => info.Subject == subject);
					if (found != null)
					{
						return found;
					}
					Thread.Sleep(200);
				}
				throw new InvalidOperationException("No mail \"" + subject + "\" in the quarantine of " + Mailbox);
			}
			finally
			{
				IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, MailGatewayClientAdministrationInterface>.ReleaseObject();
			}
		}

		[Fact]
		public void AMailFromABlockedSenderIsCaughtByThePolicysFilterAndQuarantined()
		{
			using (GatewayInstallation installation = Install())
			using (new GatewayBehindLogin(installation))
			{
				Assert.StartsWith("250", installation.SendMail("offers@bad.test", Mailbox, "Cheap watches"));

				QuarantinedEmailInfo quarantined = FindInQuarantine(installation, "Cheap watches");
				Assert.Contains("offers@bad.test", quarantined.From);
			}
		}
	}
}
