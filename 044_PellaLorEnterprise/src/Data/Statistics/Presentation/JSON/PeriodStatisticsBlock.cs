using System;
using System.Collections.Generic;

using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Data.Statistics.Presentation.JSON
{
    /// <summary>
    /// Represents a statistics
    /// </summary>
    public sealed class PeriodStatisticsBlock : IJSONWritableObject, IJSONWritableObjectWithSurrogate
    {
        /// <summary>
        /// Processed mails
        /// </summary>
        public readonly long Processed;

        /// <summary>
        /// All the mails that were ignored because of policy setting
        /// </summary>
        public readonly long Ignored;

        /// <summary>
        /// All the mails that were filtered by the spam filter
        /// </summary>
        public readonly long Blocked;

        /// <summary>
        /// All the emails that were delivered by policy setting (whitelist)
        /// </summary>
        public readonly long Whitelisted;

        /// <summary>
        /// All the emails that were blocked by the spam filter
        /// </summary>
        public readonly long Blacklisted;

        /// <summary>
        /// The ratio (mostly used for Spam filter)
        /// </summary>
        public readonly float Ratio;

        /// <summary>
        /// Graphs drawn in bytes (PNG format with base64 encoding)
        /// </summary>
        public readonly List<Byte[]> Graphs;

        internal PeriodStatisticsBlock(long processed, long ignored, long blocked, long whitelisted, long blacklisted, Byte[] graph)
        {
            Processed = processed;
            Ignored = ignored;
            Blocked = blocked;
            Whitelisted = whitelisted;
            Blacklisted = blacklisted;
            // Ratio is derived once here from the counts, and the fields are readonly, so it
            // cannot drift from them later.
            Ratio = CalculateRatio(processed, ignored, blocked);
            // A single image is wrapped in a one-element list so both constructors expose the same
            // Graphs shape. A null image leaves Graphs null instead of producing an empty list.
            if (graph != null)
                (Graphs = new List<Byte[]>(1)).Add(graph);
            else Graphs = null;
        }

        internal PeriodStatisticsBlock(long processed, long ignored = 0, long blocked = 0, long whitelisted = 0, long blacklisted = 0, List<Byte[]> graphs = null)
        {
            Processed = processed;
            Ignored = ignored;
            Blocked = blocked;
            Whitelisted = whitelisted;
            Blacklisted = blacklisted;
            Ratio = CalculateRatio(processed, ignored, blocked);
            // The list is kept by reference, so later changes the caller makes to it show up in
            // this block.
            Graphs = graphs;
        }

        internal PeriodStatisticsBlock(PeriodStatistics statistics, Byte[] graph = null)
            : this(statistics.Processed, statistics.Ignored, statistics.Blocked, statistics.Whitelisted, statistics.Blacklisted, graph)
        {
        }

        internal PeriodStatisticsBlock(PeriodStatistics statistics, List<Byte[]> graphs = null)
            : this(statistics.Processed, statistics.Ignored, statistics.Blocked, statistics.Whitelisted, statistics.Blacklisted, graphs)
        {
        }

        /// <summary>
        /// The result depends only on processed and blocked. For example, 200 processed and 25
        /// blocked gives 12.5.
        /// </summary>
        internal static float CalculateRatio(long processed, long ignored, long blocked, float defaultValue = 0F)
        {
            return CalculateRatio(processed, blocked, defaultValue);
        }

        internal static float CalculateRatio(long processed, long value, float defaultValue = 0F)
        {
            // Returns a percentage, not a fraction. When nothing was processed (zero or negative),
            // the default is returned and no division happens. A zero value also returns the
            // default, which is 0 unless the caller passes another one. Values above 100 are
            // possible if value exceeds processed.
            return processed <= 0 || value == 0 ? defaultValue : ((value * 100F) / processed);
        }

        #region Implementation of IJSONWritableObject

        /// <summary>
        /// Serializes itself
        /// </summary>
        /// <param name="writer">JSon surrogate</param>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("Processed", Processed, true),
                writer.CreateAttributeSerializer("Ignored", Ignored, true),
                writer.CreateAttributeSerializer("Blocked", Blocked, true),
                writer.CreateAttributeSerializer("Whitelisted", Whitelisted, true),
                writer.CreateAttributeSerializer("Blacklisted", Blacklisted, true),
                writer.CreateAttributeSerializer("Ratio", Ratio, true),
                writer.CreateAttributeSerializer("Graphs", Graphs, true));
        }

        #endregion
    }
}
