using System;
using System.Runtime.Serialization;
using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Data.Statistics
{
    [Serializable]
    public sealed class GlobalCommunityStatisticsContainer : FastSerializableObject, ICloneable<GlobalCommunityStatisticsContainer>, IJSONWritableObject, IJSONWritableObjectWithSurrogate
    {
        /// <summary>
        /// The community total processed.
        /// </summary>
        public ulong CommunityTotalProcessed;

        /// <summary>
        /// The community total blocked.
        /// </summary>
        public ulong CommunityTotalBlocked;

        /// <summary>
        /// The community last 24 processed.
        /// </summary>
        public ulong CommunityLast24Processed;

        /// <summary>
        /// The community last 24 blocked.
        /// </summary>
        public ulong CommunityLast24Blocked;

        /// <summary>
        /// The community processed factor.
        /// </summary>
        public float CommunityProcessedFactor;

        /// <summary>
        /// The community blocked factor.
        /// </summary>
        public float CommunityBlockedFactor;

        /// <summary>
        /// The community base value timestamp UTC.
        /// </summary>
        public DateTime CommunityBaseValueTimestampUTC;

        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalCommunityStatisticsContainer"/> class.
        /// </summary>
        public GlobalCommunityStatisticsContainer()
        {
            // Starting from zero counters and the present time means CalculateCurrentStatistics
            // returns zero until the factors are set.
            CommunityTotalProcessed = 0;
            CommunityTotalBlocked = 0;
            CommunityProcessedFactor = 0.0f;
            CommunityBlockedFactor = 0.0f;
            CommunityBaseValueTimestampUTC = DateTime.UtcNow;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:FastSerializableObject"/> class.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public GlobalCommunityStatisticsContainer(SerializationReader reader) : base(reader)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:FastSerializableObject"/> class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The serialization context.</param>
        private GlobalCommunityStatisticsContainer(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        #region IFastSerializableObject Interface
        /// <summary>
        /// Serializes the object data.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void SerializeObjectData(SerializationWriter writer)
        {
            // The field order here must match DeserializeObjectData exactly, because the format
            // has no field names.
            writer.Write(CommunityTotalProcessed);
            writer.Write(CommunityTotalBlocked);
            writer.Write(CommunityLast24Processed);
            writer.Write(CommunityLast24Blocked);
            writer.Write(CommunityProcessedFactor);
            writer.Write(CommunityBlockedFactor);
            writer.Write(CommunityBaseValueTimestampUTC);
        }

        /// <summary>
        /// De-serializes the object data.
        /// </summary>
        /// <param name="reader">The de-serialization reader.</param>
        public override void DeserializeObjectData(SerializationReader reader)
        {
            CommunityTotalProcessed = reader.ReadUInt64();
            CommunityTotalBlocked = reader.ReadUInt64();
            CommunityLast24Processed = reader.ReadUInt64();
            CommunityLast24Blocked = reader.ReadUInt64();
            CommunityProcessedFactor = reader.ReadSingle();
            CommunityBlockedFactor = reader.ReadSingle();
            CommunityBaseValueTimestampUTC = reader.ReadDateTime();
        }

        #endregion

        #region IJSONWritableObject Interface

        /// <summary>
        /// Serializes a JSON object.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("TotalProcessed", CommunityTotalProcessed, true),
                writer.CreateAttributeSerializer("TotalBlocked", CommunityTotalBlocked, true),
                writer.CreateAttributeSerializer("Last24Processed", CommunityLast24Processed, true),
                writer.CreateAttributeSerializer("Last24Blocked", CommunityLast24Blocked, true),
                writer.CreateAttributeSerializer("ProcessedFactor", CommunityProcessedFactor, true),
                writer.CreateAttributeSerializer("BlockedFactor", CommunityBlockedFactor, true),
                writer.CreateAttributeSerializer("BaseValueTimestampUTC", CommunityBaseValueTimestampUTC, true));
        }
        #endregion

        #region ICloneable<GlobalCommunityStatisticsContainer> Members

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public GlobalCommunityStatisticsContainer Clone()
        {
            return new GlobalCommunityStatisticsContainer
                {
                    CommunityTotalProcessed = CommunityTotalProcessed,
                    CommunityTotalBlocked =  CommunityTotalBlocked,
                    CommunityLast24Processed = CommunityLast24Processed,
                    CommunityLast24Blocked = CommunityLast24Blocked,
                    CommunityProcessedFactor = CommunityProcessedFactor,
                    CommunityBlockedFactor = CommunityBlockedFactor,
                    CommunityBaseValueTimestampUTC = CommunityBaseValueTimestampUTC
                };
        }

        #endregion
        /// <summary>
        /// Calculates the current statistics based on the base values and the known increments.
        /// </summary>
        /// <param name="communityLast24Processed">The community last24 hour processed.</param>
        /// <param name="communityLast24Blocked">The community last24 hour blocked.</param>
        /// <param name="communityTotalProcessed">The community total processed.</param>
        /// <param name="communityTotalBlocked">The community total blocked.</param>
        public void CalculateCurrentStatistics(out ulong communityLast24Processed, out ulong communityLast24Blocked, out ulong communityTotalProcessed, out ulong communityTotalBlocked)
        {
            DateTime currentTimestamp = DateTime.UtcNow;
            // Elapsed seconds since the base values were taken; this drives the linear
            // extrapolation below.
            double secondsDifference = (currentTimestamp - CommunityBaseValueTimestampUTC).TotalSeconds;

            // Extrapolates linearly, base + seconds * factor. For example, a base of 1000, a
            // factor of 2.5 and 60 seconds gives 1000 + 150 = 1150.
            communityTotalProcessed = CommunityTotalProcessed + Convert.ToUInt64(secondsDifference * CommunityProcessedFactor);
            communityTotalBlocked = CommunityTotalBlocked + Convert.ToUInt64(secondsDifference * CommunityBlockedFactor);

            // The 24-hour values get the same increment as the totals, so they grow without bound
            // until new base values are stored.
            communityLast24Processed = CommunityLast24Processed + Convert.ToUInt64(secondsDifference * CommunityProcessedFactor);
            // Convert.ToUInt64 rounds to the nearest integer and throws OverflowException on a
            // negative product, for example a negative factor or a base timestamp later than now.
            communityLast24Blocked = CommunityLast24Blocked + Convert.ToUInt64(secondsDifference * CommunityBlockedFactor);
        }
    }
}
