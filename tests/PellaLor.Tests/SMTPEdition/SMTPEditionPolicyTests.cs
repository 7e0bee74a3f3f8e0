using System;
using System.IO;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.SMTP.UserDirectory;
using PellaLor.Tests.MailGateway;
using Xunit;

using InboundSenderFilter = PellaLor.Common.Policy.Filter.Sender.Inbound.SenderFilter;

namespace PellaLor.Tests.SMTPEdition
{
	/// <summary>
	/// SYNENOR's policy at work behind the licence login (the engine run as GatewayBehindLogin runs the gateway's): a
	/// mailbox of the local domain whose policy's inbound sender filter blocks the senders of sender.test, and one whose
	/// policy has no filters and no actions, as the administration saves them in SYNENOR's database.
	/// </summary>
	[Collection("Process state")]
	public class SMTPEditionPolicyTests
	{
		private const string Mailbox = "bob@" + SYNENORInstallation.LocalDomain;
		private const string CleanMailbox = "carol@" + SYNENORInstallation.LocalDomain;
		// where the policy manager keeps the policy list in the product's database
		private const string PolicyKey = "Configuration\\Policy";
		private const string PolicyName = "Policies";

		private static readonly Guid PolicyGuid = new Guid("{5A1D0C3E-7B21-4F6A-9D3B-2E8C4F1A6B70}");
		private static readonly Guid CleanPolicyGuid = new Guid("{0C5E2A71-3B4D-4E8F-A1C2-6D7E8F9A0B1C}");

		/// <summary>The mailbox and its policy, as the administration saves them (in the installation's data domain).</summary>
		private static void SaveMailboxAndPolicy(PellaLor.SMTP.Data.SMTPDataManager dataManager)
		{
			dataManager.SetUserInformation(new DatabaseDirectoryUser(Guid.NewGuid(), "bob", "Bob", "secret", Mailbox, new string[0],
				PluginUsergroupConstants.DEFAULT_USERGROUPID, UserStateEnum.FilterEnabled, UserTypeEnum.NormalUser, PolicyGuid, Guid.Empty, 1033, SecurityTypeEnum.Normal));
			SenderFilterSettings senderFilter = new SenderFilterSettings();
			senderFilter.GlobalBlackListDomains = new[] { "sender.test" };
			PolicySettings policy = new PolicySettings(PolicyGuid, PluginUsergroupConstants.DEFAULT_USERGROUPID, "Default", true);
			policy.GetMailFilterSettings(MailDirectionEnum.Inbound).Add(new PolicyMailFilterSettings(InboundSenderFilter.MODULE_GUID, MailFilterLicenseTypeRequiredEnum.SenderFilter, senderFilter));
			dataManager.SetUserInformation(new DatabaseDirectoryUser(Guid.NewGuid(), "carol", "Carol", "secret", CleanMailbox, new string[0],
				PluginUsergroupConstants.DEFAULT_USERGROUPID, UserStateEnum.FilterEnabled, UserTypeEnum.NormalUser, CleanPolicyGuid, Guid.Empty, 1033, SecurityTypeEnum.Normal));
			PolicySettingsListEx policies = new PolicySettingsListEx();
			policies.Policies.Add(policy);
			policies.Policies.Add(new PolicySettings(CleanPolicyGuid, PluginUsergroupConstants.DEFAULT_USERGROUPID, "Clean", false));
			dataManager.SetConfigurationValue(PolicyKey, PolicyName, policies);
		}

		[Fact]
		public void AMailFromASenderThatTheMailboxsPolicyBlocksIsBlockedByItsFilter()
		{
			using (SYNENORInstallation installation = new SYNENORInstallation(SaveMailboxAndPolicy, false))
			using (new GatewayBehindLogin("SYNENORBehindLogin", installation.Programs, installation.Root))
			{
				SMTPServiceTests.SendMail(installation, Mailbox);

				string activity = SMTPServiceTests.ReadLogs(Path.Combine(installation.Root, "Logs", "SMTP", "ActivityLogs"), "Message blocked ; User=bob");
				Assert.Contains("FilterGUID=" + Functions.GuidToString(InboundSenderFilter.MODULE_GUID), activity);
			}
		}

		[Fact]
		public void ACleanMailToAMailboxWhosePolicyAppliesNoActionIsProcessedAndDelivered()
		{
			using (SYNENORInstallation installation = new SYNENORInstallation(SaveMailboxAndPolicy, false))
			using (new GatewayBehindLogin("SYNENORBehindLogin", installation.Programs, installation.Root))
			{
				SMTPServiceTests.SendMail(installation, CleanMailbox);

				SMTPServiceTests.ReadLogs(Path.Combine(installation.Root, "Logs", "SMTP", "ActivityLogs"), "Message processed ; User=carol");
				Assert.Contains("Hello through the gateway.", SMTPServiceTests.ReadReceived(installation.Received, CleanMailbox));
			}
		}
	}

	/// <summary>
	/// The application of GatewayBehindLogin for SYNENOR: it starts SYNENOR's engine as the service SMTPService does (with
	/// SYNENOR.dll's settings), and each time the licence server has refused the login fires what a successful login
	/// fires; it stops the engine when its standard input closes.
	/// </summary>
	public sealed class SYNENORBehindLoginApplication : PellaLor.Common.Windows.IApplicationEntryPoint
	{
		public PellaLor.Common.Windows.ApplicationTypeEnum ApplicationType
		{
			get { return PellaLor.Common.Windows.ApplicationTypeEnum.ConsoleApplication; }
		}

		public int LanguageID { get; set; }

		public string ApplicationName
		{
			get { return "SYNENORBehindLogin"; }
		}

		public bool Started { get; set; }

		public bool ShowSplashScreen { get; set; }

		public int Execute(string[] args)
		{
			Configuration.SetAppSettingsFile(typeof(PellaLor.SMTP.Engine).Assembly.Location + ".config");
			using (ManualResetEvent loginRefused = new ManualResetEvent(false))
			using (PellaLor.SMTP.Engine engine = new PellaLor.SMTP.Engine())
			{
				SolutionEventPool.Current.Subscribe("LICENSELOGINPERMANENTFAILURE", delegate
				{
					SolutionEventPool.Current.FireEvent("LICENSELOGINSUCCESSFULL");
					loginRefused.Set();
				});
				engine.Start();
				// the engine's start asks twice (its logon, then the licence management's start), and the engine's own
				// handler of a refusal pings the site first: behind the login once no refusal has come for a while
				for (int timeout = 120000; loginRefused.WaitOne(timeout); timeout = 10000)
				{
					loginRefused.Reset();
				}
				Console.WriteLine(GatewayBehindLoginApplication.LoggedIn);
				Console.In.ReadToEnd();
				engine.Stop();
			}
			return 0;
		}
	}
}
