using System.Diagnostics;

namespace PellaLor.Enterprise.Tools.IO
{
	/// <summary>
	/// Runs a script through the Windows Script Host's console host (cscript), hidden, waiting for its end if asked.
	/// </summary>
	internal class SimpleLaunchWsh : ILaunchScript
	{
		private readonly string _script;
		private readonly string _arguments;
		private readonly bool _wait;
		private System.Diagnostics.Process _process;

		public SimpleLaunchWsh(string script, string arguments, bool wait)
		{
			_script = script;
			_arguments = arguments;
			_wait = wait;
		}

		public void Launch()
		{
			ProcessStartInfo startInfo = new ProcessStartInfo("cscript.exe", "//nologo " + _script + " " + _arguments);
			startInfo.UseShellExecute = false;
			startInfo.CreateNoWindow = true;
			_process = System.Diagnostics.Process.Start(startInfo);
			if (_wait)
			{
				_process.WaitForExit();
			}
		}

		public int ExitCode
		{
			get { return _process.ExitCode; }
		}

		public bool HasExited
		{
			get { return _process == null || _process.HasExited; }
		}
	}
}
