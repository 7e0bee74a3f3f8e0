using System;
using System.Collections;
using PellaLor.Enterprise.Tools;


namespace PellaLor.Enterprise.MailServer
{
    /// <summary>
    /// Supports searching for messages in a mailbox.
    /// </summary>
    internal class MailboxSearchFolders
    {
        private ArrayList _folders = null;

        /// <summary>
        /// The time in which the folder was created.
        /// </summary>
        public readonly DateTime CreateTime = DateTime.Now;
    

        /// <summary>
        /// Initializes a new instance of the FolderList class.
        /// </summary>
        /// <param name="folders">list of folders string array</param>
        public MailboxSearchFolders( ArrayList folders ) 
        {
            // The caller's list is copied, so later changes to it do not affect this instance.
            _folders = ArrayList.Synchronized(new ArrayList( folders ));
        }


        /// <summary>
        /// Moves the folder at the position indicated by index into the first position
        /// in the list.
        /// </summary>
        /// <param name="idx">folder index</param>
        public void MoveToFirst(int idx)
        {
            // Index 0 is already first, so the lock and list shuffle are skipped.
            if (idx != 0)
            {
                lock( _folders.SyncRoot )
                {
                    // Example: with folders [A, B, C] and idx 2, the order becomes [C, A, B]; an
                    // idx outside the list throws.
                    object folderUri = _folders[idx];
                    _folders.RemoveAt(idx);
                    _folders.Insert(0,folderUri); 
                }
            }
        }

        /// <summary>
        /// Returns copy the list of folders.
        /// </summary>
        public string[] Folders 
        {
            get
            {
                string[] folders = null;
                lock( _folders.SyncRoot)
                {
                    // A fresh array is returned so callers can enumerate it while other threads
                    // reorder the list.
                    folders = _folders.ToArray(typeof(string)) as string[];
                }
                return folders;

            }
        }
    }


    ///<summary>
    ///Controllls the access for searching messages  
    ///</summary>
    internal class MailboxSearchFolderCache
    {
        /// <summary>
        /// List of available search folders.
        /// </summary>	
        private Hashtable _searchFolders = null;

        /// <summary>
        /// Time in which the next cleanup should be performed.
        /// </summary>	
        private DateTime _nextCleanUp = DateTime.Now.AddHours(1);
        private readonly TimeSpan _deleteTimeSpan = new TimeSpan(3, 0, 0);

        /// <summary>
        /// Searches all subfolders of a mailbox for a message, if enabled.
        /// </summary>	
        private bool _searchForMovedMessages = false;

        /// <summary>
        /// Enables caching of the search folders which are used to locate messages.
        /// Thus a second location search can be conducted much faster.
        /// </summary>	
        private bool _cacheSearchFolders = false;



        /// <summary>
        /// Gets or sets whether searching for a message should include
        /// subfolders of the user mailbox.
        /// </summary>

        public bool SearchForMovedMessages 
        {
            get { return _searchForMovedMessages; }
            set { _searchForMovedMessages = value; }
        }

        /// <summary>
        /// Gets or sets whether the search folders are cached.
        /// </summary>
        public bool CacheSearchFolders 
        {
            get { return _cacheSearchFolders; }
            set { _cacheSearchFolders = value; }
        }

        // Number of folders searched for a message (sub-folder cache required ).
        private int _searchDepth = 200;

        /// <summary>
        /// Gets or sets the number of folders searched for a message.
        /// </summary>

        public int SearchDepth
        { 
            get { return _searchDepth; }
            set { _searchDepth = value; }
        }

        private int _searchTimeSlot = 1;

        public int SearchTimeSlot
        {
            get { return _searchTimeSlot; }
            set { _searchTimeSlot = value; }
        }

        /// <summary>
        /// Gets the singleton instance of the search folder cache.
        /// </summary>
        static MailboxSearchFolderCache _instance = new MailboxSearchFolderCache();

        public static MailboxSearchFolderCache Current
        {
            get { return _instance; }
        }

        /// <summary>
        /// Gets a list of search folders.
        /// </summary>
        /// <param name="uri">source URI</param>
        /// <returns> null if folders has not been stored</returns>

        public MailboxSearchFolders GetSearchFolders(string uri)
        {

            MailboxSearchFolders folders;

            // With caching off, lookups always miss and SetSearchFolders stores nothing.
            if( _cacheSearchFolders )
            {
                lock( _searchFolders.SyncRoot )
                {
                    // Expired entries are purged lazily during a lookup rather than by a timer;
                    // the first purge is due an hour after creation, later ones every five
                    // minutes.
                    if( _nextCleanUp < DateTime.Now )
                    {
                        CleanUp();
                    }
                    folders = _searchFolders[uri] as MailboxSearchFolders;
                }
            }
            else
            {
                return null;
            }

            return folders;
        }

        /// <summary>
        /// Sets a list of search folders.
        /// </summary>
        /// <param name="uri">source URI</param>
        /// <param name="folders">search folders</param>

        public void SetSearchFolders(string uri, MailboxSearchFolders folders)
        {
            if( _cacheSearchFolders )
            {
                lock( _searchFolders.SyncRoot )
                {
                    _searchFolders[uri] = folders;
                }
            }
        }

        /// <summary>
        /// Removes out dated items.
        /// </summary>

        private void CleanUp()
        {
            DateTime now = DateTime.Now;

            lock( _searchFolders.SyncRoot )
            {
                // The keys are iterated through IterIsolate because entries are removed from the
                // table inside the loop.
                foreach (string uri in new IterIsolate(_searchFolders.Keys))
                {
                    MailboxSearchFolders searchFolders = _searchFolders[uri] as MailboxSearchFolders;

                    // Entries older than three hours are removed; an entry that is not
                    // MailboxSearchFolders makes this line throw.
                    if( searchFolders.CreateTime + _deleteTimeSpan < now )
                    {
                        _searchFolders.Remove(uri);
                    }
                }
                // The time is read again here, so the next purge is five minutes after this one
                // finishes.
                _nextCleanUp = DateTime.Now.AddMinutes(5);
            }
            
        }


    }

}
