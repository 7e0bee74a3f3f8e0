namespace PellaLor.Common.Plugin.v1.Client.Filter
{
	/// <summary>
	/// The different result when asking the plug-in to cache the result of a filtering
	/// </summary>
	public enum MailFilterCacheFilterResultEnum : byte
	{
		/// <summary>
		/// The plug-in requires no caching 
		/// </summary>
		NoCaching = 0x00,

		/// <summary>
		/// The plug-in requires that the filtering result to be cached for the 
		/// whole policy sender 
		/// </summary>
		CacheForPolicy = 0x01,

		/// <summary>
		/// The plug-in requires that the filtering result to be cached for all
		/// pellalor users
		/// </summary>
		CacheGlobally	= 0x02,

		// The names the plug-ins and engines use for the same choices.

		No = NoCaching,
		NONE = NoCaching,
		DoNotCache = NoCaching,
		DoNotCacheResult = NoCaching,
		DontCacheFilterResult = NoCaching,
		NeverCache = NoCaching,
		NotCached = NoCaching,
		DO_NOT_CACHE = NoCaching,
		FilterResultNotCachedLocally = NoCaching,
		MustBeProcessed = NoCaching,
		InternalCommunication = NoCaching,

		Yes = CacheForPolicy,
		CacheResult = CacheForPolicy,
		CacheFilterResult = CacheForPolicy,
		ResultIsCacheable = CacheForPolicy,
		FilterResultAllowed = CacheForPolicy,
		PositiveOrNegative = CacheForPolicy,
		Whitelisted = CacheForPolicy,
		Allow = CacheForPolicy,

		CacheAllResult = CacheGlobally,

		// The names of the SMTP edition's mail processor: no caching, or for the policy.
		False = NoCaching,
		True = CacheForPolicy
	}
}
