/*
 * Carries one routing entry, a user group ID with its domains and SMTP IP addresses, through the
 * fast serializer. SerializeObjectData and DeserializeObjectData must keep the same order: the
 * GUID, then the domains, then the addresses. Changing one method without the other makes earlier
 * data unreadable.
 */
using System;

using PellaLor.Common.Datatypes;
using PellaLor.Common;
using PellaLor.Common.Net;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.SMTP.Net
{
    [Serializable]
    public class RoutingEntryData : PellaLor.Common.IO.Serialization.FastSerializableObject
    {
        /* MEMBER VARIABLES */
        public Guid UsergroupID;
        public string[] Domains;
        public string[] SMTPIPAddresses;

        /* INITIALIZATION */
        public RoutingEntryData()
        {
        }

        private RoutingEntryData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public override void SerializeObjectData(PellaLor.Common.IO.Serialization.SerializationWriter writer)
        {
            // Field order here must match the reads in DeserializeObjectData.
            writer.Write(UsergroupID);
            writer.Write<string>(Domains);
            writer.Write<string>(SMTPIPAddresses);
        }

        public override void DeserializeObjectData(PellaLor.Common.IO.Serialization.SerializationReader reader)
        {
            UsergroupID = reader.ReadGuid();
            Domains = reader.ReadStringArray();
            SMTPIPAddresses = reader.ReadStringArray();
        }
    }
}
