/*
 * A serializable list of TopMailboxesStatistics entries that can be built empty, pre-sized, from a
 * sequence or from serialized data, and cloned element by element.
 */
using System;
using System.Collections.Generic;

using PellaLor.Common;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Enterprise.Data.Statistics
{
    [Serializable]
    public sealed class TopMailboxesStatisticsList : FastSerializableList<TopMailboxesStatistics>, ICloneable<TopMailboxesStatisticsList>
    {
        public TopMailboxesStatisticsList() : base()
        {
        }
        
        public TopMailboxesStatisticsList(int capacity) : base(capacity)
        {
        }

        public TopMailboxesStatisticsList(IEnumerable<TopMailboxesStatistics> collection) : base(collection)
        {
        }
        
        public TopMailboxesStatisticsList(SerializationReader reader)
        {
            this.DeserializeObjectData(reader);
        }
        
        private TopMailboxesStatisticsList(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Expects the serialized list as a byte array stored under the name "_" and reads the
            // entries from it.
            SerializationReader reader = new SerializationReader(info.GetValue("_", typeof(byte[])) as byte[]);

            this.DeserializeObjectData(reader);
            reader = null;
        }
        
        public TopMailboxesStatisticsList Clone()
        {
            // Pre-sizes the copy to Count and clones each entry, so changing an entry in the copy
            // leaves the original's entries unchanged.
            TopMailboxesStatisticsList clone = new TopMailboxesStatisticsList(this.Count);
            
            foreach (TopMailboxesStatistics current in this)
            {
                clone.Add(current.Clone());
            }
            
            return clone;
        }
    }
}
