using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common
{
	/// <summary>
	/// Start-up step that registers the fast serialization surrogates of the solution's assemblies:
	/// each surrogate class in an assembly of the folder (the licence data of an edition, the
	/// installation details, the notification list …) is created and its
	/// RegisterSerializationSurrogate adds it to <see cref="SerializationWriter.TypeSurrogates"/>, so
	/// that writers and readers find it.
	/// </summary>
	[ComVisible(false)]
	public sealed class SerializationBoostrapper : IBootstrapper
	{
		private readonly string _assemblyPath;

		/// <param name="assemblyPath">The folder of the solution's assemblies.</param>
		public SerializationBoostrapper(string assemblyPath)
		{
			_assemblyPath = assemblyPath;
		}

		public void RunBootstrapper()
		{
			if (string.IsNullOrEmpty(_assemblyPath) || !Directory.Exists(_assemblyPath))
				return;

			foreach (string file in Directory.GetFiles(_assemblyPath, "*.dll"))
			{
				// null for a native library or an assembly that cannot be loaded
				Assembly assembly = AssemblyLoader.SafeGetAssembly(file);
				if (assembly == null)
					continue;

				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException ex)
				{
					// Types that could not be loaded are left out; the others are still searched.
					types = ex.Types;
				}

				foreach (Type type in types)
				{
					try
					{
						if (type == null || type.IsAbstract || type.ContainsGenericParameters || !typeof(IFastSerializationTypeSurrogate).IsAssignableFrom(type))
							continue;
					}
					catch (TypeLoadException)
					{
						// Mono hands on a type whose base is in an assembly not found here (the transport agents beside the
						// Exchange service, built on the transport host's API) and throws when it is compared
						continue;
					}

					// A surrogate made for one type at a time (created with it) has no parameterless constructor.
					ConstructorInfo constructor = type.GetConstructor(Type.EmptyTypes);
					MethodInfo register = type.GetMethod("RegisterSerializationSurrogate", Type.EmptyTypes);
					if (constructor != null && register != null)
						register.Invoke(constructor.Invoke(null), null);
				}
			}
		}
	}
}
