using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;

namespace PellaLor.Common.Reflection.GAC
{
	/// <summary>
	/// Assemblyネームインターフェース
	/// </summary>
	[ComImport()]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("CD193BC0-B4BC-11d2-9833-00C04FC31D2E")]
	[ComVisible(false)]
	internal interface IAssemblyName
	{
		/// <summary>
		/// 表示名を取得する
		/// </summary>
		/// <param name="pDisplayName">表示名を格納する参照渡しのStringBuilder</param>
		/// <param name="pccDisplayName">at input the capacity of pDisplayName including the NUL character; on output the length or required length of the string</param>
		/// <param name="displayFlags">flags affecting the format of the displayed name</param>
		[PreserveSig()]
		int GetDisplayName(
			StringBuilder pDisplayName,
			ref int pccDisplayName,
			int displayFlags
			);
	}
}
