using System.Runtime.InteropServices;

namespace PellaLor.Common.Reflection.GAC
{
	/// <summary>
	/// Assemblyネームオブジェクト作成時のフラグ
	/// </summary>
	[ComVisible(false)]
	internal enum CreateAssemblyNameObjectFlags
	{
		/// <summary>
		/// デフォルト
		/// </summary>
		CANOF_DEFAULT = 0,

		/// <summary>
		/// 解析したAssemblyネームオブジェクト名
		/// </summary>
		CANOF_PARSE_DISPLAY_NAME = 1,
	}
}
