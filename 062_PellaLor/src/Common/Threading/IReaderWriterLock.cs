using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Threading
{
	/// <summary>
	/// リーダ/ライタ ロック
	/// </summary>
	[ComVisible(false)]
	public interface IReaderWriterLock : IDisposable
	{
		/// <summary>
		/// リーダ ロックを取得する
		/// </summary>
		void AcquireReaderLock();

		/// <summary>
		/// ライタ ロックを取得する
		/// </summary>
		void AcquireWriterLock();

		/// <summary>
		/// リーダ ロックを解放する
		/// </summary>
		void ReleaseReaderLock();

		/// <summary>
		/// ライタ ロックを解放する
		/// </summary>
		void ReleaseWriterLock();


		/// <summary>
		/// 停止状態であるかどうか
		/// </summary>
		bool IsDisposed
		{
			// Implementations report true here after Dispose; acquiring or releasing after that
			// point is outside this contract.
			get;
		}
	}
}
