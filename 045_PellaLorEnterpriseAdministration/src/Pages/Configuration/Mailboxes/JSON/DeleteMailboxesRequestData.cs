/*
 * Reads a delete request's JSON, taking the mailbox IDs from its UniqueIDs attribute, and lets
 * callers check that at least one ID arrived.
 */
using System.Collections.Generic;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes.JSON
{
    public sealed class DeleteMailboxesRequestData : IJSONReadableObject, IJSONReadableObjectWithSurrogate
    {
        private List<System.Guid> _uniqueIdList;

        internal List<System.Guid> UniqueIDs
        {
            get { return _uniqueIdList; }
        }

        public void JsonDeserialize(JsonReader reader)
        {
            reader.Deserialize(
                reader.CreateAttributeDeserializer<System.Guid>("UniqueIDs", v => _uniqueIdList = v, null, true));
        }

        internal bool Validate()
        {
            // Returns false when no list was assigned, leaving it null, or when the assigned list
            // is empty.
            return _uniqueIdList != null && _uniqueIdList.Count != 0;
        }
    }
}
