/*
 * Scans directories for .dll files, loads each one and collects the full names of types that
 * implement or derive from the search types. A caller fills SearchPaths and SearchTypes, through
 * the two-argument constructor or the properties, and may turn off RequiresMarshalByRef.
 * PerformSearch then passes each file from FindFiles to FindValidTypes and keeps the files that
 * have any match in FoundAssemblies. Load failures are published to the exception manager and
 * count as no match.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Security.Policy;

namespace PellaLor.Enterprise.Tools
{
	public class AssemblyInspector:MarshalByRefObject, IDisposable
	{
		/// <summary>
		/// Only public instance constructors are considered; with the empty argument array below,
		/// the type needs a public parameterless constructor.
		/// </summary>
		private const BindingFlags cBindingFlags = BindingFlags.CreateInstance | BindingFlags.Public | BindingFlags.Instance;
		private static long sInstancesCreated;
		public static object CreateInstance(string pFullyQualifiedAssemblyName
			, string pFilename)
		{
			object lReturnValue = null;
			ObjectHandle lHandle = null;

			// The file is loaded first and the first string serves as the type name, matched
			// ignoring case because of the true argument.
			lHandle = Activator.CreateInstanceFrom(pFilename
				, pFullyQualifiedAssemblyName
				, true
				, cBindingFlags
				, null
				, new object[]{}
				, null
				, null
				, null);

			lReturnValue = lHandle.Unwrap();

			return lReturnValue;
		}

		private long mInstanceCreatedUID = -1;
		private string[] mSearchPaths = new string[]{};
		private Type[] mSearchTypes = new Type[]{};
		/// <summary>
		/// When true, types that are not MarshalByRef are skipped before any search type is
		/// checked.
		/// </summary>
		private bool mRequiresMarshalByRef = true;
		private AssemblyInformation[] mFoundAssemblies = new AssemblyInformation[]{};

		public AssemblyInspector()
		{
			mInstanceCreatedUID = sInstancesCreated;
			++sInstancesCreated;
		}

		public AssemblyInspector(string pSearchPath
			, Type pSearchType)
		{
			mInstanceCreatedUID = sInstancesCreated;
			++sInstancesCreated;

			this.SearchPaths = new string[]{pSearchPath};
			this.SearchTypes = new Type[]{pSearchType};
		}

		public struct AssemblyInformation
		{
			public string Filename;
			public string[] TypeNames;
		}

		public string[] SearchPaths
		{
			get{return mSearchPaths;}
			set{mSearchPaths = value;}
		}

		public Type[] SearchTypes
		{
			get{return mSearchTypes;}
			set{mSearchTypes = value;}
		}

		public bool RequiresMarshalByRef
		{
			get{return mRequiresMarshalByRef;}
			set{mRequiresMarshalByRef = value;}
		}

		public AssemblyInformation[] FoundAssemblies
		{
			get{return mFoundAssemblies;}
		}

		/// <summary>
		/// Returns the length of FoundAssemblies; when no files are found or an exception is
		/// caught, the array from the previous search, empty at first, is kept and counted.
		/// </summary>
		public int PerformSearch()
		{
			try
			{
				string[] lFiles = FindFiles();

				if(lFiles.Length > 0)
				{
					ArrayList lAssemblyInfos = new ArrayList();
					string[] lTypeNames;
					foreach(string lFile in lFiles)
					{
						lTypeNames = FindValidTypes(lFile);

						if(lTypeNames.Length > 0)
						{
							AssemblyInformation lInfo = new AssemblyInformation();
							lInfo.Filename = lFile;
							lInfo.TypeNames = lTypeNames;

							lAssemblyInfos.Add(lInfo);
						}
					}

					mFoundAssemblies = lAssemblyInfos.ToArray(typeof(AssemblyInformation)) as AssemblyInformation[];
				}
			}
			catch(Exception e)
			{
				PellaLor.Enterprise.Diagnostics.ExceptionManager.Publish(e, PellaLor.Enterprise.Diagnostics.EXCEPTION_LOG_LEVEL.Medium);
			}


			return mFoundAssemblies.Length;
		}

		/// <summary>
		/// Only the top level of each path is listed; paths that do not exist are skipped without
		/// error, so an empty SearchPaths yields an empty array.
		/// </summary>
		private string[] FindFiles()
		{
			ArrayList lList = new ArrayList();
			DirectoryInfo lDirInfo;
			FileInfo[] lDllFiles;

			foreach(string lPath in mSearchPaths)
			{
				if(Directory.Exists(lPath))
				{
					lDirInfo = new DirectoryInfo(lPath);
					lDllFiles = lDirInfo.GetFiles("*.dll");
					foreach(FileInfo lDllFile in lDllFiles)
					{
						lList.Add(lDllFile.FullName);
					}
				}
			}

			return lList.ToArray(typeof(string)) as string[];
		}

		/// <summary>
		/// A name is added once per matching search type, so a type implementing two searched
		/// interfaces appears twice.
		/// </summary>
		private string[] FindValidTypes(string pInFile)
		{
			Assembly lAssembly = null;

			try
			{
				lAssembly = System.Reflection.Assembly.LoadFrom(pInFile);
			}
			catch(Exception e)
			{
				PellaLor.Enterprise.Diagnostics.ExceptionManager.Publish(e, PellaLor.Enterprise.Diagnostics.EXCEPTION_LOG_LEVEL.Medium);
				return new string[]{};
			}

			ArrayList lList = new ArrayList();
			Type[] lTypes;
			try
			{
				lTypes = lAssembly.GetTypes();

				foreach(Type lType in lTypes)
				{
					// An error on a single type is swallowed so the remaining types are still
					// checked.
					try
					{
						if(mRequiresMarshalByRef && !lType.IsMarshalByRef)
						{
							continue;
						}

						foreach(Type lSearchType in mSearchTypes)
						{
							if(lSearchType.IsInterface)
							{
								if(Array.IndexOf(lType.GetInterfaces(), lSearchType) > -1)
								{
									lList.Add(lType.FullName);
								}
							}
							else if(lSearchType.IsAbstract || lSearchType.IsClass)
							{
								if(lType == lSearchType)
								{
									lList.Add(lType.FullName);
								}
								if(lType.IsSubclassOf(lSearchType))
								{
									lList.Add(lType.FullName);
								}
							}
						}		
					}
					catch{}
				}

                return lList.ToArray(typeof(string)) as string[];
			}
			catch(Exception ex)
			{
				// If GetTypes itself fails, the whole file yields no names and the filename is
				// published with the exception.
				Diagnostics.ExceptionManager.Publish(ex, Diagnostics.EXCEPTION_LOG_LEVEL.Medium, Diagnostics.ExceptionManager.GenerateCollection(new string[]{pInFile}));
			}

			return new string[]{};

		}

		private byte[] LoadFileFrom(string pFilename)
		{
			FileStream lStream = new FileStream(pFilename
				, FileMode.Open
				, FileAccess.Read
				, FileShare.ReadWrite);

			byte[] lBytes = new byte[lStream.Length];
			lStream.Read(lBytes, 0, lBytes.Length);
			lStream.Close();

			return lBytes;
		}
		public void Dispose()
		{
		}
	}
}
