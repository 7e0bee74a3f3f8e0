/*
 * Opens or closes firewall ports for the mail gateway, driven by a single command-line argument.
 * Execute checks the Windows version, reads the administration website port from the webserver
 * configuration, then adds or removes firewall entries for that port and for SMTP port 25.
 */
using PellaLor.Common;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.Firewall;
using PellaLor.Common.Platform.Webserver;
using PellaLor.Common.Windows;
using PellaLor.SMTP.Resources;

namespace PellaLor.SMTP.Windows.Applications.FirewallConfigurator
{
	public sealed class FirewallConfiguratorApplication : IApplicationEntryPoint
	{
		private const string APPLICATION_NAME = "FirewallConfigurator";
		private const string FIREWALL_RULE_NAME_WEBSERVER = "PellaLor Mail Gateway Administration Module";
		private const string FIREWALL_RULE_NAME_SMTP = "PellaLor Mail Gateway";
		private const int DEFAULT_SMTP_PORT = 25;
		private bool _started;
		private bool _showSplashScreen;

		public FirewallConfiguratorApplication()
		{
		}

		public bool ShowSplashScreen
		{
			get
			{
				return _showSplashScreen;
			}
			set
			{
				_showSplashScreen = value;
			}
		}

		public bool Started
		{
			get
			{
				return _started;
			}
			set
			{
				_started = value;
			}
		}

		public ApplicationTypeEnum ApplicationType
		{
			get
			{
				return ApplicationTypeEnum.ManagementApplication;
			}
		}

		public int LanguageID
		{
			get
			{
				// Always reports the same fixed value; the setter discards anything assigned.
				return 2057;
			}
			set
			{
			}
		}

		public string ApplicationName
		{
			get
			{
				return APPLICATION_NAME;
			}
		}

		/// <summary>
		/// Returns 1 only when there is not exactly one argument; every other path returns 0,
		/// including unsupported systems and unrecognised commands.
		/// </summary>
		public int Execute(string[] args)
		{
			if (args.Length == 1)
			{
				// Note: Need this because this standalone EXE app used the web.config file, which is only used when running as a web app
				Configuration.SetAppSettingsFile(System.Reflection.Assembly.GetExecutingAssembly().Location + ".config");

				IWebserverConfiguration webserverConfiguration = null;
				OperatingSystemVersionEnum osType = OSInfoEx.GetOperatingSystemType();
				// Only these four versions go on; any other returns 0 before the firewall is
				// touched.
				switch (osType)
				{
					case OperatingSystemVersionEnum.Vista:
					case OperatingSystemVersionEnum.Server2008:
					case OperatingSystemVersionEnum.Win7:
					case OperatingSystemVersionEnum.Server2008R2:
						webserverConfiguration = WebserverConfigurationFactory.Current.GetWebserverConfiguration();
						break;
					default:
						return 0;
				}
				IFirewall firewallConfigurator = FirewallFactory.Current.GetFirewallConfigurator();

				// The match ignores case; any word other than enable or disable changes nothing.
				if (Functions.StringCompareIgnoreCase(args[0], "enable"))
				{
					firewallConfigurator.AddTCPPort(webserverConfiguration.GetSolutionWebsitePort(), FIREWALL_RULE_NAME_WEBSERVER);
					firewallConfigurator.AddTCPPort(DEFAULT_SMTP_PORT, FIREWALL_RULE_NAME_SMTP);
				}
				else if (Functions.StringCompareIgnoreCase(args[0], "disable"))
				{
					// Removal goes by port number alone; rule names are given only when adding.
					firewallConfigurator.RemoveTCPPort(webserverConfiguration.GetSolutionWebsitePort());
					firewallConfigurator.RemoveTCPPort(DEFAULT_SMTP_PORT);
				}

				return 0;
			}
			return 1;
		}
	}
}
