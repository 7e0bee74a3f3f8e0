/*
 * Base for mail filters that check a message's sender IP address against the configured DNS block
 * lists and mark listed senders as spam. Positive results are cached per instance under a
 * reader-writer lock, keyed by IP address. Each cache entry holds the list name and a stamp set 30
 * minutes after the hit. FilterMessageCallback reads the cache, falls back to DNSBLLookup.Lookup
 * on a miss, and triggers CacheCheck. CacheCheck sweeps out stale entries and entries for lists no
 * longer configured. It relies on LoadSettingsCallback having sorted the server list, because the
 * sweep uses binary search.
 */
namespace PellaLor.Common.Policy.Filter.DNSBL
{
	using System;
	using System.Net;
	using System.Collections.Generic;

	using PellaLor.Common.Platform;
	using PellaLor.Common.Datatypes;
	using PellaLor.Common.Threading;
	using PellaLor.Common.Plugin.v1;
	using PellaLor.Common.Plugin.v1.Client.Filter;

	public abstract class DNSBLFilterBase : MailFilter
	{
		private static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{5438D454-DF5C-4467-B976-B5E235301399}");

		protected DNSBLFilterBase(MailFilterInformationProviderBase informationProvider)
		{
			// The as-cast yields null for any other provider type, and InformationProvider then
			// returns null.
			this._informationProvider = informationProvider as DNSBLFilterInformationProvider;
		}

		public override Guid PolicyPluginGroupGuid
		{
			get { return POLICY_PLUGIN_GROUP_GUID; }
		}

		public override MailFilterInformationProviderBase InformationProvider
		{
			get { return this._informationProvider; }
		}

		public override bool PluginAllowed
		{
			get
			{
				// The answer is kept in a static field shared by all instances and computed once.
				// If resolving the host type throws, the field stays Undefined, this call returns
				// false, and the next call tries again.
				if (DNSBLFilterBase._pluginAllowed == TriState.Undefined)
				{
					try
					{
						switch (ObjectContainer.ResolveSingleton<ProductHostTypeResolver>(true).ProductHostType)
						{
							case ProductHostTypeEnum.Outlook:
							case ProductHostTypeEnum.OutlookExpress:
							case ProductHostTypeEnum.Thunderbird:
							case ProductHostTypeEnum.WindowsMail:
							case ProductHostTypeEnum.WindowsLiveMail:
							case ProductHostTypeEnum.VistaUAC:
							case ProductHostTypeEnum.GenericSMTP:
							case ProductHostTypeEnum.IIS:
								DNSBLFilterBase._pluginAllowed = TriState.True;
								break;

							default:
								DNSBLFilterBase._pluginAllowed = TriState.False;
								break;
						}
					}
					catch (Exception)
					{
					}
				}

				return DNSBLFilterBase._pluginAllowed == TriState.True;
			}
		}

		protected override void FilterMessageCallback(IMailFilterTransaction transaction)
		{
			// We have no intent on caching the resuts for the moment
			transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.DoNotCache;

			// Considered valid by default
			transaction.FilterResult.Result = MailFilterResponseEnum.ValidMail;

			if (this._settings.DoFiltering)
			{
				IPAddress originatingIPAddress = transaction.Mail.SenderIPAddress;

				if (originatingIPAddress != null)
				{
					bool found = false;
					bool checktagain = false;
					string blacklistName = null;
					Pair<string, DateTime> itemResult;

					using (ReaderWriterLockManager manager = new ReaderWriterLockManager(this.CacheSyncObject, ReaderWriterLockTypeEnum.ReaderLock))
					{
						if (this._dnsblCache.TryGetValue(originatingIPAddress, out itemResult))
						{
							// An entry is a hit only while its stamp is not earlier than
							// _cacheTimeout, the time of the next sweep.
							if (itemResult.Second < this._cacheTimeout)
							{
								// Expired
								checktagain = true;
							}
							else
							{
								// Hit
								blacklistName = itemResult.First;
								found = true;
							}
						}
					}

					// The reader lock is already released here, which CacheCheck needs because it
					// takes the writer lock. found stays false, so the address is looked up again
					// below.
					if (checktagain)
					{
						this.CacheCheck();
					}

					if (!found)
					{
						// Only non-empty names are cached, so an address that is on no list is
						// queried again for every message.
						blacklistName = DNSBLLookup.Lookup(originatingIPAddress, this._settings.DNSBLServers);
						if (!string.IsNullOrEmpty(blacklistName))
						{
							using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(this.CacheSyncObject, ReaderWriterLockTypeEnum.WriterLock))
							{
								// Remove comes before Add to replace a stale entry, because
								// Dictionary.Add throws on a duplicate key.
								this._dnsblCache.Remove(originatingIPAddress);
								this._dnsblCache.Add(originatingIPAddress, new Pair<string, DateTime>(blacklistName, DateTime.UtcNow.AddSeconds(DEFAULT_CACHETIMEOUTCHECK_INTERVAL_SECONDS)));
							}
						}
					}

					// Any non-null name, whether from the cache or a fresh lookup, marks the mail
					// as spam with score 100.
					if (blacklistName != null)
					{
						transaction.FilterResult.Result = MailFilterResponseEnum.SpamMail;
						transaction.FilterResult.Reason = "Sender IP address Not Accepted (" +
							originatingIPAddress.ToString() + " listed on " + blacklistName + ")";
						transaction.FilterResult.Score = 100;
					}


					// Sweeps whenever the scheduled time has passed, whether or not this message
					// hit the cache.
					if (this._cacheTimeout < DateTime.UtcNow) this.CacheCheck();
				}
			}
		}

		private void CacheCheck()
		{
			using (ReaderWriterLockManager manager = new ReaderWriterLockManager(this.CacheSyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				// Keys are collected first because removing from a Dictionary while enumerating it
				// throws InvalidOperationException.
				List<IPAddress> deleteableEntries = new List<IPAddress>(this._dnsblCache.Count);

				foreach (IPAddress key in this._dnsblCache.Keys)
				{
					Pair<string, DateTime> resultset = this._dnsblCache[key];
					// Array.BinarySearch needs DNSBLServers sorted, which LoadSettingsCallback
					// does. A negative result means the list name is no longer configured.
					if (resultset.Second < this._cacheTimeout || // Timeouted out
						resultset.First != null && Array.BinarySearch(this._settings.DNSBLServers, resultset.First) < 0 // No longer a blacklist we query
						) deleteableEntries.Add(key);
				}

				for (int index = 0, count = deleteableEntries.Count; index != count; index++) this._dnsblCache.Remove(deleteableEntries[index]);

				// Reset the next timeout check
				this._cacheTimeout = DateTime.UtcNow.AddSeconds(DEFAULT_CACHETIMEOUTCHECK_INTERVAL_SECONDS);
			}
		}

		protected override void LoadSettingsCallback(IMailFilterSettings settings)
		{
			// Settings of any other type cast to null, and the typed overload ignores them,
			// keeping the previous settings.
			this.LoadSettingsCallback(settings as DNSBLFilterSettings);
		}

		private void LoadSettingsCallback(DNSBLFilterSettings settings)
		{
			if (settings != null)
			{
				this._settings = settings;

				using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(this.CacheSyncObject, ReaderWriterLockTypeEnum.WriterLock))
				{
					string[] dnsblservers = this._settings.DNSBLServers;

					// Sort the list so we can use binary searches
					Array.Sort(dnsblservers);

					this._settings.DNSBLServers = dnsblservers;
				}

				// Sweeps at once so that entries for block lists dropped from the new settings are
				// removed.
				this.CacheCheck();
			}
		}

		public override void ClearCache()
		{
			using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(this.CacheSyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				this._dnsblCache.Clear();
			}
		}

		public override Guid UpdateModuleGUID
		{
			get { return FilterCommonConfiguration.UPDATE_MODULE_GUID; }
		}

		public override string GetModuleDescription(int languageID)
		{
			return DNSBLFilterTextResource.GetText(languageID, 1);
		}

		public override string GetModuleFullName(int languageID)
		{
			return DNSBLFilterTextResource.GetText(languageID, 0);
		}

		protected override void Dispose(bool disposing)
		{
			// The null check makes a second Dispose skip the lock.
			if (this.CacheSyncObject != null)
			{
				((IDisposable) this.CacheSyncObject).Dispose();
				this.CacheSyncObject = null;
			}

			base.Dispose(disposing);
		}

		private readonly DNSBLFilterInformationProvider _informationProvider;

		private static TriState _pluginAllowed = TriState.Undefined;

		private DNSBLFilterSettings _settings = new DNSBLFilterSettings();

		/// <summary>
		/// Maps a sender IP address to the block list that listed it and the stamp set when it was
		/// cached.
		/// </summary>
		private readonly Dictionary<IPAddress, Pair<string, DateTime>> _dnsblCache = new Dictionary<IPAddress, Pair<string, DateTime>>();

		private const int DEFAULT_CACHETIMEOUTCHECK_INTERVAL_SECONDS = 30 * 60; // 30 mins

		/// <summary>
		/// The next sweep time, which is also the threshold below which cached entries count as
		/// stale.
		/// </summary>
		private DateTime _cacheTimeout = DateTime.UtcNow.AddSeconds(DEFAULT_CACHETIMEOUTCHECK_INTERVAL_SECONDS);
		private IReaderWriterLock CacheSyncObject = new ReaderWriterLock();
	}
}
