using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Web.Services.Protocols;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.License;
using PellaLor.Enterprise.Web.SEMConnect;
using PellaLor.Tests.Engine;
using Xunit;

namespace PellaLor.Tests.License
{
	[Collection("Process state")]
	public class LicenseServerTests
	{
		[Fact]
		public void TheLicenceServerStandInRefusesTheEnginesLoginAndTheRegistrationClient()
		{
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();

			ProcessStartInfo startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(TestEnvironment.BinPath, "LicenseServer.exe") + "\" " + port);
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			using (Process server = Process.Start(startInfo))
			using (EngineHarness harness = new EngineHarness())
			{
				try
				{
					// the first line tells that it listens
					Assert.Contains("refused", server.StandardOutput.ReadLine());
					Configuration.AppSettings["LicenseServerUrl"] = "http://127.0.0.1:" + port + "/enterprise/connect/license6.asmx";

					// a licence stays in force while no server answers; the refusal stops the engine for good
					harness.StoreLicense(EngineHarness.ValidLicense());
					harness.Login();
					Assert.False(harness.ProcessingAllowed);

					// the refused login leaves the stored licence data as it was
					LicenseDataList stored = (LicenseDataList)DataManager.Current.GetConfigurationValue("License", "LicenseDataList");
					Assert.False(Assert.Single(stored).IsDisabled);
					Assert.Equal("AAAAAAAA-BBBB-CCCC-DDDDDDDDD", Assert.Single(stored[0].ProductKeys).ProductKey);

					using (SEMConnection25 connection = new SEMConnection25())
					{
						Assert.Throws<SoapException>(() => connection.SignIn(new InstallationInfo()));
					}
				}
				finally
				{
					TestEnvironment.Kill(server);
				}
			}
		}
	}
}
