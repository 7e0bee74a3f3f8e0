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

		// The same locks under the names the policy actions use.
		SharedReaderLock = ReaderLock,
		ExclusiveWriterLock = WriterLock,
		WriterExclusiveLock = WriterLock,
	}
}
