/*
 * P/Invoke entry points in fusion.dll: CreateAssemblyNameObject turns a display-name string into
 * an IAssemblyName, which CreateAssemblyEnum can take as its name filter when enumerating the
 * cache chosen by AssemblyCacheFlags.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Reflection.GAC
{
	/// <summary>
	/// GACユーティリティクラス
	/// </summary>
	[ComVisible(false)]
	sealed internal class Utils
	{
		[DllImport("fusion.dll")]
		internal static extern int CreateAssemblyEnum(
			out IAssemblyEnum ppEnum,
			IntPtr pUnkReserved,
			IAssemblyName  pName,
			AssemblyCacheFlags flags,
			IntPtr pvReserved
			);


		/// <summary>
		/// The name is marshaled as a null-terminated UTF-16 string.
		/// </summary>
		[DllImport("fusion.dll")]
		internal static extern int CreateAssemblyNameObject(
			out IAssemblyName ppAssemblyNameObj,
			[MarshalAs(UnmanagedType.LPWStr)] string szAssemblyName,
			CreateAssemblyNameObjectFlags flags,
			IntPtr pvReserved);
	}
}
