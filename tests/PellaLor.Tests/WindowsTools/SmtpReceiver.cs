using System;
using System.Diagnostics;
using System.IO;

namespace PellaLor.Tests.WindowsTools
{
	/// <summary>The SMTP receiver stand-in (bin/SmtpReceiver.exe) on a free loopback port, writing the mails it takes to a folder.</summary>
	internal sealed class SmtpReceiver : IDisposable
	{
		private readonly Process _process;

		public readonly int Port;

		public SmtpReceiver(string folder)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(TestEnvironment.BinPath, "SmtpReceiver.exe") + "\" 0 \"" + folder + "\"");
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			_process = Process.Start(startInfo);
			// "SMTP receiver on 127.0.0.1:<port>, writing to <folder>"
			string line = _process.StandardOutput.ReadLine();
			Port = int.Parse(line.Substring(line.LastIndexOf(':') + 1).Split(',')[0]);
		}

		public void Dispose()
		{
			TestEnvironment.Kill(_process);
			_process.Dispose();
		}
	}
}
