using System;

using PellaLor.Enterprise;
using PellaLor.Enterprise.Filters;
using PellaLor.Enterprise.MailServer;

namespace PellaLor.Enterprise
{
    /// <summary>The messageinfo interface provides means to handle and access information that is in the message it self, ie.
    /// the ones that every filter just before sending messageinfo to the real filter module.
    /// A messageinfo object live untill it dies, can be refreshed by the messageinfocache module.
    /// </summary>
    public interface IMessageInfo : IDisposable
    {
        /// <summary>create time of this messageinfo object
        /// </summary>
        /// <returns>returns datetime object representing time</returns>
        DateTime CreateTime
        {
            // The setter lets a cache refresh restart this object's lifetime without building a
            // new instance.
            set;
            get ;
        }

        /// <summary>accessor method for messageID
        /// </summary>
        /// <returns>returns internal messageID for this message</returns>
        string MessageID
        {
            // Identifies this object in IMessageInfoCache, which takes the same value as its key.
            get;
        }

        /// <summary>Get and set the message as a string
        /// </summary>
        /// <returns>returns string containing full message</returns>
        string Message
        {
            // Changes to the message text should be made while holding the lock on SyncRoot.
            get;
            set;
        }
        
        /// <summary>Gets the size of the message in bytes
        /// </summary>
        /// <returns>returns a long with message size in bytes.</returns>
        long MessageSize
        {
            // A long, so a count in bytes above 2 GB still fits.
            get;
        }

        /// <summary>Save the result to the spamfilter
        /// </summary>
        /// <param name="filterGUID">Unique filter-guid of the spam-filter on which running, use this to
        /// findout which filter is running using this filterresult object
        /// Filters can be programmed to cooperate if several filters are running on the same
        /// message</param>
        /// <param name="filterResult">filterresult from the filter that match an email</param>
        void SetFilterResult(string filterGUID, IFilterResult filterResult);

        /// <summary>Gets the result from the spamfilter, if it already exists
        /// </summary>
        /// <param name="filterGUID">Unique filter-guid of the spam-filter on which the result belongs</param>
        /// <returns>returns Nothing if no result exists</returns>
        IFilterResult GetFilterResult(string filterGUID);

        /// <summary>Tells that this messageinfo object about filter has referred this object,
        /// and must not be killed untill released.
        /// Delaying the deaththreat beyond the auto destruction timer
        /// <seealso cref="IFilter"/>
        /// </summary>
        /// <returns> return the new reference count</returns>
        long AddReference();

        /// <summary>filters invoke this method to signal that they are no longer referring this object.
        /// and this object can start the deathcount beyond the auto destruction timer
        /// <see cref="IFilter"/>
        /// </summary>
        /// <returns> return the new reference count</returns>
        long ReleaseReference();

        /// <summary>gets a handle of a MDB message store object, <see cref="IMessageInfoCache"/>
        /// This can be used with 3. part modules to get access to the message store object
        /// NOTE! This is still in devel status and cant be used!
        /// </summary>
        /// <returns>returns a unmanaged postive value that must be returned with ReleaseHandle after usage</returns>
        uint GetHandle();

        /// <summary>filter modules that got a valid handle, must release it after using it.
        /// </summary>
        void ReleaseHandle();

        /// <summary>accessor method to get full message, inclusive headers and body as a byte array
        /// </summary>
        /// <returns>byte[] that contains message in raw binary form</returns>
        byte[] GetContentRaw();

        /// <summary>Save the message to a .eml file
        /// </summary>
        /// <param name="stream">ADODB stream of the filepath where the we must save file to</param>
        void SaveMessage(ref ADODB.Stream stream);

        /// <summary>Save the message to a .eml file
        /// </summary>
        /// <param name="message">Message text for saving to a file</param>
        void SaveMessage(ref string message);

        /// <summary>Copy the original message to a new location using the specified mail object. This is a pertial copy
        /// copy, only does mail body and headers
        /// </summary>
        /// <param name="dstMail">Destination IMail object</param>
        void CopyMessage(ref PellaLor.Enterprise.Web.IMail dstMail);

        /// <summary>Creates/assigns a new file as a resource to hold the MIME format message data.
        /// </summary>
        /// <param name="filename">full path to filename to hold message data</param>
        void NewFileResource(string filename);

        /// <summary>Object to use with the Monitor class to lock around changes to message.
        /// </summary>
        /// <returns>returns an object that is presisted living through the life bremains</returns>
        object SyncRoot
        {
            // Returns one object for the whole life of the instance, so every thread locks on the
            // same object.
            get;
        }

        /// <summary>
        /// Call this before long work on a cached message so its cache timeout does not expire
        /// partway through.
        /// </summary>
        void EnsureNonImminentCacheTimeout();
    }

    /// <summary>The messageinfo cache interface provides means to manage the cache instances of the message.
    /// It is a good place to store global information that needs to be persisted for several filter.
    /// </summary>
    public interface IMessageInfoCache :  ICaching, IDisposable
    {
        /// <summary>Removes a MessageInfo object from the cache bucket.
        /// </summary>
        /// <param name="messageID">messageID of the message that is currently beeing filtered</param>
        void RemoveMessageInfo(ref string messageID);

        /// <summary>Gets a messageinfo from the cache bucket, ifmessageinfo object is available.
        /// This can be used to share the results of the several filters
        /// </summary>
        /// <param name="messageID">messageID of the message that is currently beeing filtered</param>
        /// <returns>returns a IMessageInfo object that contains generic information that is in the message
        /// such as filter results of previous filters in the filtering chain
        /// <seealso cref="IMessageInfo"/>
        /// </returns>
        IMessageInfo GetMessageInfo(ref string messageID);

        /// <summary>Sets and replace the messageinfo in cache bucket.
        /// </summary>
        /// <param name="messageID">messageID of the message that is currently beeing filtered</param>
        /// <param name="msgInfo">new messageinfo object to be set in the cachebucket
        /// <seealso cref="IMessageInfo"/>
        /// </param>
        void SetMessageInfo(ref string messageID, ref IMessageInfo msgInfo);
        
        /// <summary>Clear the handle cache
        /// </summary>
        void ClearHandleCache();

        /// <summary>locks the cachebucket to synchronise the access and modification by several threads.
        /// </summary>
        void LockHandleCache();
        /// <summary>unlockes the cachebucket to synchronise the access and modification by several threads.
        /// </summary>
        void UnlockHandleCache();

        /// <summary>Object to use with the Monitor class to lock around changes to hashtable.
        /// </summary>
        /// <returns> returns a persisted object that  should live the instance lifetime</returns>
        object SyncRoot
        {
            // This lock is separate from the one taken by LockHandleCache, so using one does not
            // block the other.
            get;
        }
    }
}
