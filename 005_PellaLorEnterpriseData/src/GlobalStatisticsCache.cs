/*
 * Keeps one DataStatisticsContainer per pair of user-group ID and mail direction, behind a
 * reader-writer lock so lookups can overlap while writes get exclusive access. Each operation has
 * two overloads; the group-and-direction form builds a key with CreateKey and then calls the
 * key-based form. Disposing releases the lock object and sets it to null.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Threading;
using PellaLor.Enterprise.Data.Statistics;

namespace PellaLor.Enterprise.Data
{
	internal sealed class GlobalStatisticsCache : ExDisposable
	{
		private IReaderWriterLock SyncObject = new SpinReaderWriterLock();
		/// <summary>
		/// Keys pair the group ID with the direction's integer index from
		/// MailDirectionEnumIndexMapper rather than with the enum value.
		/// </summary>
		private readonly Dictionary<Pair<Guid, int>, DataStatisticsContainer> _cache = new Dictionary<Pair<Guid, int>, DataStatisticsContainer>();

		internal static Pair<Guid, int> CreateKey(Guid usergroupID, MailDirectionEnum mailDirection)
		{
			return new Pair<Guid, int>(usergroupID, MailDirectionEnumIndexMapper.GetIndex(mailDirection));
		}

		internal DataStatisticsContainer this[Guid usergroupID, MailDirectionEnum mailDirection]
		{
			get
			{
				return this[CreateKey(usergroupID, mailDirection)];
			}
		}

		internal DataStatisticsContainer this[Pair<Guid, int> key]
		{
			get
			{
				try
				{
					SyncObject.AcquireReaderLock();
					// Throws KeyNotFoundException when no entry exists; TryGetValue is the
					// non-throwing lookup.
					return _cache[key];
				}
				finally
				{
					SyncObject.ReleaseReaderLock();
				}
			}
		}

		internal bool TryGetValue(Guid usergroupID, MailDirectionEnum mailDirection, out DataStatisticsContainer statistics)
		{
			return TryGetValue(CreateKey(usergroupID, mailDirection), out statistics);
		}

		internal bool TryGetValue(Pair<Guid, int> key, out DataStatisticsContainer statistics)
		{
			try
			{
				SyncObject.AcquireReaderLock();
				return _cache.TryGetValue(key, out statistics);
			}
			finally
			{
				SyncObject.ReleaseReaderLock();
			}
		}

		internal void Add(Guid usergroupID, MailDirectionEnum mailDirection, DataStatisticsContainer statistics)
		{
			Add(CreateKey(usergroupID, mailDirection), statistics);
		}

		internal void Add(Pair<Guid, int> key, DataStatisticsContainer statistics)
		{
			try
			{
				SyncObject.AcquireWriterLock();
				// An existing key is overwritten rather than rejected, so the last caller to add
				// for a key wins.
				if (!_cache.ContainsKey(key))
				{
					_cache.Add(key, statistics);
				}
				else
				{
					_cache[key] = statistics;
				}
			}
			finally
			{
				SyncObject.ReleaseWriterLock();
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The null check makes a second Dispose call do nothing.
			if (disposing && SyncObject != null)
			{
				((IDisposable)SyncObject).Dispose();
				SyncObject = null;
			}
		}
	}
}
