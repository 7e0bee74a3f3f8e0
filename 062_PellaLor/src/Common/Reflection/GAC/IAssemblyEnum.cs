/*
 * COM import of the enumerator that Utils.CreateAssemblyEnum hands back, yielding one assembly
 * name per call.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace PellaLor.Common.Reflection.GAC
{
	/// <summary>
	/// Assemblyエニューム
	/// </summary>
	[ComImport()]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("21b8916c-f28e-11d2-a473-00c04f8ef448")]
	[ComVisible(false)]
	internal interface IAssemblyEnum
	{
		/// <summary>
		/// PreserveSig hands back the raw HRESULT, so callers must check it rather than expect an
		/// exception.
		/// </summary>
		[PreserveSig()]
		int GetNextAssembly(
			IntPtr pvReserved,
			out IAssemblyName ppName,
			int flags
			);
	}
}
