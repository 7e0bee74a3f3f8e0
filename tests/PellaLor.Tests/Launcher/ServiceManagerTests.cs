using System;
using System.Diagnostics;
using System.IO;
using PellaLor.Common.Service;
using PellaLor.Common.Windows;
using Xunit;

namespace PellaLor.Tests.Launcher
{
	[Collection("Process state")]
	public class ServiceManagerTests
	{
		[Fact]
		public void TheLauncherRunsTheVerbItsArgumentsName()
		{
			string output;
			Assert.Equal(0, TestEnvironment.RunProgram("SFService.exe", "ValidateEmailAddress someone@example.com", out output));
			Assert.Equal(1, TestEnvironment.RunProgram("SFService.exe", "ValidateEmailAddress someone.example.com", out output));
		}

		[Fact]
		public void WithoutArgumentsTheLauncherTakesThemFromItsConfigurationAndPrintsTheUsage()
		{
			string output;
			TestEnvironment.RunProgram("SFService.exe", "", out output);
			Assert.Contains("Usage:", output);
			Assert.Contains("Launch assemblyName", output);
			Assert.Contains("StartApplication applicationName assemblyName [/isWindowApp:True]", output);
		}

		[Fact]
		public void KillProcessIDEndsTheProcessAndSaysSo()
		{
			// The shell starts the process and reaps it once it is killed, as on a command line.
			ProcessStartInfo startInfo = new ProcessStartInfo("bash", "-c \"sleep 60 & echo $!; mono SFService.exe KillProcessID $!; sleep 0.2; kill -0 $! 2>/dev/null && echo running\"");
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.WorkingDirectory = TestEnvironment.BinPath;
			using (Process shell = Process.Start(startInfo))
			{
				string pid = shell.StandardOutput.ReadLine();
				string output = shell.StandardOutput.ReadToEnd();
				shell.WaitForExit();

				Assert.Equal("Process " + pid + " killed\n", output);
			}
		}

		[Fact]
		public void KillProcessNameOfAProcessThatDoesNotRunFails()
		{
			string output = TestEnvironment.CaptureConsole(() => NConsoler.Run(typeof(ServiceManager), new[] { "KillProcessName", "no-such-process-4711" }));

			Assert.Equal("Failed to kill process no-such-process-4711" + Environment.NewLine, output);
		}

		[Fact]
		public void StartApplicationRunsTheToolOfThatNameWithItsLanguageAndParameters()
		{
			Environment.ExitCode = 0;
			NConsoler.Run(typeof(ServiceManager), new[] { "StartApplicationEx", "Echo", typeof(ServiceManagerTests).Assembly.Location, "/-isWindowApp", "/languageID:1031", "/parameters:a", "/parameters:b" });

			Assert.Equal("1031:a,b", Applications.Echo.EchoApplication.Received);
			Assert.Equal(7, Environment.ExitCode);
			Environment.ExitCode = 0;
		}

		[Fact]
		public void LaunchOfAnAssemblyWithoutAServiceFails()
		{
			string assembly = Path.Combine(TestEnvironment.BinPath, "PellaLor.Common.dll");

			Exception error = Assert.Throws<Exception>(() => NConsoler.Run(typeof(ServiceManager), new[] { "Launch", assembly }));
			Assert.Equal("Could not locate service entry point in " + assembly, error.Message);
		}
	}
}

namespace PellaLor.Tests.Launcher.Applications.Echo
{
	/// <summary>A console tool that the launcher finds by its application name, Echo.</summary>
	public class EchoApplication : PellaLor.Common.Windows.IApplicationEntryPoint
	{
		public static string Received;

		public PellaLor.Common.Windows.ApplicationTypeEnum ApplicationType
		{
			get { return PellaLor.Common.Windows.ApplicationTypeEnum.ConsoleApplication; }
		}

		public int LanguageID { get; set; }

		public string ApplicationName
		{
			get { return "Echo"; }
		}

		public int Execute(string[] args)
		{
			Received = LanguageID + ":" + string.Join(",", args);
			return 7;
		}

		public bool Started { get; set; }

		public bool ShowSplashScreen { get; set; }
	}
}
