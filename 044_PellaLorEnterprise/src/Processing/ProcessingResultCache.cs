#region

using System;
using System.Collections.Generic;
using System.Text;

using PellaLor.Common;
using PellaLor.Common.Algorithms.xxHash;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Plugin.v1.Client.Filter;

#endregion

namespace PellaLor.Enterprise.Processing
{
  /// <summary>
  /// A cache for storing the results of the processing tasks performed by filters
  /// </summary>
  internal sealed class ProcessingResultCache : ISingleton, ICachingObject
  {
    #region Constants

    /// <summary>
    /// Cached verdicts expire 120 seconds after they are stored, so a result is only reused for the
    /// same message within that window.
    /// </summary>
    private const int DEFAULT_CACHETIMEOUT_SECONDS = 120;

    /// <summary>
    /// The first 16 bytes of a key hold the message signature; the filter part starts at this
    /// offset.
    /// </summary>
    private const int GUID_BYTE_LENGTH = 16;
    /// <summary>
    /// This must equal GUID_BYTE_LENGTH, because the filter part is written at offset
    /// GUID_BYTE_LENGTH straight after a signature of this length.
    /// </summary>
    private const int MAIL_SIGNATURE_BYTE_LENGTH = 16;

    #endregion

    #region Fields

    /// <summary>
    /// The dictionary containing processing results indexed by mail signature and filter guid
    /// </summary>
    private TimeoutDictionaryCache<CacheKey, IMailFilterResult> _processingResultCache;

    #endregion

    #region Initialization

    /// <summary>
    /// Initializes a new instance of the class <see cref="ProcessingResultCache"/>
    /// </summary>
    internal ProcessingResultCache()
    {
      // The singleton registers itself here, so each instance created is handed to the container
      // and disposed on exit.
      _processingResultCache = new TimeoutDictionaryCache<CacheKey, IMailFilterResult>(DEFAULT_CACHETIMEOUT_SECONDS);
      ObjectContainer.RegisterSingleton(this);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Adds the specified filter result to the cache
    /// </summary>
    /// <param name="filterResult">
    /// The result
    /// </param>
    internal void AddProcessingResult(byte[] messageSignature, IMailFilter filter, IMailFilterResult filterResult)
    {
      // Substitute replaces any earlier verdict for the same message and filter pair. The cache
      // then takes its own reference on the stored result.
      _processingResultCache.Substitute(new CacheKey(messageSignature, filter), filterResult);
      filterResult.AddReference();
    }

    #region Query

    /// <summary>
    /// Query if there exists a processing result for the specified <paramref name="filter"/>.
    /// If this is true then the result is contained in <paramref name="filterResult"/>, otherwise it
    /// is false and <paramref name="filterResult"/> is undefined
    /// </summary>
    /// <param name="messageSignature">
    /// The messageSignature.
    /// </param>
    /// <param name="filter">
    /// The <see cref="IMailFilter"/> to query.
    /// </param>
    /// <param name="filterResult">
    /// The filter result if available.
    /// </param>
    /// <returns>
    /// True if <paramref name="filterResult"/> is set,
    /// False if the <paramref name="filter"/> have to invoke its handlers
    /// </returns>
    internal bool TryGetProcessingResult(byte[] messageSignature, IMailFilter filter,
                                         out IMailFilterResult filterResult)
    {
      // The key is rebuilt and rehashed on every lookup. A signature shorter than 16 bytes makes
      // BlockCopy throw before the cache is consulted.
      var key = new CacheKey(messageSignature, filter);
      return _processingResultCache.TryGetValue(key, out filterResult);
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Dispose this instance
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only managed state is held, so a call with disposing set to false does nothing.
    /// </summary>
    private void Dispose(bool disposing)
    {
      // The cache is disposed by its mail processor and again by the object container, where it
      // is registered, when that replaces or releases it; the second call finds nothing left.
      if (disposing && _processingResultCache != null)
      {
        _processingResultCache.Dispose();
        _processingResultCache = null;
      }
    }

    #endregion
    #endregion
    /// <summary>
    /// Clear the cache for the specified filter GUID
    /// </summary>
    internal void ClearCache(Guid filterGUID)
    {
      try
      {
        // The writer lock is held across both the search and the removal, so no other thread can
        // change the entries in between. The search is repeated until no key captured by the
        // predicate remains.
        _processingResultCache.SyncObject.AcquireWriterLock();
        // Key contains message signature + filter GUID .Compare the GUID part only
        // to clear out the cache
        CacheKey key = default(CacheKey);
        // The predicate records the matching key as a side effect, because ContainsKey only
        // reports whether a match exists.
        while (_processingResultCache.ContainsKey(current =>{
                                                           if (current.CompareGuids(filterGUID))
                                                           {
                                                             key = current;
                                                             return true;
                                                           }
                                                           return false;
        }))
        {
          _processingResultCache.Remove(key);
        }
      }
      finally
      {
        // The lock is released in finally, so an exception thrown during the search does not leave
        // it held.
        _processingResultCache.SyncObject.ReleaseWriterLock();
      }
    }

    #region ICachingObject Members

    /// <summary>
    /// Clear the cache
    /// </summary>
    public void ClearCache()
    {
      // Drops every cached verdict for every filter.
      _processingResultCache.Clear();
    }

    #endregion

    #region Nested type: CacheKey

    /// <summary>
    /// A key identifying a cache entry. 
    /// </summary>
    private struct CacheKey : IEqualityComparer<CacheKey>, IEquatable<CacheKey>
    {
      #region Fields

      /// <summary>
      /// The full key in the form <code>+--------- FindToken ---------+--- FilterGUID ---+
      /// |             16 bytes           |     16 bytes    |
      /// +--------------------------------+-----------------+</code>
      /// </summary>
      private readonly byte[] _key;

      /// <summary>
      /// The authoritative xxHash ( less collissions) of the full key - the full key
      /// is compared for results which match in a dictionary compare
      /// </summary>
      private readonly int _hashCode;

      #endregion

      #region Initialization

      /// <summary>
      /// Initializes a new instance of the struct <see cref="CacheKey"/>
      /// </summary>
      internal CacheKey(byte[] messageSignature, IMailFilter filter)
      {
        // The filter's key is appended whole. CompareGuids and FilterGUID read 16 bytes at offset
        // 16, so they need it to be at least 16 bytes long.
        byte[] filterCacheKey = filter.ProcessingResultCacheKey;
        _key = new byte[GUID_BYTE_LENGTH + filterCacheKey.Length];

        // Only the first 16 bytes of the signature are used; any extra bytes do not take part in
        // the key.
        Buffer.BlockCopy(messageSignature, 0, _key, 0, MAIL_SIGNATURE_BYTE_LENGTH);
        Buffer.BlockCopy(filterCacheKey, 0, _key, GUID_BYTE_LENGTH, filterCacheKey.Length);
        // The hash is computed once, when the key is built. It is truncated to int for use with
        // the dictionary.
        _hashCode = (int)xxHashSharp.CalculateHash(_key);
      }

      #endregion

      #region Properties

      private Guid FilterGUID
      {
        get
        {
          var guidBytes = new byte[GUID_BYTE_LENGTH];
          // This reads the 16 bytes after the signature as a Guid, in the same byte order as
          // Guid.ToByteArray.
          Buffer.BlockCopy(_key, GUID_BYTE_LENGTH, guidBytes, 0, GUID_BYTE_LENGTH);
          return new Guid(guidBytes);
        }
      }

      #endregion

      /// <summary>
      /// Compare the last 16 bytes part of the key ( the filter GUID) to the specified value
      /// </summary>
      internal bool CompareGuids(Guid filterGUID)
      {
        // Compares only bytes 16 to 31 against the Guid's ToByteArray layout; the signature part
        // is ignored.
        return Functions.BlockCompare(_key, GUID_BYTE_LENGTH, GUID_BYTE_LENGTH, filterGUID.ToByteArray(), 0);
      }
      #region Equality

      public bool Equals(CacheKey x, CacheKey y)
      {
        return x.Equals(y);
      }

      public int GetHashCode(CacheKey obj)
      {
        return obj._hashCode;
      }

      public override int GetHashCode()
      {
        return _hashCode;
      }

      public override bool Equals(object obj)
      {
        return obj is CacheKey && Equals((CacheKey)obj);
      }

      public bool Equals(CacheKey other)
      {
        // The cached hash is compared first as a cheap rejection. Equal hashes still need a full
        // byte comparison, because different keys can collide.
        return _hashCode == other._hashCode && Functions.BlockCompare(_key, other._key);
      }

      #endregion

      #region Public Methods

      /// <summary>
      /// Conversion for debugging / logging showing key, hashcode and filter GUID
      /// </summary>
      public override String ToString()
      {
        var sb = new StringBuilder(128);
        sb.Append("Signature: ").Append(Conversion.ConvertToHexString(_key, GUID_BYTE_LENGTH)).Append(
          Environment.NewLine).Append("FilterGUID: ")
          .Append(FilterGUID.ToString("D"));
        return sb.ToString();
      }

      #endregion
    }

    #endregion

    #region Nested type: ISingleton Members

    /// <summary>
    /// Get the disposal strategy
    /// </summary>
    public SingletonDisposeStrategyEnum DisposeStrategy
    {
      // OnExit means the container disposes this cache when the application exits.
      get { return SingletonDisposeStrategyEnum.OnExit; }
    }

    #endregion
  }
}
