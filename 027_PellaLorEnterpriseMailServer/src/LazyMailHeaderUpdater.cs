using System;
using System.Collections;
using System.Collections.Specialized;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.MailServer
{
    public class LazyMailHeaderUpdater : ILazyMailHeaderUpdater, IDisposable
    {
        private static LazyMailHeaderUpdater _instance = new LazyMailHeaderUpdater();
        
        // maintains the update queue
        private ArrayList _headerUpdateQueue;

        // corresponding Udaters header is waiting this time span before updating 
        private System.Timers.Timer _timerCleanUp;

        private readonly TimeSpan _updateTimeSpan;

        private readonly int _cleanup_Interval;

        private bool _disposed;

#region Collecting Header

        // We are relatively frequently adding data to the queue so we try
        // to avoid  unnecessary synchronizations.
        private readonly object SyncObject = new object(); 
        
        public static LazyMailHeaderUpdater Current
        {
            get { return _instance; }
        }

        private class HeaderData
        {
            public ArrayList Headers;
            public StringDictionary Properties;
            public string UniqueUserID;
            public DateTime CreateTimeStamp;

            /// <summary>
            /// The lists are stored by reference, not copied; changes the caller makes to them
            /// after enqueueing show up when the entry is processed.
            /// </summary>
            public HeaderData(string uniqueUserID, ref ArrayList headers, ref StringDictionary properties)
            {
                Headers = headers;
                UniqueUserID = uniqueUserID;
                Properties = properties;
                CreateTimeStamp = DateTime.Now;
            }
        }


        /// <summary>
        /// Adds message data to the update queue of the Exchange 2000 backend.
        /// </summary>
        /// <param name="uniqueUserID">user to whom the message belongs</param>
        /// <param name="headers">message headers container</param>
        /// <param name="properties">containes additional message meta info</param>

        public void Enqueue(string uniqueUserID,ref ArrayList headers, ref StringDictionary properties)
        {
            if (!_disposed)
            {
                // An empty header list is never queued, so every queued entry has at least one
                // header to apply.
                if (headers.Count > 0)
                {
                    lock (_headerUpdateQueue.SyncRoot)
                    {
                        _headerUpdateQueue.Add(new HeaderData(uniqueUserID, ref headers, ref properties));
                    }
                }
            }
        }
#endregion

#region timer handling
        /// <summary>
        /// CleanUps the message queue. 
        /// </summary>
        /// <param name="sender">Sender of the elapsed event</param>
        /// <param name="e">Associated arguemets</param>

        private void Timer_CleanUp_Elapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer callback runs on a thread-pool thread, so it takes the same lock as
            // Enqueue; entries added meanwhile wait until the scan finishes.
            lock (_headerUpdateQueue.SyncRoot)
            {
                DateTime now = DateTime.Now;
                int cnt = _headerUpdateQueue.Count;

                int idx = 0;
                // Removing an entry shifts the rest down, so idx only advances when an entry is
                // kept and cnt shrinks on removal; every entry is visited once per tick.
                while (idx < cnt)
                {
                    HeaderData headerData = _headerUpdateQueue[idx] as HeaderData;

                    if (headerData != null)
                    {
                        // An entry is due only once it is strictly older than _updateTimeSpan;
                        // with a span of 5 minutes, an entry created at 10:00:00 is processed on
                        // the first tick after 10:05:00.
                        if ( headerData.CreateTimeStamp + _updateTimeSpan < now )
                        {
                            UpdateMessageStatus( ref headerData );
                            _headerUpdateQueue.RemoveAt(idx);
                            cnt--;
                        }
                        else 
                        {
                            idx++;
                        }
                    }
                    else
                    {
                        // Anything that is not a HeaderData is dropped without processing so it
                        // cannot stall the queue.
                        _headerUpdateQueue.RemoveAt(idx);
                        cnt--;
                    }
                }

            }
        }

#endregion
        
#region MessageUpdating

        /// <summary>
        /// Updates a message in the Inbox folder of a Exchange 2000 account.
        /// </summary>
        /// <param name="data">message information</param>
        /// <returns>Returns true if the message got modified.</returns>

        private bool UpdateMessageStatus( ref HeaderData data)
        {
            bool result = false;

            IUser user = EngineBase.Current.UserDirectory.GetUserFromUniqueID(data.UniqueUserID);

            // An unknown user ID yields false, and the entry is still removed from the queue by
            // the caller.
            if (user == null)
                return result;

            // A missing IsBlock property counts as false; a value that bool.Parse rejects throws
            // out of the timer callback.
            bool block = data.Properties["IsBlock"] != null ? bool.Parse(data.Properties["IsBlock"]) : false;

            // The item is named after the message's subject; the message loaded from it must carry
            // the queued Message-ID.
            string item = data.Properties["Subject"] + ".EML";
            string path;

            // when dealing with a public folder set the item path to the one of the spam folder
            if (user.UserType == USER_TYPE.PUBLIC_FOLDER) 
            {
                if (block)
                {
                    // post messages to the public spam folder from folder root.
                    path = ExchangePathHelper.FormatPublicFolderItemPath(user, ExchangePathHelper.SPAMFOLDER_NAME + "/" + item);
                }
                else
                {
                    path = ExchangePathHelper.FormatPublicFolderItemPath(user, item);
                }
            }
            else
            {
                if (block)
                {
                    path = ExchangePathHelper.FormatItemPath(user.MailboxUsername, user.MailboxDomainName, ExchangePathHelper.SPAMFOLDER_NAME + "/" + item);
                }
                else
                {
                    path = EngineBase.Current.MailServer.GetInboxPath(user) + "/" + item;
                }
            }

            IMailMessage msg = null;
            try 
            {
                msg = new ExchangeMailMessageEx(user, path, data.Properties["MessageID"]);
                if (msg != null ) 
                {
                    msg.SetHeaders(data.Headers.ToArray( typeof(IHeader)) as IHeader[]);
                    result = true;
                }
            }
            catch (Exception) 
            {
                result = false;
            }
            finally
            {
                if (msg != null) 
                {
                    msg.WriteHeaders();
                    msg.Dispose();
                    msg = null;
                }
            }
            return result;

        }
#endregion

#region Implementation of IDisposeable

        public void Dispose()
        {
            // Repeated Dispose calls do nothing after the first.
            if (!_disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

        }

        private void Dispose(bool disposing)
        {

            if (disposing)
            {
                lock (SyncObject) 
                {
                    if (_timerCleanUp != null) 
                    {
                        _timerCleanUp.Enabled = false; 
                        _timerCleanUp.Dispose();
                        _timerCleanUp = null;
	                    // Queued updates that are not yet due are discarded, not applied.
	                    _headerUpdateQueue.Clear();
                    }
                }

            }
            // Enqueue checks this flag, so calls after disposal are silently ignored.
            _disposed = true;
        }

#endregion

    }
}
