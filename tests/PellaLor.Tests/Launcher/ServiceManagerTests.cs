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

		[Fact]
		public void RestartServiceStartsTheServiceAgainWithItsOwnEnvironmentAndEndsWhileItRuns()
		{
			// The service under mono-service with a variable of its own, which the tool's environment does not have.
			string lockFile = Path.Combine(Path.GetTempPath(), "idleservice-" + Guid.NewGuid().ToString("N") + ".lock");
			string mark = Guid.NewGuid().ToString("N");
			ProcessStartInfo startInfo = new ProcessStartInfo("mono-service", "--no-daemon -n:" + Services.IdleService.NAME + " \"-l:" + lockFile + "\" SFService.exe Launch PellaLor.Tests.dll");
			startInfo.UseShellExecute = false;
			startInfo.WorkingDirectory = TestEnvironment.BinPath;
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			startInfo.EnvironmentVariables["IDLE_SERVICE_MARK"] = mark;
			int firstProcessID = 0, secondProcessID = 0;
			using (Process.Start(startInfo))
			{
				try
				{
					for (int wait = 0; wait != 300 && !StopsOnSigterm(firstProcessID = ReadProcessID(lockFile)); wait++)
						System.Threading.Thread.Sleep(100);

					ProcessStartInfo toolInfo = new ProcessStartInfo("mono", "SFService.exe RestartService " + Services.IdleService.NAME);
					toolInfo.UseShellExecute = false;
					toolInfo.RedirectStandardOutput = true;
					toolInfo.WorkingDirectory = TestEnvironment.BinPath;
					using (Process tool = Process.Start(toolInfo))
					{
						System.Threading.Tasks.Task<string> output = tool.StandardOutput.ReadToEndAsync();
						Assert.True(output.Wait(60000), "the tool's output did not end while the service ran");
						Assert.Equal(Services.IdleService.NAME + " has been restarted", output.Result.Trim());
					}

					for (int wait = 0; wait != 300 && ((secondProcessID = ReadProcessID(lockFile)) == firstProcessID || !StopsOnSigterm(secondProcessID)); wait++)
						System.Threading.Thread.Sleep(100);
					Assert.NotEqual(firstProcessID, secondProcessID);
					Assert.Contains("IDLE_SERVICE_MARK=" + mark, File.ReadAllText("/proc/" + secondProcessID + "/environ").Split('\0'));
				}
				finally
				{
					EndHost(lockFile);
					File.Delete(lockFile);
				}
			}
		}

		[Fact]
		public void StopServiceOfAServiceThatIsNotKnownFails()
		{
			string output;
			TestEnvironment.RunProgram("SFService.exe", "StopService PellaLorTestsNoSuchService", out output);

			Assert.Equal("PellaLorTestsNoSuchService could not be stopped", output.Trim());
		}

		[Fact]
		public void TheWebServerThatAScriptsLogSettingsToolRestartsTwiceAtOnceRunsOnWhenTheScriptsGroupEnds()
		{
			// The web server (-n:SFSEMW3, the service that SFW3C.dll's LogSettingsManipulator restarts) in an installation of its own.
			using (PellaLor.Tests.Tools.ToolInstallation installation = new PellaLor.Tests.Tools.ToolInstallation())
			{
				File.WriteAllText(installation.SharedConfiguration, "<?xml version=\"1.0\"?><Root><Webserver><NetworkInterface>127.0.0.1</NetworkInterface><Port>"
					+ TestEnvironment.FreePort() + "</Port><SecurityType>1</SecurityType></Webserver></Root>");
				string lockFile = Path.Combine(installation.Root, "service.lock");
				ProcessStartInfo startInfo = new ProcessStartInfo("mono-service", "--no-daemon -n:" + PellaLor.Common.WhitelabelConfiguration.WebserverServiceName
					+ " \"-l:" + lockFile + "\" SFService.exe Launch SFW3C.dll");
				startInfo.UseShellExecute = false;
				startInfo.WorkingDirectory = installation.Programs;
				startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
				using (Process service = Process.Start(startInfo))
				{
					try
					{
						int firstProcessID = 0, processID;
						for (int wait = 0; wait != 300 && !StopsOnSigterm(firstProcessID = ReadProcessID(lockFile)); wait++)
							System.Threading.Thread.Sleep(100);

						// -disable and at once -enable, from a script in a session and process group of its own, which ends then
						string tool = "mono SFService.exe StartApplication LogSettingsManipulator SFW3C.dll /-isWindowApp /parameters:";
						ProcessStartInfo scriptInfo = new ProcessStartInfo("setsid", "sh -c '" + tool + "-disable && " + tool + "-enable'");
						scriptInfo.UseShellExecute = false;
						scriptInfo.WorkingDirectory = installation.Programs;
						using (Process script = Process.Start(scriptInfo))
						{
							Assert.True(script.WaitForExit(300000));
							Process.Start("kill", "-TERM -- -" + script.Id).WaitForExit();
						}

						// (a host that the group's end reached has run its OnStop and ended by then)
						System.Threading.Thread.Sleep(3000);
						processID = ReadProcessID(lockFile);
						Assert.NotEqual(firstProcessID, processID);
						Assert.True(StopsOnSigterm(processID), "no web server runs");
					}
					finally
					{
						EndHost(lockFile);
						TestEnvironment.Kill(service);
					}
				}
			}
		}

		/// <summary>
		/// Whether mono-service has started the service in the process and ends it on SIGTERM: until its handler of the
		/// signal is in place, the signal ends the host at once and leaves the lock file, which keeps a new host from starting.
		/// </summary>
		private static bool StopsOnSigterm(int processID)
		{
			try
			{
				string caught = Array.Find(File.ReadAllLines("/proc/" + processID + "/status"), line => line.StartsWith("SigCgt:", StringComparison.Ordinal));
				return (Convert.ToUInt64(caught.Substring(7).Trim(), 16) & (1UL << 14)) != 0;
			}
			catch (IOException)
			{
				return false;
			}
		}

		/// <summary>Stops the host that runs on the lock file (SIGTERM, its OnStop) and waits up to 20 s for it to remove the file.</summary>
		private static void EndHost(string lockFile)
		{
			int running = ReadProcessID(lockFile);
			if (running > 0)
				Process.Start("kill", "-TERM " + running).WaitForExit();
			for (int wait = 0; wait != 200 && File.Exists(lockFile); wait++)
				System.Threading.Thread.Sleep(100);
		}

		/// <summary>The process id that mono-service wrote to its lock file, 0 while there is none.</summary>
		private static int ReadProcessID(string lockFile)
		{
			int processID;
			try
			{
				return int.TryParse(File.ReadAllText(lockFile).Trim(), out processID) ? processID : 0;
			}
			catch (IOException)
			{
				return 0;
			}
		}
	}
}

namespace PellaLor.Tests.Launcher.Services
{
	/// <summary>A service that does nothing while it runs, under a name that no other service has.</summary>
	public sealed class IdleService : PellaLor.Common.Platform.Service.ServiceBaseEx
	{
		public const string NAME = "PellaLorTestsIdleService";

		public IdleService()
		{
			ServiceName = NAME;
		}

		public override void StartApplication()
		{
		}

		public override void StopApplication()
		{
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
