using System;
using System.Collections;
using System.Threading;

namespace PellaLor.Enterprise
{
    /// <summary>
    /// The engine's messages in work by their message ID, so that the sinks, the connector and the filters share one copy
    /// of each: the cache holds a reference of each message it keeps and lets it go when it is removed, replaced, or
    /// older than the cache's time (a message whose time is renewed stays).
    /// </summary>
    internal sealed class MessageInfoCache : MarshalByRefObject, IMessageInfoCache
    {
        private static readonly TimeSpan TIMEOUT = TimeSpan.FromMinutes(30);

        private readonly Hashtable _messages = new Hashtable();
        private readonly object _syncRoot = new object();
        private readonly object _handleLock = new object();
        private readonly Timer _timer;

        internal MessageInfoCache()
        {
            _timer = new Timer(delegate { RemoveExpired(); }, null, TIMEOUT, TIMEOUT);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public object SyncRoot
        {
            get { return _syncRoot; }
        }

        public IMessageInfo GetMessageInfo(ref string messageID)
        {
            lock (_syncRoot)
            {
                return _messages[messageID] as IMessageInfo;
            }
        }

        public void SetMessageInfo(ref string messageID, ref IMessageInfo msgInfo)
        {
            IMessageInfo replaced;
            lock (_syncRoot)
            {
                replaced = _messages[messageID] as IMessageInfo;
                msgInfo.AddReference();
                _messages[messageID] = msgInfo;
            }
            if (replaced != null && replaced != msgInfo)
            {
                replaced.ReleaseReference();
            }
        }

        public void RemoveMessageInfo(ref string messageID)
        {
            IMessageInfo removed;
            lock (_syncRoot)
            {
                removed = _messages[messageID] as IMessageInfo;
                _messages.Remove(messageID);
            }
            if (removed != null)
            {
                removed.ReleaseReference();
            }
        }

        /// <summary>Lets go the scanning core's handles of all messages in the cache.</summary>
        public void ClearHandleCache()
        {
            lock (_syncRoot)
            {
                foreach (IMessageInfo message in _messages.Values)
                {
                    message.ReleaseHandle();
                }
            }
        }

        public void LockHandleCache()
        {
            Monitor.Enter(_handleLock);
        }

        public void UnlockHandleCache()
        {
            Monitor.Exit(_handleLock);
        }

        public void ClearCache()
        {
            ArrayList removed;
            lock (_syncRoot)
            {
                removed = new ArrayList(_messages.Values);
                _messages.Clear();
            }
            foreach (IMessageInfo message in removed)
            {
                message.ReleaseReference();
            }
        }

        private void RemoveExpired()
        {
            ArrayList expired = new ArrayList();
            lock (_syncRoot)
            {
                foreach (DictionaryEntry entry in new Hashtable(_messages))
                {
                    if (DateTime.Now - ((IMessageInfo)entry.Value).CreateTime > TIMEOUT)
                    {
                        expired.Add(entry.Value);
                        _messages.Remove(entry.Key);
                    }
                }
            }
            foreach (IMessageInfo message in expired)
            {
                message.ReleaseReference();
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
            ClearCache();
        }
    }
}
