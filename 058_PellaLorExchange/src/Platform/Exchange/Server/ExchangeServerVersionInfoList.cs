/*
 * Holds ExchangeServerVersionInfo records in a list that reuses the base class's fast and standard
 * serialization, and adds a lookup by version text.
 */
namespace PellaLor.Exchange.Platform.Exchange.Server
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using PellaLor.Common.IO.Serialization;

    [Serializable]
    public sealed class ExchangeServerVersionInfoList : FastSerializableList<ExchangeServerVersionInfo>
    {
        public ExchangeServerVersionInfoList()
        {
        }
        
        public ExchangeServerVersionInfoList(Int32 capacity)
            : base(capacity)
        {
        }

        public ExchangeServerVersionInfoList(IEnumerable<ExchangeServerVersionInfo> collection)
            : base(collection)
        {
        }

        public ExchangeServerVersionInfoList(SerializationReader reader)
        {
            this.DeserializeObjectData(reader);
        }
        
        internal ExchangeServerVersionInfoList(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        
        public Boolean Contains(String versionNumber)
        {
            foreach (ExchangeServerVersionInfo fsi in this)
            {
                if (fsi.Version == versionNumber)
                {
                    return true;
                }
            }
            
            return false;
        }
    }
}
