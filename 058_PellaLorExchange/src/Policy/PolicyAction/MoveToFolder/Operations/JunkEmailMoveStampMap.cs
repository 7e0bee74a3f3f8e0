/*
 * Keeps one integer stamp per user, keyed by user Guid, and stores the whole map as the
 * configuration value MoveToFolder/JunkEmailMoveStamp. The outer class loads the map at
 * construction, guards each access with a reader-writer lock, and writes the map back after a
 * change. The nested class serializes as a count followed by Guid and stamp pairs. A subscription
 * to the user-deletion event drops stamps for removed users, and Dispose unsubscribes and disposes
 * the lock.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using PellaLor.Common;
using PellaLor.Common.Threading;
using PellaLor.Exchange.Data;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;


namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Operations
{
	
	#region JunkEmailMoveStampMap

	internal sealed class JunkEmailMoveStampMap : ExDisposable
	{
		#region JunkEmailMoveStampMapInternal

		[Serializable]
		public sealed class JunkEmailMoveStampMapInternal : FastSerializableObject
		{
			private Dictionary<Guid, Int32> _junkEmailMoveStampMap = new Dictionary<Guid, int>();

			public JunkEmailMoveStampMapInternal()
			{
			}

			/// <summary>
			/// The whole map arrives as one byte array stored under the name "_" and is rebuilt by
			/// DeserializeObjectData.
			/// </summary>
			private JunkEmailMoveStampMapInternal(SerializationInfo info, StreamingContext context)
			{
				SerializationReader reader = new SerializationReader(info.GetValue("_", typeof(Byte[])) as Byte[]);
				this.DeserializeObjectData(reader);
				reader = null;
			}

			public override void SerializeObjectData(SerializationWriter writer)
			{
				// The count is written first so DeserializeObjectData knows how many Guid and
				// Int32 pairs to read; both methods must keep the same field order.
				writer.Write(_junkEmailMoveStampMap.Count);
				foreach(KeyValuePair<Guid, int> pair in _junkEmailMoveStampMap)
				{
					writer.Write(pair.Key);
					writer.Write(pair.Value);
				}
			}

			public override void DeserializeObjectData(SerializationReader reader)
			{
				int count = reader.ReadInt32();
				// A duplicate Guid in the stream makes Add throw ArgumentException, and a negative
				// count throws from the dictionary constructor; a count of 0 yields an empty map.
				_junkEmailMoveStampMap = new Dictionary<Guid, int>(count);
				for (int i = 0; i != count; ++i)
				{
					Guid uniqueUserId = reader.ReadGuid();
					int stamp = reader.ReadInt32();
					_junkEmailMoveStampMap.Add(uniqueUserId, stamp);
				}
			}

			internal bool TryGetValue(Guid uniqueUserID, out int junkEmailMoveStamp)
			{
				return _junkEmailMoveStampMap.TryGetValue(uniqueUserID, out junkEmailMoveStamp);
			}

			/// <summary>
			/// Returns true only when the map changed, through a new key or a different stamp.
			/// Add(id, 5) twice gives true, then false.
			/// </summary>
			internal bool Add(Guid uniqueUserID, int junkEmailMoveStamp)
			{
				int existingJunkEmailMoveStamp;

				if (!_junkEmailMoveStampMap.TryGetValue(uniqueUserID, out existingJunkEmailMoveStamp))
				{
					_junkEmailMoveStampMap.Add(uniqueUserID, junkEmailMoveStamp);
					return true;
				}
				else if (existingJunkEmailMoveStamp != junkEmailMoveStamp)
				{
					_junkEmailMoveStampMap[uniqueUserID] = junkEmailMoveStamp;
					return true;
				}
				return false;
			}

			internal void Remove(Guid uniqueUserID)
			{
				_junkEmailMoveStampMap.Remove(uniqueUserID);
			}
		}

		#endregion


		private JunkEmailMoveStampMapInternal _map;

		
		internal JunkEmailMoveStampMap()
		{
			// Loading before subscribing ensures the deletion handler never sees a null _map.
			LoadFromDataStore();	
			SolutionEventPool.Current.Subscribe("USERDIRECTORYDELETEUSERS", new EventHandler(UserdirectoryDeleteUserFired));
		}

		internal bool TryGetValue(Guid uniqueUserID, out int junkEmailMoveStamp)
		{
			try
			{
				SyncObject.AcquireReaderLock();
				return _map.TryGetValue(uniqueUserID, out junkEmailMoveStamp);
			}
			finally
			{
				SyncObject.ReleaseReaderLock();
			}
		}

		internal void Add(Guid uniqueUserID, int junkEmailMoveStamp)
		{
			try
			{
				SyncObject.AcquireWriterLock();
				// The store is written only when the nested Add reports a change, and the write
				// happens while the writer lock is still held.
				if (_map.Add(uniqueUserID, junkEmailMoveStamp))
				{
					SaveToDataStore();
				}
			}
			finally
			{
				SyncObject.ReleaseWriterLock();
			}
		}

		private void LoadFromDataStore()
		{
			// The as cast yields null when nothing is stored or the stored value has another type;
			// either case starts an empty map.
			_map = ExchangeDataManager.Current.GetConfigurationValue("MoveToFolder", "JunkEmailMoveStamp") as JunkEmailMoveStampMapInternal;
			if (_map == null)
			{
				_map = new JunkEmailMoveStampMapInternal();
			}
		}

		private void SaveToDataStore()
		{
			ExchangeDataManager.Current.SetConfigurationValue("MoveToFolder", "JunkEmailMoveStamp", _map);
		}

		/// <summary>
		/// Accepts a Guid array or a single Guid in Result and ignores other payloads. Every
		/// exception is swallowed, so removals already made stay in memory even if the save throws.
		/// </summary>
		private void UserdirectoryDeleteUserFired(object sender, EventArgs e)
		{
			try
			{
				Common.ObjectEventArgs objectEventArgs = e as Common.ObjectEventArgs;
				if (objectEventArgs != null)
				{
					Guid[] uniqueUserIDs = null;
					if (objectEventArgs.Result is Guid[])
					{
						uniqueUserIDs = (Guid[])objectEventArgs.Result;
					}
					else if (objectEventArgs.Result is Guid)
					{
						uniqueUserIDs = new Guid[]{(Guid)objectEventArgs.Result};
					}
					
					if (uniqueUserIDs != null)
					{
						try
						{
							SyncObject.AcquireWriterLock();
							foreach(Guid uniqueUserID in uniqueUserIDs)
							{
								_map.Remove(uniqueUserID);
							}
							// Saved once after all removals, even when none of the ids had a
							// stamp.
							SaveToDataStore();
						}
						finally
						{
							SyncObject.ReleaseWriterLock();
						}
					}
				}
			}
			catch (Exception)
			{
			}		
		}

		private readonly IReaderWriterLock SyncObject = new SpinReaderWriterLock();

		public SingletonDisposeStrategyEnum DisposeStrategy
		{
			get
			{
				return SingletonDisposeStrategyEnum.ShutdownStrategy;
			}
		}

		protected override void Dispose (bool disposing)
		{
			if (disposing)
			{
				SolutionEventPool.Current.Unsubscribe("USERDIRECTORYDELETEUSERS", new EventHandler(UserdirectoryDeleteUserFired));
				
				SyncObject.Dispose();
			}
		}
	}

	#endregion
}
