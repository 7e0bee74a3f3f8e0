using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace PellaLor.Tests
{
	/// <summary>
	/// Tests that change the console, the exit code or the static configuration of the process run one at a time.
	/// </summary>
	[CollectionDefinition("Process state", DisableParallelization = true)]
	public sealed class ConsoleCollection
	{
	}

	internal static class TestEnvironment
	{
		/// <summary>The bin folder that every project builds into.</summary>
		public static readonly string BinPath = Path.GetDirectoryName(typeof(TestEnvironment).Assembly.Location);

		/// <summary>
		/// Copies the folder with its subfolders over the destination; without the test assembly, the test assembly's own
		/// files (its plug-in doubles) stay out.
		/// </summary>
		public static void CopyFolder(string source, string destination, bool withTestAssembly)
		{
			Directory.CreateDirectory(destination);
			foreach (string file in Directory.GetFiles(source))
			{
				if (withTestAssembly || !Path.GetFileName(file).StartsWith("PellaLor.Tests.", StringComparison.Ordinal))
				{
					File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), true);
				}
			}
			foreach (string folder in Directory.GetDirectories(source))
			{
				CopyFolder(folder, Path.Combine(destination, Path.GetFileName(folder)), withTestAssembly);
			}
		}

		/// <summary>Starts a program of an installation's programs folder with the installation's registry.</summary>
		public static Process StartIn(string programs, string registry, string program, string arguments)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(program, arguments);
			startInfo.UseShellExecute = false;
			startInfo.WorkingDirectory = programs;
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
			return Process.Start(startInfo);
		}

		/// <summary>Waits until the started service listens on the loopback port; fails when its host ends first or after two minutes.</summary>
		public static void WaitUntilListening(Process service, string name, int port)
		{
			for (int attempt = 0; attempt != 600 && !service.HasExited; attempt++)
			{
				try
				{
					using (TcpClient client = new TcpClient())
					{
						client.Connect(IPAddress.Loopback, port);
						return;
					}
				}
				catch (SocketException)
				{
					Thread.Sleep(200);
				}
			}
			throw new InvalidOperationException(name + " does not listen on port " + port);
		}

		/// <summary>A port of the loopback interface that is free now.</summary>
		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// The processes whose command lines hold each of the arguments, by id, with their command lines (the arguments
		/// ended by NULs).
		/// </summary>
		public static List<KeyValuePair<int, string>> Processes(params string[] arguments)
		{
			List<KeyValuePair<int, string>> processes = new List<KeyValuePair<int, string>>();
			foreach (string folder in Directory.GetDirectories("/proc"))
			{
				int id;
				if (!int.TryParse(Path.GetFileName(folder), out id))
					continue;
				try
				{
					string commandLine = File.ReadAllText(Path.Combine(folder, "cmdline"));
					string[] commandArguments = commandLine.Split('\0');
					if (Array.TrueForAll(arguments, argument => Array.IndexOf(commandArguments, argument) >= 0))
						processes.Add(new KeyValuePair<int, string>(id, commandLine));
				}
				catch (IOException)
				{
					// it ended meanwhile
				}
			}
			return processes;
		}

		/// <summary>
		/// An update server on a free loopback port (its address in server) that answers every request, in the plain XML form
		/// of the update core, with an MSI of the version; the paths and queries it was asked for are added to requests.
		/// </summary>
		public static HttpListener UpdateServer(string version, out string server, System.Collections.Generic.List<string> requests = null)
		{
			server = "http://127.0.0.1:" + FreePort() + "/";
			string response = "<ProductUpdate baseUrl=\"" + server + "files/\"><File name=\"setup.msi\" lsn=\""
				+ PellaLor.Common.Conversion.ConvertVersionNumberToLong(version) + "\" md5=\"00000000000000000000000000000000\" /></ProductUpdate>";
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(server);
			listener.Start();
			new Thread(() =>
			{
				while (true)
				{
					HttpListenerContext context;
					try { context = listener.GetContext(); }
					catch (Exception) { return; }
					if (requests != null)
						lock (requests) { requests.Add(context.Request.Url.PathAndQuery); }
					byte[] body = System.Text.Encoding.UTF8.GetBytes(response);
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			}) { IsBackground = true }.Start();
			return listener;
		}

		/// <summary>Runs the action and returns what it wrote to the console.</summary>
		public static string CaptureConsole(Action action)
		{
			TextWriter original = Console.Out;
			StringWriter writer = new StringWriter();
			Console.SetOut(writer);
			try
			{
				action();
			}
			finally
			{
				Console.SetOut(original);
			}
			return writer.ToString();
		}

		/// <summary>Kills the process unless it has ended already (on its own, or as the test expected), and waits for its end.</summary>
		public static void Kill(Process process)
		{
			try
			{
				process.Kill();
			}
			catch (InvalidOperationException)
			{
				// it had ended before the kill
			}
			catch (Win32Exception)
			{
				// it was ending while it was killed
			}
			process.WaitForExit();
		}

		/// <summary>
		/// Stops a service host (mono-service, slapd) as its system does, with SIGTERM, and kills it when it has not
		/// ended within the time. A process that has ended gets no signal: its id may be another program's by now.
		/// </summary>
		public static void Terminate(Process process, int milliseconds)
		{
			if (!process.HasExited)
			{
				using (Process kill = Process.Start("kill", "-TERM " + process.Id))
				{
					kill.WaitForExit();
				}
			}
			if (!process.WaitForExit(milliseconds))
			{
				Kill(process);
			}
		}

		/// <summary>Runs a program of bin/ under Mono and returns its exit code and output.</summary>
		public static int RunProgram(string program, string arguments, out string output)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(BinPath, program) + "\" " + arguments);
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.WorkingDirectory = BinPath;
			using (Process process = Process.Start(startInfo))
			{
				output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return process.ExitCode;
			}
		}

		/// <summary>
		/// Runs a probe of the tests (a class of this assembly that works a program's windows) in a process of its own in
		/// the programs folder (ProbeHost.exe, copied there with this assembly, so that the folder is its application's):
		/// the windows and the threads they leave end with that process; with an entry program, in an application domain
		/// whose entry that program is. Gives the lines the probe's method gave.
		/// </summary>
		public static string[] RunProbe(string programs, string entry, Type probe, string method, params string[] arguments)
		{
			foreach (string file in new string[] { typeof(TestEnvironment).Assembly.Location, Path.Combine(BinPath, "ProbeHost.exe") })
				File.Copy(file, Path.Combine(programs, Path.GetFileName(file)), true);
			string line = "ProbeHost.exe " + (entry == null ? "" : "--entry=" + entry + " ") + Path.GetFileName(typeof(TestEnvironment).Assembly.Location) + " " + probe.FullName + " " + method;
			foreach (string argument in arguments)
				line += " \"" + argument + "\"";
			ProcessStartInfo startInfo = new ProcessStartInfo("mono", line);
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.WorkingDirectory = programs;
			startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process process = Process.Start(startInfo))
			{
				System.Threading.Tasks.Task<string> output = process.StandardOutput.ReadToEndAsync();
				if (!process.WaitForExit(300000))
					Kill(process);
				process.WaitForExit();
				Assert.True(process.ExitCode == 0, "the probe ended with " + process.ExitCode + ": " + output.Result);
				// (the lines follow the host's marker, each ends with a NUL; what the program printed stands before)
				const string marker = "\0probe lines\0";
				int start = output.Result.LastIndexOf(marker, StringComparison.Ordinal);
				Assert.True(start >= 0, "the probe gave no lines: " + output.Result);
				string lines = output.Result.Substring(start + marker.Length);
				return lines.Length == 0 ? new string[0] : lines.Remove(lines.Length - 1).Split('\0');
			}
		}
	}
}
