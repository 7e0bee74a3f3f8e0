/*
 * Maps message IDs to unique .eml file paths inside a work directory and keeps each mapping in a
 * timeout cache; when the cache raises its timeout event for an entry, that entry's file is
 * deleted. The constructor empties and recreates the directory. GenerateFilename creates a path
 * only for an ID not yet cached, and GetFilename returns an existing one. Both run under the
 * cache's writer lock and call Revive on an entry they find. Dispose unhooks the handler, disposes
 * the cache and deletes the directory.
 */
using System;

using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.IO;
using PellaLor.Common.Threading;

namespace PellaLor.Exchange.Platform.Exchange.Sink
{
    internal sealed class EventSinkEmlCache : IDisposable
    {
        const int DEFAULT_CACHETIMEOUT_SECONDS = 120;

        private readonly string _eventSinkWorkPath;

        internal EventSinkEmlCache()
        {
            _emlCache.OnCacheItemTimeout +=
                new TimeoutDictionaryCache<string, string>.CacheItemTimeoutDelegate(OnEmlCacheItemTimeout);

            _eventSinkWorkPath = ExchangeConfiguration.EventSinkWorkPath;
            // Paths are built by plain concatenation, so a trailing backslash is needed; for
            // example "C:\work" becomes "C:\work\".
            if (!_eventSinkWorkPath.EndsWith("\\", StringComparison.Ordinal))
            {
                _eventSinkWorkPath += "\\";
            }
            // Deleting first removes files left by an earlier run, so the directory starts empty.
            DirectoryHelper.DirectoryDelete(_eventSinkWorkPath);
            DirectoryHelper.DirectoryEnsureExists(_eventSinkWorkPath);
        }

        private readonly TimeoutDictionaryCache<string, string> _emlCache =
            new TimeoutDictionaryCache<string, string>(DEFAULT_CACHETIMEOUT_SECONDS);

        internal string GenerateFilename(string messageID)
        {
            using (
                ReaderWriterLockManager rwlManager = new ReaderWriterLockManager(_emlCache.SyncObject,
                                                                                 ReaderWriterLockTypeEnum.
                                                                                     WriterLock))
            {
                // The check and the add share one writer lock, so two calls with the same ID
                // cannot both get a path.
                if (!_emlCache.ContainsKey(messageID))
                {
                    string filepath = _eventSinkWorkPath + Guid.NewGuid().ToString("D") + ".eml";
                    _emlCache.Add(messageID, filepath); // add to cache to avoid double adding due to reentrancy.
                    return filepath;
                }
                _emlCache.Revive(messageID);
            }
            // Null means the ID already had a path, which GetFilename can return.
            return null;
        }

        private static void OnEmlCacheItemTimeout(string messageID, string filepath)
        {
            FileHelper.FileDelete(filepath);
        }

        internal string GetFilename(string messageID)
        {
            using (
                ReaderWriterLockManager rwlManager = new ReaderWriterLockManager(_emlCache.SyncObject,
                                                                                 ReaderWriterLockTypeEnum.
                                                                                     WriterLock))
            {
                string filepath;
                if (_emlCache.TryGetValue(messageID, out filepath))
                {
                    _emlCache.Revive(messageID);
                    return filepath;
                }
            }
            return null;
        }

        #region Disposable pattern implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _emlCache.OnCacheItemTimeout -= new TimeoutDictionaryCache<string, string>.CacheItemTimeoutDelegate(OnEmlCacheItemTimeout);
                _emlCache.Dispose();
                // Deletes any .eml files still left in the directory.
                DirectoryHelper.DirectoryDelete(_eventSinkWorkPath);
            }
        }
        #endregion
    }
}
