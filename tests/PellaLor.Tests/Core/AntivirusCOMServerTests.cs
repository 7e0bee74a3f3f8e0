using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PellaLor.Tests.Core
{
	/// <summary>
	/// The antivirus COM server bin/QuameZa.exe (011) started as a program, with Mono's registry in a folder of the test's own.
	/// </summary>
	public class AntivirusCOMServerTests : IDisposable
	{
		private readonly string _registry = Path.Combine(Path.GetTempPath(), "quameza-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			try
			{
				Directory.Delete(_registry, true);
			}
			catch (IOException)
			{
			}
		}

		private Process Start(string argument)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(TestEnvironment.BinPath, "QuameZa.exe") + "\" " + argument);
			startInfo.UseShellExecute = false;
			startInfo.WorkingDirectory = TestEnvironment.BinPath;
			startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = _registry;
			return Process.Start(startInfo);
		}

		private int Run(string argument)
		{
			using (Process process = Start(argument))
			{
				Assert.True(process.WaitForExit(60000));
				return process.ExitCode;
			}
		}

		[Fact]
		public void RegisterWritesTheAntivirusClassServedByQuameZaAndUnregisterRemovesIt()
		{
			// Mono keeps HKEY_CLASSES_ROOT as folders, a key's values in its values.xml.
			string classKey = Path.Combine(_registry, "ClassesRoot", "clsid", "{12e27b42-17c9-43b9-b143-1ad721de8cc7}");

			Assert.Equal(0, Run("register"));
			Assert.Contains(">" + Path.Combine(TestEnvironment.BinPath, "QuameZa.exe") + "<", File.ReadAllText(Path.Combine(classKey, "localserver32", "values.xml")));
			Assert.Contains(">PellaLor.Common.Core.Antivirus.COM.AntivirusCOMServerObject<", File.ReadAllText(Path.Combine(classKey, "progid", "values.xml")));

			Assert.Equal(0, Run("/unregister"));
			Assert.False(Directory.Exists(classKey));
			Assert.False(Directory.Exists(Path.Combine(_registry, "ClassesRoot", "pellalor.common.core.antivirus.com.antiviruscomserverobject")));
		}

		[Fact]
		public void StartedByComTheServerEndsAtItsShutdownCheckWhenNoClientHoldsAnObject()
		{
			using (Process server = Start("-Embedding"))
			{
				// Its class factory is registered (stubs/Win32's ole32); Linux has no COM activation, so no client comes.
				Assert.False(server.WaitForExit(3000));
				Assert.True(server.WaitForExit(30000));
				Assert.Equal(0, server.ExitCode);
			}
		}

		[Fact]
		public void GivenItsParentsProcessIdTheServerEndsWithTheParent()
		{
			using (Process parent = Process.Start("sleep", "60"))
			using (Process server = Start(parent.Id.ToString()))
			{
				Assert.False(server.WaitForExit(2000));
				parent.Kill();
				Assert.True(server.WaitForExit(8000));
				Assert.Equal(0, server.ExitCode);
			}
		}
	}
}
