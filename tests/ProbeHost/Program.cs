using System;
using System.Linq;
using System.Reflection;

namespace PellaLor.Tests.ProbeHost
{
	/// <summary>
	/// `mono ProbeHost.exe [--entry=&lt;program&gt;] &lt;assembly&gt; &lt;type&gt; &lt;method&gt; [argument ...]`: creates the probe of the
	/// type and calls its method with the arguments (a string as it is, an int, an int[] or string[] as a comma-separated
	/// list), writes the lines it gives to the standard output after the marker Lines (what the program printed before
	/// stays apart), each ended by a NUL, and ends the process, with the
	/// threads the probe's windows leave. With --entry, the probe runs in an application domain of this folder whose
	/// entry assembly is the program (run first), for programs that find their installation from their entry.
	/// </summary>
	internal static class Program
	{
		internal const string Lines = "\0probe lines\0";

		private static int Main(string[] args)
		{
			AppDomain domain = AppDomain.CurrentDomain;
			if (args[0].StartsWith("--entry=", StringComparison.Ordinal))
			{
				domain = AppDomain.CreateDomain("Probe", null, AppDomain.CurrentDomain.SetupInformation);
				domain.ExecuteAssembly(args[0].Substring("--entry=".Length));
				args = args.Skip(1).ToArray();
			}
			Type type = Assembly.LoadFrom(args[0]).GetType(args[1], true);
			MethodInfo method = type.GetMethod(args[2]);
			object[] arguments = method.GetParameters().Select((parameter, index) => Convert(args[3 + index], parameter.ParameterType)).ToArray();
			string[] lines = (string[])method.Invoke(domain.CreateInstanceFromAndUnwrap(type.Assembly.Location, type.FullName), arguments);
			Console.Write(Lines);
			foreach (string line in lines)
			{
				Console.Write(line);
				Console.Write('\0');
			}
			Console.Out.Flush();
			Environment.Exit(0);
			return 0;
		}

		private static object Convert(string argument, Type type)
		{
			if (type == typeof(int))
				return int.Parse(argument);
			if (type == typeof(int[]))
				return argument.Split(',').Select(int.Parse).ToArray();
			if (type == typeof(string[]))
				return argument.Split(',');
			return argument;
		}
	}
}
