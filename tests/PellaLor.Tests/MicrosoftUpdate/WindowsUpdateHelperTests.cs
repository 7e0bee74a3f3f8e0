using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Enterprise.Platform.MicrosoftUpdate;
using PellaLor.Enterprise.Platform.MicrosoftUpdate.Process;
using PellaLor.Enterprise.Plugin.v1.Client.Service.MicrosoftUpdateMonitor;
using PellaLor.Tests.Engine;
using Xunit;

namespace PellaLor.Tests.MicrosoftUpdate
{
	/// <summary>
	/// The Windows Update Agent helper (057, bin/WUA/PellaLor.Enterprise.WUA.Process.exe) over the agent's stand-in
	/// (stubs/WUApiLib), whose updates the test writes into a folder that WUA_DATA_PATH names; the agent's file
	/// (bin/wuaueng.dll) is found in the current folder, bin.
	/// </summary>
	[Collection("Process state")]
	public class WindowsUpdateHelperTests : IDisposable
	{
		private const string MICROSOFT_UPDATE_SERVICE_ID = "7971f918-a847-4430-9279-4a52d1efe18d";

		private static readonly Guid MONITOR_GUID = new Guid("{9B5994B5-E561-4740-A738-B9E69D5DD23B}");

		private readonly string _agentFolder = Path.Combine(Path.GetTempPath(), "wua-" + Guid.NewGuid().ToString("N"));
		private readonly string _originalDirectory = Environment.CurrentDirectory;

		public WindowsUpdateHelperTests()
		{
			Directory.CreateDirectory(_agentFolder);
			File.WriteAllText(Path.Combine(_agentFolder, "Updates.xml"),
				"<Updates>" +
				"<Update Title=\"Security Update (KB100)\" Description=\"Fixes a flaw\" SupportUrl=\"http://support.example/kb/100\" MsrcSeverity=\"Critical\" IsInstalled=\"0\" />" +
				"<Update Title=\"Installed Update (KB200)\" Description=\"Installed\" SupportUrl=\"http://support.example/kb/200\" IsInstalled=\"1\" />" +
				"<Update Title=\"Hidden Update (KB300)\" Description=\"Hidden\" SupportUrl=\"http://support.example/kb/300\" IsHidden=\"1\" />" +
				"</Updates>");
			Environment.SetEnvironmentVariable("WUA_DATA_PATH", _agentFolder);
			Environment.CurrentDirectory = TestEnvironment.BinPath;
			// the executor starts <installation>\WUA\PellaLor.Enterprise.WUA.Process.exe
			Configuration.InstallationPath = TestEnvironment.BinPath;
		}

		public void Dispose()
		{
			Configuration.InstallationPath = null;
			Environment.CurrentDirectory = _originalDirectory;
			Environment.SetEnvironmentVariable("WUA_DATA_PATH", null);
			Directory.Delete(_agentFolder, true);
		}

		[Fact]
		public void TheMonitorListsTheMissingUpdatesThroughTheHelperAndHasItEnableMicrosoftUpdate()
		{
			using (EngineHarness harness = new EngineHarness())
			{
				IPluginHost host = ObjectContainer.ResolveSingleton<IPluginHost>(true);
				WindowsUpdateMonitorService monitor = (WindowsUpdateMonitorService)harness.PluginServiceManager.GetPluginService(MONITOR_GUID);

				host.PluginMethodInvocation(MONITOR_GUID, "CheckNow", null, false);
				WindowsUpdateEntryList updates = null;
				for (int wait = 0; wait != 600 && (updates == null || updates.Count == 0); wait++)
				{
					Thread.Sleep(100);
					updates = (WindowsUpdateEntryList)host.PluginMethodInvocation(MONITOR_GUID, "GetWindowsUpdates", null, true);
				}

				// only the update that is neither installed nor hidden
				Assert.Single(updates);
				Assert.Equal("Security Update (KB100)", updates[0].Title);
				Assert.Equal("Critical", updates[0].Severity);
				Assert.Equal("http://support.example/kb/100", updates[0].SupportUrl);
				Assert.Equal(TriState.False, updates.MicrosoftUpdateEnabled);
				Assert.Equal(TriState.False, ((WindowsUpdateMonitorServiceSettings)monitor.GetSettings()).MicrosoftUpdateServiceEnabled);

				host.PluginMethodInvocation(MONITOR_GUID, "EnableMicrosoftUpdate", null, false);
				Assert.Equal(TriState.True, ((WindowsUpdateMonitorServiceSettings)monitor.GetSettings()).MicrosoftUpdateServiceEnabled);
				Assert.Contains(MICROSOFT_UPDATE_SERVICE_ID, File.ReadAllText(Path.Combine(_agentFolder, "Services.txt")));
			}
		}

		[Fact]
		public void TheHelperRegistersMicrosoftUpdateOnlyWhenTurnedOnAndAlwaysAnswersTheSetWithOne()
		{
			Assert.Equal("3 0\n4 1\n3 0\n", RunHelper(TestEnvironment.BinPath, "3 4 0 3"));
			Assert.Equal("4 1\n3 1\n", RunHelper(TestEnvironment.BinPath, "4 1 3"));
			// turning it off never unregisters the service
			Assert.Equal("2 1\n4 1\n3 1\n", RunHelper(TestEnvironment.BinPath, "2 4 0 3"));
		}

		[Fact]
		public void AnUnreadableCommandLineLeavesOnlyAnEmptyLineAndTheErrorCommandNothing()
		{
			// the answers are written in one go: the "2 1" before the unknown command is not written either
			Assert.Equal("\n", RunHelper(TestEnvironment.BinPath, "2 7"));
			// the list's language is missing, or no number
			Assert.Equal("\n", RunHelper(TestEnvironment.BinPath, "1"));
			Assert.Equal("\n", RunHelper(TestEnvironment.BinPath, "1 english"));
			Assert.Equal("", RunHelper(TestEnvironment.BinPath, "9"));
		}

		[Fact]
		public void WithoutTheAgentsFileMicrosoftUpdateIsNotSupportedAndTheListIsEmpty()
		{
			string output = RunHelper(_agentFolder, "2 3 1 2057");

			Assert.StartsWith("2 0\n3 0\n1 ", output);
			Assert.Empty(((WUAProcessGetUpdateListCommandResult)Parse(output).Next().Next()).UpdateList);
		}

		[Fact]
		public void TheExecutorChainsTheCommandsAndReadsAnErrorLineAsNoResult()
		{
			Assert.Equal("\"1\" \"1031\" \"2\" \"4\" \"0\"",
				WUAProcessCommandExecutor.GetUpdateList(1031).Chain(WUAProcessCommandExecutor.IsMicrosoftUpdateSupported())
					.Chain(WUAProcessCommandExecutor.SetIsMicrosoftUpdateEnabled(false)).ToProcessArgument());

			Assert.Null(Parse("2 1\n9 error\n3 1\n"));
			// a line shorter than three characters ends the answers
			WUAProcessCommandResult results = Parse("2 1\n3 0\n\n4 1\n");
			Assert.True(((WUAProcessBinaryCommandResult)results).Result);
			Assert.False(((WUAProcessBinaryCommandResult)results.Next()).Result);
			Assert.Null(results.Next().Next());
			Assert.Throws<ArgumentException>(() => Parse("5 1\n"));

			// a helper that cannot be started gives no result
			Configuration.InstallationPath = _agentFolder;
			WUAProcessCommandResult none;
			Assert.False(WUAProcessCommandExecutor.ExecuteCommands(WUAProcessCommandExecutor.GetIsMicrosoftUpdateEnabled(), out none));
			Assert.Null(none);
		}

		private static WUAProcessCommandResult Parse(string output)
		{
			return WUAProcessCommandResult.ParseResult(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(output))));
		}

		/// <summary>Runs the helper as the executor does (this process as its parent) in the folder, and returns its output.</summary>
		private static string RunHelper(string workingDirectory, string commands)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo("mono",
				"\"" + Path.Combine(TestEnvironment.BinPath, "WUA", "PellaLor.Enterprise.WUA.Process.exe") + "\" " + Process.GetCurrentProcess().Id + " " + commands);
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.WorkingDirectory = workingDirectory;
			using (Process process = Process.Start(startInfo))
			{
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output.Replace("\r\n", "\n");
			}
		}
	}
}
