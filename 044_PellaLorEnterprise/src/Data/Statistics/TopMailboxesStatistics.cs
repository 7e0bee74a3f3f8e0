/*
 * Holds one row of top-mailbox statistics: a mailbox ID, a user name and a total for each of three
 * groups, processed, blocked and ignored. The three factory methods fill one group and leave the
 * other two at Guid.Empty, an empty string and zero, while the nine-argument constructor sets all
 * of them. SerializeObjectData and DeserializeObjectData write and read the nine fields in one
 * fixed order. Clone copies them field by field, and JsonSerialize writes them as named
 * attributes.
 */
using System;
using System.IO;

using PellaLor.Common;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Data.Statistics
{
    [Serializable]
    public sealed class TopMailboxesStatistics : FastSerializableObject, ICloneable<TopMailboxesStatistics>, IJSONWritableObject, IJSONWritableObjectWithSurrogate
    {

        /// <summary>
        /// Processing group. In entries made by CreateBlockedEntry or CreateIgnoredEntry these
        /// three stay Guid.Empty, an empty string and zero.
        /// </summary>
        private Guid _processingUniqueID;
        private string _processingUsername;
        private ulong _processingTotal;

        private Guid _blockingUniqueID;
        private string _blockingUsername;
        private ulong _blockingTotal;

        private Guid _ignoringUniqueID;
        private string _ignoringUsername;
        private ulong _ignoringTotal;


        /// <summary>
        /// Example: CreateProcessedEntry(id, "a", 42) gives ProcessingTotal 42, while BlockingTotal
        /// and IgnoringTotal are 0 and both other names are empty strings, not null.
        /// </summary>
        public static TopMailboxesStatistics CreateProcessedEntry(Guid processingUniqueID, string processingUsername, ulong processingTotal)
        {
            return new TopMailboxesStatistics(processingUniqueID, processingUsername, processingTotal, Guid.Empty, string.Empty, 0, Guid.Empty, string.Empty, 0);
        }
        
        public static TopMailboxesStatistics CreateBlockedEntry(Guid blockingUniqueID, string blockingUsername, ulong blockingTotal)
        {
            return new TopMailboxesStatistics(Guid.Empty, string.Empty, 0, blockingUniqueID, blockingUsername, blockingTotal, Guid.Empty, string.Empty, 0);
        }
        
        public static TopMailboxesStatistics CreateIgnoredEntry(Guid ignoringUniqueID, string ignoringUsername, ulong ignoringTotal)
        {
            return new TopMailboxesStatistics(Guid.Empty, string.Empty, 0, Guid.Empty, string.Empty, 0, ignoringUniqueID, ignoringUsername, ignoringTotal);
        }

        /// <summary>
        /// Leaves every field at its default, so the three user names are null until set.
        /// BinaryWriter.Write(string) throws ArgumentNullException on null, so set them before
        /// calling SerializeObjectData.
        /// </summary>
        public TopMailboxesStatistics()
        {
        }
        
        public TopMailboxesStatistics(Guid processingUniqueID, string processingUsername, ulong processingTotal,
            Guid blockingUniqueID, string blockingUsername, ulong blockingTotal,
            Guid ignoringUniqueID, string ignoringUsername, ulong ignoringTotal)
        {
            this._processingUniqueID = processingUniqueID;
            this._processingUsername = processingUsername;
            this._processingTotal = processingTotal;

            this._blockingUniqueID = blockingUniqueID;
            this._blockingUsername = blockingUsername;
            this._blockingTotal = blockingTotal;

            this._ignoringUniqueID = ignoringUniqueID;
            this._ignoringUsername = ignoringUsername;
            this._ignoringTotal = ignoringTotal;
        }

        /// <summary>
        /// Backs Clone. Strings are immutable and the other fields are value types, so the copy
        /// shares no mutable state with its source.
        /// </summary>
        private TopMailboxesStatistics(TopMailboxesStatistics clone)
        {
            this._processingUniqueID = clone._processingUniqueID;
            this._processingUsername = clone._processingUsername;
            this._processingTotal = clone._processingTotal;

            this._blockingUniqueID = clone._blockingUniqueID;
            this._blockingUsername = clone._blockingUsername;
            this._blockingTotal = clone._blockingTotal;

            this._ignoringUniqueID = clone._ignoringUniqueID;
            this._ignoringUsername = clone._ignoringUsername;
            this._ignoringTotal = clone._ignoringTotal;
        }


        /// <summary>
        /// Nothing here reads from the reader; the field values depend on what the base constructor
        /// does with it.
        /// </summary>
        public TopMailboxesStatistics(SerializationReader reader) : base(reader)
        {
        }
        
        public TopMailboxesStatistics(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }


        public Guid ProcessingUniqueID
        {
            get { return _processingUniqueID; }
            set { _processingUniqueID = value; }
        }

        public string ProcessingUsername
        {
            get { return _processingUsername; }
            set { _processingUsername = value; }
        }

        public ulong ProcessingTotal
        {
            get { return _processingTotal; }
            set { _processingTotal = value; }
        }


        public Guid BlockingUniqueID
        {
            get { return _blockingUniqueID; }
            set { _blockingUniqueID = value; }
        }

        public string BlockingUsername
        {
            get { return _blockingUsername; }
            set { _blockingUsername = value; }
        }

        public ulong BlockingTotal
        {
            get { return _blockingTotal; }
            set { _blockingTotal = value; }
        }

        public Guid IgnoringUniqueID
        {
            get { return _ignoringUniqueID; }
            set { _ignoringUniqueID = value; }
        }

        public string IgnoringUsername
        {
            get { return _ignoringUsername; }
            set { _ignoringUsername = value; }
        }

        public ulong IgnoringTotal
        {
            get { return _ignoringTotal; }
            set { _ignoringTotal = value; }
        }


        /// <summary>
        /// The write order is the format: processing, blocking, then ignoring, each as Guid,
        /// string, ulong. DeserializeObjectData must read in this same order and with the same
        /// types, so adding, removing or reordering a field means changing both methods together.
        /// </summary>
        public override void SerializeObjectData(SerializationWriter writer)
        {
            // The casts bind the string and ulong writes to BinaryWriter overloads. The reads in
            // DeserializeObjectData cast to BinaryReader, so both sides use matching calls.
            writer.Write(this._processingUniqueID);
            ((BinaryWriter)writer).Write(this._processingUsername);
            ((BinaryWriter)writer).Write(this._processingTotal);

            writer.Write(this._blockingUniqueID);
            ((BinaryWriter)writer).Write(this._blockingUsername);
            ((BinaryWriter)writer).Write(this._blockingTotal);

            writer.Write(this._ignoringUniqueID);
            ((BinaryWriter)writer).Write(this._ignoringUsername);
            ((BinaryWriter)writer).Write(this._ignoringTotal);
        }

        /// <summary>
        /// Overwrites all nine fields, reading them in the exact order SerializeObjectData wrote
        /// them.
        /// </summary>
        public override void DeserializeObjectData(SerializationReader reader)
        {
            this._processingUniqueID = reader.ReadGuid();
            this._processingUsername = ((BinaryReader)reader).ReadString();
            this._processingTotal = ((BinaryReader)reader).ReadUInt64();

            this._blockingUniqueID = reader.ReadGuid();
            this._blockingUsername = ((BinaryReader)reader).ReadString();
            this._blockingTotal = ((BinaryReader)reader).ReadUInt64();

            this._ignoringUniqueID = reader.ReadGuid();
            this._ignoringUsername = ((BinaryReader)reader).ReadString();
            this._ignoringTotal = ((BinaryReader)reader).ReadUInt64();
        }

        /// <summary>
        /// Returns an independent copy through the private copy constructor, so changing the copy's
        /// properties doesn't touch this instance.
        /// </summary>
        public TopMailboxesStatistics Clone()
        {
            return new TopMailboxesStatistics(this);
        }
        
        /// <summary>
        /// Writes the nine fields under their public property names, in group order. A new field
        /// needs its own entry here as well as in the binary methods and the copy constructor.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("ProcessingUniqueID", _processingUniqueID, true),
                writer.CreateAttributeSerializer("ProcessingUsername", _processingUsername, true),
                writer.CreateAttributeSerializer("ProcessingTotal", _processingTotal, true),

                writer.CreateAttributeSerializer("BlockingUniqueID", _blockingUniqueID, true),
                writer.CreateAttributeSerializer("BlockingUsername", _blockingUsername, true),
                writer.CreateAttributeSerializer("BlockingTotal", _blockingTotal, true),

                writer.CreateAttributeSerializer("IgnoringUniqueID", _ignoringUniqueID, true),
                writer.CreateAttributeSerializer("IgnoringUsername", _ignoringUsername, true),
                writer.CreateAttributeSerializer("IgnoringTotal", _ignoringTotal, true)
            );
        }
    }
}
