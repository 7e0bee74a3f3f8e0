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
		// Other names that callers give the same locks. An upgradeable read is taken as the
		// writer lock, which the recursive locks let its holder take again inside.
		WriteLock = WriterLock,
		UpgradeableReadLock = WriterLock,
		MonitorReader = ReaderLock,
		ReaderWriterLock = WriterLock,
		/// <summary>
		/// The name the enterprise engine's update manager gives the reader lock.
		/// </summary>
		Lock = ReaderLock,

		/// <summary>
		/// Another name of ReaderLock, used by part of the callers.
		/// </summary>
		Reader = ReaderLock,

		/// <summary>
		/// Another name of WriterLock, used by part of the callers.
		/// </summary>
		Writer = WriterLock,

		/// <summary>
		/// The name the enterprise engine's user directories give the upgradeable read (taken as the writer lock).
		/// </summary>
		UpgradeableReaderLock = WriterLock,

		/// <summary>
		/// The names the web administration's menu gives the reader lock, the writer lock and the upgradeable read (taken as the writer lock).
		/// </summary>
		Read = ReaderLock,
		Write = WriterLock,
		UpgradableReaderLock = WriterLock,
		/// <summary>
		/// The names the Mail Gateway's SMTP client provider and database directory give the upgradeable read (taken as the writer lock).
		/// </summary>
		UpgradableReader = WriterLock,
		UpgradeableReader = WriterLock,
		// and the upgradable reader of the SMTP edition's keep-alive
		UpgradableRead = WriterLock
	}
}
