using System;
using System.Text;
using System.Runtime.InteropServices;


namespace PellaLor.Common.Reflection.GAC
{
	/// <summary>
	/// Defines values of flags used by CreateAssemblyEnum.
	/// </summary>
	[Flags]
	[ComVisible(false)]
	internal enum AssemblyCacheFlags
	{
		/// <summary>
		/// The assembly is part of the GAC
		/// </summary>
		GAC = 0x2,
	}

	/// <summary>
	/// Defines values of flags used by CreateAssemblyNameObject.
	/// </summary>
	[ComVisible(false)]
	internal enum CreateAssemblyNameObjectFlags
	{
		/// <summary>
		/// The assembly name is not part of display name
		/// </summary>
		CANOF_DEFAULT,

		/// <summary>
		/// The assembly name is part of display name
		/// </summary>
		CANOF_PARSE_DISPLAY_NAME
	}

	/// <summary>
	/// Enumerates assemblies in the global assembly cache (GAC).
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("21b8916c-f28e-11d2-a473-00c04f8ef448")]
	[ComVisible(false)]
	internal interface IAssemblyEnum
	{
		/// <summary>
		/// Returns the next assembly name in the GAC
		/// </summary>
		[PreserveSig]
		int GetNextAssembly([In] IntPtr pvReserved, [Out] out IAssemblyName ppName, [In] int flags);
	}
	
	/// <summary>
	/// Read, write and retrieve assembly identity properties.
	/// Internal usability has become deprecated.
	/// </summary>
	[ComImport]
	[Guid("CD193BC0-B4BC-11d2-9833-00C04FC31D2E")]
	[ComVisible(false)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IAssemblyName
	{
		/// <summary>
		/// Retrieves assembly name's display name in a string representation
		/// </summary>
		[PreserveSig]
		int GetDisplayName(StringBuilder pDisplayName,
          [In][Out] ref int pccDisplayName,
          [In] int displayFlags);
	}

	/// <summary>
	/// Helper class to support all kind of general operations interacting with the assembly
	/// </summary>
	[ComVisible(false)]
	internal sealed class Utils
	{
		/// <summary>
		/// Returns an HRESULT rather than throwing. Any nonzero value is a failure, and ppEnum must
		/// not be used then. The GAC flag limits enumeration to the global assembly cache.
		/// </summary>
		[DllImport("fusion.dll")]
		internal static extern int CreateAssemblyEnum(out IAssemblyEnum ppEnum, IntPtr pUnkReserved, IAssemblyName pName, AssemblyCacheFlags flags, IntPtr pvReserved);

		/// <summary>
		/// The name is marshalled as a wide string because the default for DllImport is ANSI. Pass
		/// CANOF_PARSE_DISPLAY_NAME when szAssemblyName is a full display name. The result is an
		/// HRESULT, where zero means success.
		/// </summary>
		[DllImport("fusion.dll")]
		internal static extern int CreateAssemblyNameObject(out IAssemblyName ppAssemblyNameObj,
			[MarshalAs(UnmanagedType.LPWStr)] string szAssemblyName, CreateAssemblyNameObjectFlags flags, IntPtr pvReserved);
	}

}
