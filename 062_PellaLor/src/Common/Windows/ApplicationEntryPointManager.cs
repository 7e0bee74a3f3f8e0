using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Windows
{
	/// <summary>
	/// Finds and runs the tool applications (IApplicationEntryPoint) of an assembly. The interface
	/// is looked up as the assembly itself sees it, since the assembly may come with its own copy
	/// of PellaLor.Common.dll; the entry point is therefore used through reflection only.
	/// </summary>
	[ComVisible(false)]
	public static class ApplicationEntryPointManager
	{
		/// <summary>
		/// Returns the IApplicationEntryPoint type that the assembly defines or references, or null.
		/// </summary>
		/// <param name="assemblyName">File name beside the entry assembly, or a full path</param>
		public static Type GetIApplicationEntryPointType(string assemblyName)
		{
			try
			{
				Assembly assembly = LoadAssembly(assemblyName);
				Type type = assembly.GetType(typeof(IApplicationEntryPoint).FullName, false);
				if (type != null)
					return type;

				foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
				{
					type = Assembly.Load(reference).GetType(typeof(IApplicationEntryPoint).FullName, false);
					if (type != null)
						return type;
				}
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Creates the application of the given name: the class implementing entryPointType whose
		/// namespace ends in the name (…Applications.&lt;name&gt;) or whose class name starts with it.
		/// Returns null when the assembly has none.
		/// </summary>
		public static object GetApplicationEntryPoint(string applicationName, string assemblyName, Type entryPointType)
		{
			foreach (Type type in LoadAssembly(assemblyName).GetTypes())
			{
				if (type.IsAbstract || !entryPointType.IsAssignableFrom(type))
					continue;

				if (String.Equals(type.Namespace == null ? null : type.Namespace.Substring(type.Namespace.LastIndexOf('.') + 1), applicationName, StringComparison.OrdinalIgnoreCase)
					|| type.Name.StartsWith(applicationName, StringComparison.OrdinalIgnoreCase))
				{
					return Activator.CreateInstance(type, true);
				}
			}

			return null;
		}

		/// <summary>
		/// Runs an application; data is { entry point, language id, string[] arguments }.
		/// </summary>
		/// <returns>The application's exit code</returns>
		public static int StartApplication(object data)
		{
			object[] values = (object[])data;
			object entryPoint = values[0];
			Type type = entryPoint.GetType();

			type.GetProperty("LanguageID").SetValue(entryPoint, values[1], null);
			return (int)type.GetMethod("Execute", new Type[] { typeof(string[]) }).Invoke(entryPoint, new object[] { values[2] });
		}

		private static Assembly LoadAssembly(string assemblyName)
		{
			return Assembly.LoadFrom(Path.IsPathRooted(assemblyName)
				? assemblyName
				: Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), assemblyName));
		}
	}
}
