using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Reflection.GAC
{
	/// <summary>
	/// Assemblyキャッシュフラグ
	/// </summary>
	[ComVisible(false), Flags()]
	internal enum AssemblyCacheFlags
	{
		/// <summary>
		/// グローバルアセンブリキャッシュ
		/// </summary>
		GAC = 0x2,
	}
}
