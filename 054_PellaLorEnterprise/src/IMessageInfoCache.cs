using System;

namespace PellaLor.Enterprise
{	
	/// <summary>
	/// Should be implemented by the message container. This container should keep track
	/// of all filters that passed when a message has arrived, using a timeout feature when
	/// the filter doesn't receive the message in a reasonable time.
	/// </summary>
	public interface IMessageInfoCache : ICaching, IDisposable
	{

		void RemoveMessageInfo(ref string messageID);

		IMessageInfo GetMessageInfo(ref string messageID);

		void SetMessageInfo(ref string messageID, ref IMessageInfo msgInfo);

		void ClearHandleCache();

		/// <summary>
		/// Pair each LockHandleCache with UnlockHandleCache in a finally block, so an exception
		/// cannot leave the handle cache locked.
		/// </summary>
		void LockHandleCache();

		void UnlockHandleCache();

		/// <summary>
		/// Synchronization root object to ensure synchronized access
		/// to the message info instances.
		/// </summary>
		object SyncRoot { get; }
	}
}
