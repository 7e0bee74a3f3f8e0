using System.IO;
using Xunit;

namespace PellaLor.Tests.MailGatewayTools
{
	/// <summary>
	/// The installer's hooks of 043 (OnInstall, OnUninstall in PellaLor.Common.Windows.dll) find the Mail Gateway's
	/// install processor (MailGatewaySolutionInstallAwareProcessor in SFSMTP.dll) by type and run it: a new installation
	/// registers the antivirus COM server's class, and its removal unregisters it.
	/// </summary>
	public class MailGatewayInstallHookTests
	{
		[Fact]
		public void OnInstallRegistersTheAntivirusComServerAndOnUninstallRemovesIt()
		{
			using (GatewayToolsInstallation installation = new GatewayToolsInstallation())
			{
				string localServer = Path.Combine(installation.Registry, "ClassesRoot", "clsid", "{12e27b42-17c9-43b9-b143-1ad721de8cc7}", "localserver32", "values.xml");
				string output;

				Assert.Equal(0, installation.RunApplicationOf("PellaLor.Common.Windows.dll", "OnInstall", out output, "0.0.0.0"));
				Assert.Contains(Path.Combine(installation.Programs, "QuameZa.exe"), File.ReadAllText(localServer));

				Assert.Equal(0, installation.RunApplicationOf("PellaLor.Common.Windows.dll", "OnUninstall", out output, "before", installation.Root, "4.1.0.0"));
				Assert.False(File.Exists(localServer));
			}
		}
	}
}
