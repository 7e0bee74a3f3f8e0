using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Policy.Filter.Fenvonix.Antivirus;
using PellaLor.Common.Policy.Filter.Language;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration;
using PellaLor.MailGateway.Administration.Client;
using PellaLor.MailGateway.Net.Routing;
using PellaLor.MailGateway.UserDirectory;
using PellaLor.MailGateway.UserDirectory.DatabaseDirectory;
using PellaLor.Tests.WebAdministration;
using Xunit;

using InboundAntivirusFilter = PellaLor.Common.Policy.Filter.Fenvonix.Antivirus.Inbound.AntivirusFilter;
using InboundLanguageFilter = PellaLor.Common.Policy.Filter.Language.Inbound.LanguageFilter;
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
		private static readonly Guid INBOUND_ADD_HEADER = new Guid("{2A6CA797-369D-4800-85C4-85B71A5F1785}");
		// where the policy manager keeps the policy list in the product's database
		private const string PolicyKey = "Configuration\\Policy";
		private const string PolicyName = "Policies";

		private readonly Guid _userID = Guid.NewGuid();
		private readonly Guid _policyGuid = Guid.NewGuid();

		/// <summary>An installation whose database holds the mailbox, its domain and its policy (with the filters given beside the sender filter).</summary>
		private GatewayInstallation Install(params PolicyMailFilterSettings[] filters)
		{
			GatewayInstallation installation = new GatewayInstallation();
			installation.SaveSettings(delegate(PellaLor.MailGateway.Data.MailGatewayDataManager dataManager)
			{
				new DomainDirectory().AddDomain(new Domain(Guid.NewGuid(), "company.test", DomainTypeEnum.PassThrough, Guid.Empty, DateTime.MinValue,
					false, false, false, PluginUsergroupConstants.DEFAULT_USERGROUPID));
				ClusterAwareDataList<IMailGatewayDatabaseUser> users = new ClusterAwareDataList<IMailGatewayDatabaseUser>(1, "test");
				users.Add(new MailGatewayDatabaseUser(_userID, "bob", "Bob", "secret", Mailbox, new string[0], PluginUsergroupConstants.DEFAULT_USERGROUPID,
					UserStateEnum.AnyFilteringEnabled, UserTypeEnum.NormalUser, _policyGuid, Guid.Empty, 1033, SecurityTypeEnum.Normal));
				dataManager.SetUserInformation(users, false);

				SenderFilterSettings senderFilter = new SenderFilterSettings();
				senderFilter.GlobalBlackListDomains = new[] { "bad.test" };
				PolicySettings policy = new PolicySettings(_policyGuid, PluginUsergroupConstants.DEFAULT_USERGROUPID, "Default", true);
				policy.GetMailFilterSettings(MailDirectionEnum.Inbound).Add(new PolicyMailFilterSettings(InboundSenderFilter.MODULE_GUID, MailFilterLicenseTypeRequiredEnum.SenderFilter, senderFilter));
				policy.GetMailFilterSettings(MailDirectionEnum.Inbound).AddRange(filters);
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

		[Fact]
		public void AFiltersSettingChangedThroughItsPluginPageIsAppliedByTheServiceAndStoredWithThePolicy()
		{
			using (GatewayInstallation installation = Install())
			{
				using (new GatewayBehindLogin(installation))
				{
					installation.Launch("SFW3C.dll", installation.WebPort);
					SiteClient browser = new SiteClient(installation);
					Assert.Equal(HttpStatusCode.Found, browser.OpenSolutionAdministratorLogin());

					// the policy page opens the filter's plug-in page (its dialog under its module GUID), which loads the
					// policy's settings of the filter from the service and saves them changed: another blocked domain
					Assert.Contains("senderfilter", browser.Get("/dlg/" + SiteDialogManager.Name(InboundSenderFilter.MODULE_GUID)));
					string query = "/wm/filtersettings?PolicyGuid=" + Base64(_policyGuid) + "&FilterGuid=" + Base64(InboundSenderFilter.MODULE_GUID)
						+ "&MailDirection=" + (int)MailDirectionEnum.Inbound;
					string loaded = browser.Get(query);
					Assert.Contains("\"bad.test\"", loaded);
					Assert.Equal(HttpStatusCode.NoContent, browser.Send("PUT", query, loaded.Replace("\"bad.test\"", "\"bad.test\",\"worse.test\"")));

					// the service applies it
					Assert.StartsWith("250", installation.SendMail("offers@worse.test", Mailbox, "You won"));
					FindInQuarantine(installation, "You won");
				}

				// and the policy list stored in the gateway's database holds it
				PolicySettingsListEx stored = null;
				installation.SaveSettings(dataManager => stored = (PolicySettingsListEx)dataManager.GetConfigurationValue(PolicyKey, PolicyName));
				PolicyMailFilterSettings senderFilter = stored.GetPolicy(_policyGuid).GetMailFilterSettings(MailDirectionEnum.Inbound)
					.Find(filter => filter.MailFilterGuid == InboundSenderFilter.MODULE_GUID);
				Assert.Equal(new[] { "bad.test", "worse.test" }, ((SenderFilterSettings)senderFilter.Settings).GlobalBlackListDomains);
			}
		}

		[Fact]
		public void ABlockActionSavedThroughThePolicyPageIsReadBackAndAppliedToTheBlockedMailAlone()
		{
			using (GatewayInstallation installation = Install())
			{
				string received = DeliverCompanyMail(installation);
				using (new GatewayBehindLogin(installation))
				{
					installation.Launch("SFW3C.dll", installation.WebPort);
					SiteClient browser = new SiteClient(installation);
					Assert.Equal(HttpStatusCode.Found, browser.OpenSolutionAdministratorLogin());

					// the policy page's block actions (the set numbered 1 by the page) get the add header action
					string query = "/wm/policyactionsettings?PolicyGuid=" + Base64(_policyGuid) + "&PolicyActionGuid=" + Base64(INBOUND_ADD_HEADER)
						+ "&MailDirection=" + (int)MailDirectionEnum.Inbound + "&PolicyActionType=1";
					Assert.Equal(HttpStatusCode.NoContent, browser.Send("PUT", query, "{\"Settings\":{\"HeaderName\":\"X-Blocked\",\"HeaderValue\":\"yes\"}}"));
					Assert.Contains("\"X-Blocked\"", browser.Get(query));

					// the clean mail is delivered without the block action's header, the blocked one quarantined
					Assert.StartsWith("250", installation.SendMail("friend@good.test", Mailbox, "Lunch"));
					Assert.DoesNotContain("X-Blocked", GatewayInstallation.WaitForMail(received));
					Assert.StartsWith("250", installation.SendMail("offers@bad.test", Mailbox, "Cheap watches"));
					FindInQuarantine(installation, "Cheap watches");
				}
			}
		}

		[Fact]
		public void AnActionDeletedThroughThePolicyPageIsGoneFromTheStoredPolicyAndDoesNotActAfterARestart()
		{
			using (GatewayInstallation installation = Install())
			{
				// the policy quarantines the mail its filters accept as well
				installation.SaveSettings(delegate(PellaLor.MailGateway.Data.MailGatewayDataManager dataManager)
				{
					PolicySettingsListEx policies = (PolicySettingsListEx)dataManager.GetConfigurationValue(PolicyKey, PolicyName);
					policies.GetPolicy(_policyGuid).GetAcceptActionsSettings(MailDirectionEnum.Inbound).Add(new PolicyActionSettings(INBOUND_QUARANTINE, PolicyActionTypeEnum.Accept, null));
					dataManager.SetConfigurationValue(PolicyKey, PolicyName, policies);
				});
				string received = DeliverCompanyMail(installation);
				using (new GatewayBehindLogin(installation))
				{
					installation.Launch("SFW3C.dll", installation.WebPort);
					SiteClient browser = new SiteClient(installation);
					Assert.Equal(HttpStatusCode.Found, browser.OpenSolutionAdministratorLogin());

					// the policy page deletes the quarantine from its accept actions (the set numbered 0 by the page)
					Assert.Equal(HttpStatusCode.NoContent, browser.Send("DELETE", "/wm/policyactionsettings?PolicyGuid=" + Base64(_policyGuid) + "&PolicyActionGuid="
						+ Base64(INBOUND_QUARANTINE) + "&MailDirection=" + (int)MailDirectionEnum.Inbound + "&PolicyActionType=0", null));
				}

				PolicySettingsListEx stored = null;
				installation.SaveSettings(dataManager => stored = (PolicySettingsListEx)dataManager.GetConfigurationValue(PolicyKey, PolicyName));
				Assert.DoesNotContain(stored.GetPolicy(_policyGuid).GetAcceptActionsSettings(MailDirectionEnum.Inbound), action => action.PolicyActionGuid == INBOUND_QUARANTINE);

				// started again, the service delivers a clean mail
				using (new GatewayBehindLogin(installation))
				{
					Assert.StartsWith("250", installation.SendMail("friend@good.test", Mailbox, "Lunch"));
					Assert.Contains("Subject: Lunch", GatewayInstallation.WaitForMail(received));
				}
			}
		}

		[Fact]
		public void AMailOfTheSameBodyFromACleanSenderIsNotBlockedByTheVerdictOnABlockedSendersMail()
		{
			using (GatewayInstallation installation = Install())
			{
				string received = DeliverCompanyMail(installation);
				using (new GatewayBehindLogin(installation))
				{
					// both mails have the same body, the second comes within the processing result cache's two minutes
					Assert.StartsWith("250", installation.SendMail("offers@bad.test", Mailbox, "Cheap watches"));
					FindInQuarantine(installation, "Cheap watches");
					Assert.StartsWith("250", installation.SendMail("friend@good.test", Mailbox, "Lunch"));
					Assert.Contains("Subject: Lunch", GatewayInstallation.WaitForMail(received));
				}
			}
		}

		[Fact]
		public void TheDefaultPolicyCreatedAtTheFirstStartKeepsItsGuidAcrossARestart()
		{
			using (GatewayInstallation installation = new GatewayInstallation())
			{
				using (new GatewayBehindLogin(installation))
				{
				}
				Guid defaultPolicy = StoredDefaultPolicy(installation);
				using (new GatewayBehindLogin(installation))
				{
				}
				Assert.Equal(defaultPolicy, StoredDefaultPolicy(installation));
			}
		}

		[Fact]
		public void TheEngineEndsCleanlyAfterItsAntivirusFilterRanAndThePolicyListWasSaved()
		{
			using (GatewayInstallation installation = Install(new PolicyMailFilterSettings(InboundAntivirusFilter.MODULE_GUID,
				MailFilterLicenseTypeRequiredEnum.AntiVirus, new AntivirusFilterSettings())))
			{
				string received = DeliverCompanyMail(installation);
				GatewayBehindLogin engine = new GatewayBehindLogin(installation);
				using (engine)
				{
					// the antivirus filter replaces the content of a mail that carries the EICAR test text
					Assert.StartsWith("250", installation.SendMail("friend@good.test", Mailbox, "Test file",
						@"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*"));
					Assert.DoesNotContain("EICAR-STANDARD-ANTIVIRUS-TEST-FILE", GatewayInstallation.WaitForMail(received));

					// the administration saves the policy list: the service builds its policies (and their filters) anew
					IEnterpriseAdminInteraction administration = (IEnterpriseAdminInteraction)IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration,
						MailGatewayClientAdministrationInterface>.GetCurrent(() => Configuration.IpcTcpCompressionType, () => Configuration.IpcTcpServerAddress, () => installation.IpcPort);
					try
					{
						administration.SetPolicyList(administration.GetPolicyList());
					}
					finally
					{
						IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, MailGatewayClientAdministrationInterface>.ReleaseObject();
					}
				}
				// neither the replaced policy's filter nor the current one's was left to a finaliser after the engine's end
				Assert.Equal(0, engine.ExitCode);
			}
		}

		/// <summary>The GUID of the one default policy in the policy list stored in the gateway's database.</summary>
		private static Guid StoredDefaultPolicy(GatewayInstallation installation)
		{
			PolicySettingsListEx stored = null;
			installation.SaveSettings(dataManager => stored = (PolicySettingsListEx)dataManager.GetConfigurationValue(PolicyKey, PolicyName));
			Assert.NotNull(stored);
			return Assert.Single(stored.Policies, policy => policy.IsDefault).PolicyGuid;
		}

		/// <summary>
		/// An outbound connector that carries the mail of company.test to the organisation's server (the receiver stand-in);
		/// the folder the receiver writes to.
		/// </summary>
		private static string DeliverCompanyMail(GatewayInstallation installation)
		{
			int port;
			string received = installation.StartReceiver(out port);
			installation.SaveSettings(delegate(PellaLor.MailGateway.Data.MailGatewayDataManager dataManager)
			{
				RoutingList routings = (RoutingList)dataManager.GetConfigurationValue("Routings", "RoutingList");
				RoutingEntry organisation = new RoutingEntry(Guid.NewGuid());
				organisation.Name = "Organisation";
				organisation.Type = RoutingTypeEnum.Outbound;
				organisation.InboundMailDirectionSupported = true;
				organisation.AddressList.Add(new RoutingEntry.RouteAddressInformation("127.0.0.1", port, RoutingStateEnum.Unknown, false));
				organisation.Domains.Add("company.test");
				routings.Add(organisation);
				dataManager.SetConfigurationValue("Routings", "RoutingList", routings);
			});
			return received;
		}

		[Fact]
		public void TheCoreLogOfAFilteredMailIsWrittenWhereItsSettingsName()
		{
			// the language filter asks the native core's session of the mail for its languages and hands on its trace; it
			// runs unless it is set to skip no language
			LanguageFilterSettings languageFilter = new LanguageFilterSettings();
			languageFilter.LanguageIDs = new uint[] { 1031 };
			using (GatewayInstallation installation = Install(new PolicyMailFilterSettings(InboundLanguageFilter.MODULE_GUID,
				MailFilterLicenseTypeRequiredEnum.Premium, languageFilter)))
			{
				// the core log's settings in the LogSettings section of the shared configuration turn its trace on
				string configuration = Path.Combine(installation.ConfigurationPath, "SharedConfiguration.xml");
				File.WriteAllText(configuration, File.ReadAllText(configuration).Replace("</LogSettings>", "<CoreLog><Enabled>true</Enabled></CoreLog></LogSettings>"));
				using (new GatewayBehindLogin(installation))
				{
					Assert.StartsWith("250", installation.SendMail("someone@sender.test", Mailbox, "Core trace"));

					// under the installation's Logs\SMTP (the gateway's log path): the time, the mail's Message-ID, the
					// session's handle and the trace's header, then the records the core gave (the stand-in gives none)
					string folder = Path.Combine(installation.Root, "Logs", "SMTP", "CoreLogs");
					string log = string.Empty;
					for (int attempt = 0; attempt != 300 && !Regex.IsMatch(log, "\\t<\\w+@sender\\.test>\\t[1-9]\\d*\\tLanguage"); attempt++)
					{
						Thread.Sleep(200);
						log = Directory.Exists(folder) ? string.Join(string.Empty, Array.ConvertAll(Directory.GetFiles(folder, "Core_*"), ReadShared)) : string.Empty;
					}
					Assert.Matches("\\t<\\w+@sender\\.test>\\t[1-9]\\d*\\tLanguage", log);
				}
			}
		}

		private static string ReadShared(string file)
		{
			using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
			{
				return reader.ReadToEnd();
			}
		}

		/// <summary>A GUID in a query string of the site: its bytes in Base64.</summary>
		internal static string Base64(Guid guid)
		{
			return Uri.EscapeDataString(Convert.ToBase64String(guid.ToByteArray()));
		}
	}
}
