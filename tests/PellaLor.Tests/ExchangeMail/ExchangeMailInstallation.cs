using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Tests.EnterpriseService;
using PellaLor.Tests.ExchangeTools;
using PellaLor.Tests.MailGateway;
using PellaLor.Tests.UserDirectory;

namespace PellaLor.Tests.ExchangeMail
{
	/// <summary>
	/// An installation of the Exchange edition whose engine processes mail behind the licence login: the tools'
	/// installation (bin/ with bin/Exchange laid over) whose store names the directory of the test (the organisation's
	/// Exchange 2007 server EX1, forced as this machine's, and its mailboxes), whose configuration gives EX1 the web service
	/// site of the EWS stand-in (a store of mailboxes in the installation's "Mailboxes" folder, each with its Inbox), whose
	/// service account reaches it, whose registry gives the engine its IPC port and tells the agents it runs, and whose
	/// licence server is the stand-in, which refuses. The engine runs in <see cref="ExchangeServices.ExchangeEngineBehindLoginApplication"/>.
	/// </summary>
	internal sealed class ExchangeMailInstallation : IDisposable
	{
		private const string FACTORY = "PellaLor.Exchange.Platform.Exchange.Transport.Factory";
		private const string Policies = "Configuration\\Policy";

		public readonly ExchangeToolsInstallation Installation;
		private readonly Process _ews;
		private readonly Process _licenseServer;
		private readonly StringWriter _ewsOutput = new StringWriter();

		public ExchangeMailInstallation(LdapServer directory, params string[] mailboxes)
		{
			Installation = ExchangeIntegrationManagerConsoleTests.Installation(directory);
			try
			{
				foreach (string mailbox in mailboxes)
					Directory.CreateDirectory(Path.Combine(Store, mailbox, "Inbox"));
				int ewsPort = TestEnvironment.FreePort();
				File.WriteAllText(Installation.SharedConfiguration, File.ReadAllText(Installation.SharedConfiguration)
					.Replace("<Forced>True</Forced>", "<Forced>True</Forced><ewsWebsite>http://127.0.0.1:" + ewsPort + "/EWS/Exchange.asmx</ewsWebsite>"));
				Installation.SaveServiceAccount("svc", "secret", "CORP");
				string key = Path.Combine(Installation.Installation.Registry, "LocalMachine", "software", "pellalor enterprise", "exchange", "installation");
				Directory.CreateDirectory(key);
				File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"IpcTcpPort\" type=\"int\">" + IpcPort
					+ "</value><value name=\"EventSinkServiceRunning\" type=\"int\">1</value></values>");
				TestEnvironment.CopyFolder(Path.Combine(TestEnvironment.BinPath, "Exchange", "Transport"), Path.Combine(Root, "Transport"), false);

				int licensePort = TestEnvironment.FreePort();
				foreach (string settings in new[] { "PellaLor.Exchange.dll.config", "SFService.exe.config" })
				{
					string file = Path.Combine(Programs, settings);
					File.WriteAllText(file, File.ReadAllText(file).Replace("127.0.0.1:8088", "127.0.0.1:" + licensePort));
				}
				_licenseServer = Start(Path.Combine(Programs, "LicenseServer.exe"), licensePort.ToString(), null);
				_ews = Start(Path.Combine(TestEnvironment.BinPath, "ExchangeWebServices.exe"), ewsPort + " \"" + Store + "\"", _ewsOutput);
				if (!EnterpriseInstallation.WaitFor(() => EnterpriseInstallation.Listens(ewsPort) && EnterpriseInstallation.Listens(licensePort)))
					throw new InvalidOperationException("the stand-ins do not listen");
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public string Root
		{
			get { return Installation.Root; }
		}

		public string Programs
		{
			get { return Installation.Installation.Programs; }
		}

		/// <summary>The EWS stand-in's store: a folder a mailbox, named by its address.</summary>
		public string Store
		{
			get { return Path.Combine(Root, "Mailboxes"); }
		}

		/// <summary>The engine's IPC port, where the agents reach it.</summary>
		public int IpcPort { get; } = TestEnvironment.FreePort();

		/// <summary>The operations the EWS stand-in answered, one a line.</summary>
		public string EwsOperations
		{
			get { lock (_ewsOutput) return _ewsOutput.ToString(); }
		}

		/// <summary>The mails of a folder of a mailbox of the EWS stand-in's store.</summary>
		public string[] Mails(string mailbox, string folder)
		{
			string path = Path.Combine(Store, mailbox, folder);
			return Directory.Exists(path) ? Array.ConvertAll(Directory.GetFiles(path, "*.eml"), File.ReadAllText) : new string[0];
		}

		/// <summary>Keeps the policies of the default usergroup in the store, as the administration saves them.</summary>
		public void SavePolicy(params PolicySettings[] policies)
		{
			Installation.WithStore(store =>
			{
				PolicySettingsListEx list = new PolicySettingsListEx();
				list.Policies.AddRange(policies);
				((PellaLor.Exchange.Data.ExchangeDataManager)store).SetConfigurationValue(Policies, "Policies", list);
			});
		}

		/// <summary>
		/// Keeps the state of a mailbox of the directory (its object GUID) in the store, as the administration saves it: its
		/// mails are filtered by the policy, in the default usergroup.
		/// </summary>
		public void SaveMailbox(Guid uniqueID, string address, Guid policyGuid)
		{
			Installation.WithStore(store => ((PellaLor.Exchange.Data.ExchangeDataManager)store).SetUserInformation(new ClusterAwareData<PellaLor.Exchange.UserDirectory.IExchangeUser>(
				new PellaLor.Exchange.UserDirectory.ExchangeUser(uniqueID, address, address, address, new string[0], PluginUsergroupConstants.DEFAULT_USERGROUPID, UserStateEnum.FilterEnabled,
					UserTypeEnum.User, policyGuid, Guid.Empty, 1033, SecurityTypeEnum.User, null, null, null, false, null), "Users"), false));
		}

		/// <summary>The default policy of the default usergroup whose inbound block actions are the given one.</summary>
		public static PolicySettings Policy(PolicyMailFilterSettings filter, PolicyActionSettings blockAction)
		{
			PolicySettings policy = new PolicySettings(Guid.NewGuid(), PluginUsergroupConstants.DEFAULT_USERGROUPID, "Default", true);
			policy.GetMailFilterSettings(MailDirectionEnum.Inbound).Add(filter);
			policy.GetBlockActionsSettings(MailDirectionEnum.Inbound).Add(blockAction);
			return policy;
		}

		/// <summary>Starts the engine behind the licence login (see <see cref="ExchangeServices.ExchangeEngineBehindLoginApplication"/>); dispose it to stop it.</summary>
		public IDisposable BehindLogin()
		{
			return new GatewayBehindLogin(ExchangeServices.ExchangeEngineBehindLoginApplication.Name, Programs, Installation.Installation.Root);
		}

		/// <summary>What the edition's logs of a kind hold (ErrorLogs, ActivityLogs).</summary>
		public string Logs(string kind)
		{
			return Installation.Logs(kind);
		}

		/// <summary>
		/// Runs the Exchange transport service's stand-in with the agents of the installation's Transport folder for a mail
		/// from the outside (sent by 192.0.2.7) to the recipients; returns what it wrote.
		/// </summary>
		public string Deliver(string mail, string from, params string[] recipients)
		{
			string file = Path.Combine(Root, "mail.eml");
			File.WriteAllText(file, mail);
			string factory = Path.Combine(Root, "Transport", FACTORY + ".dll");
			string arguments = "ExchangeTransportHost.exe --agent \"" + factory + "\" " + FACTORY + ".Agent.SmtpReceiveAgentFactory --agent \"" + factory + "\" " + FACTORY
				+ ".Agent.RoutingAgentFactory --mail \"" + file + "\" --from " + from + " --accepted-domain corp.test --remote-ip 192.0.2.7 --helo sender.test";
			foreach (string recipient in recipients)
				arguments += " --to " + recipient + " --mailbox " + recipient;
			ProcessStartInfo startInfo = new ProcessStartInfo("mono", arguments);
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;
			startInfo.WorkingDirectory = Path.Combine(TestEnvironment.BinPath, "ExchangeTransport");
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Installation.Installation.Registry;
			using (Process host = Process.Start(startInfo))
			{
				string error = null;
				host.ErrorDataReceived += (sender, e) => { if (e.Data != null) error += e.Data + "\n"; };
				host.BeginErrorReadLine();
				string output = host.StandardOutput.ReadToEnd();
				if (!host.WaitForExit(120000) || host.ExitCode != 0)
					throw new InvalidOperationException("the transport host failed: " + output + error);
				return output;
			}
		}

		private Process Start(string program, string arguments, StringWriter output)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo("mono", "\"" + program + "\" " + arguments);
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			Process process = Process.Start(startInfo);
			process.OutputDataReceived += (sender, e) => { if (e.Data != null && output != null) lock (output) output.WriteLine(e.Data); };
			process.BeginOutputReadLine();
			return process;
		}

		public void Dispose()
		{
			foreach (Process process in new[] { _ews, _licenseServer })
			{
				if (process != null)
				{
					TestEnvironment.Kill(process);
					process.Dispose();
				}
			}
			Installation.Dispose();
		}
	}
}
