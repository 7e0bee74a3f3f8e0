using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using PellaLor.Common;
using PellaLor.Common.Windows.Applications.ConnectivityTest.TestCases;
using PellaLor.Common.Windows.TestCases;
using Xunit;

namespace PellaLor.Tests.WindowsTools
{
	[Collection("Process state")]
	public class ConnectivityTestTests
	{
		[Fact]
		public void TheConnectivityTestReportsTheServersItReachesAndTheUpdateServerItDoesNot()
		{
			int licensePort = TestEnvironment.FreePort();
			ProcessStartInfo startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(TestEnvironment.BinPath, "LicenseServer.exe") + "\" " + licensePort);
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			using (Process licenseServer = Process.Start(startInfo))
			{
				licenseServer.StandardOutput.ReadLine();
				Configuration.AppSettings = new NameValueCollection
				{
					{ "LicenseServerUrl", "http://127.0.0.1:" + licensePort + "/enterprise/connect/license6.asmx" },
					// nothing listens there
					{ "ProductUpdateServerUrl", "http://127.0.0.1:" + TestEnvironment.FreePort() + "/update" }
				};
				try
				{
					List<UnitTestProgressTypeEnum> reports = new List<UnitTestProgressTypeEnum>();
					IUnitTest test = new ConnectivityTest(2057);
					test.OnReportProgress += (type, header, message, stepFrom, stepTo) => reports.Add(type);

					UnitTestResultEnum result = test.RunTest();

					Assert.Equal(UnitTestResultEnum.ThingsFixed | UnitTestResultEnum.CouldNotFixAll, result);
					// the licence server answers (with its refusal), the update server is not reached, the community core
					// answers its health (no server reachable); the test ends with the update server not reached
					Assert.Equal(new[] { UnitTestProgressTypeEnum.Succeeded, UnitTestProgressTypeEnum.Failed, UnitTestProgressTypeEnum.Succeeded, UnitTestProgressTypeEnum.RepairFailed },
						reports.FindAll(type => type != UnitTestProgressTypeEnum.Normal && type != UnitTestProgressTypeEnum.Important).ToArray());
				}
				finally
				{
					Configuration.AppSettings = null;
					TestEnvironment.Kill(licenseServer);
				}
			}
		}
	}
}
