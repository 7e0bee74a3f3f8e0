using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager
{
    /// <summary>
    /// The notification list containing NotificationEntries
    /// </summary>
    [Serializable]
    public sealed class NotificationList : FastSerializableList<NotificationEntry>
    {
        /// <summary>
        /// Initializes a new instance of the NotificationList class
        /// </summary>
        public NotificationList()
            : base()
        { }

        /// <summary>
        /// Initializes a new instance of the NotificationList class
        /// </summary>
        /// <param name="capacity">Capacity</param>
        public NotificationList(int capacity)
            : base(capacity)
        { }

        /// <summary>
        /// Initializes a new instance of the NotificationList class
        /// </summary>
        /// <param name="collection">Collection</param>
        public NotificationList(IEnumerable<NotificationEntry> collection)
            : base(collection)
        { }

        /// <summary>
        /// Initializes a new isntance of the NotificationList class
        /// </summary>
        /// <param name="reader">Serialization reader object</param>
        public NotificationList(SerializationReader reader)
            : base(reader)
        { }

        /// <summary>
        /// Initializes a new isntance of the NotificationList class
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Streaming context</param>
        private NotificationList(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Get the list of notifications by usergroup-id
        /// </summary>
        /// <param name="usergroupID">Usergroup-id to get the notifications from</param>
        /// <returns>List of notifications</returns>
        public NotificationList GetNotificationListPerUsergroup(Guid usergroupID)
        {
            // The global usergroup acts as a wildcard and gets every entry; any other id matches
            // only entries with exactly that usergroup.
            if (usergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
            {
                // The result is a new list, so adding or removing items does not touch this list,
                // though the entries themselves are shared.
                return new NotificationList(this.FindAll((n) => n.UsergroupID.Equals(usergroupID)));
            }
            else
            {
                // A copy is returned even here, so callers can change the result without affecting
                // this list.
                return new NotificationList(this);
            }
        }

        /// <summary>
        /// Used to automatically register the serialization surrogate.
        /// DO NOT REMOVE FOR PLUGINS!!!!
        /// </summary>
        public override void RegisterSerializationSurrogate()
        {
            // Registers the same surrogate as NotificationEntry, which covers both types.
            SerializationWriter.TypeSurrogates.Add(new NotificationListFastSerializationTypeSurrogate());
        }
    }
}
