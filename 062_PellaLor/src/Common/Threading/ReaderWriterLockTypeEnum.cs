using System.Runtime.InteropServices;


namespace PellaLor.Common.Threading
{
	/// <summary>
	/// リーダ/ライタ ロックのサポート タイプ
	/// </summary>
	[ComVisible(false)]
	public enum ReaderWriterLockTypeEnum : byte
	{
		/// <summary>
		/// リーダ ロック
		/// </summary>
		ReaderLock = 1 << 0,

		/// <summary>
		/// ライタ ロック
		/// </summary>
		WriterLock = 1 << 1,

		/// <summary>
		/// The name the update manager of 044 gives the reader lock.
		/// </summary>
		Lock = ReaderLock,
	}
}
