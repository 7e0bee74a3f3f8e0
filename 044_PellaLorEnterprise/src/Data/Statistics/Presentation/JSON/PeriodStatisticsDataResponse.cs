/*
 * Immutable top-level response whose five parts are assigned once by the internal constructor: the
 * community block, the total block, the per-period statistics, the per-filter list, and the
 * additional info. JsonSerialize writes them as one object in the order AdditionalInfo,
 * GlobalStatistics, TotalStatistics, PeriodStatistics, FilterStatistics. The community block
 * appears under "GlobalStatistics" instead of its field name, while the other keys match their
 * fields.
 */
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Data.Statistics.Presentation.JSON
{
    public sealed class PeriodStatisticsDataResponse : IJSONWritableObject, IJSONWritableObjectWithSurrogate
    {
        public readonly PeriodStatisticsBlock GlobalCommunityStatistics;
        public readonly PeriodStatisticsBlock TotalStatistics;
        public readonly PeriodStatisticsConcatenated PeriodStatistics;
        public readonly PeriodStatisticsList FilterStatistics;
        public readonly PeriodStatisticsAdditionalInfo AdditionalInfo;

        internal PeriodStatisticsDataResponse(PeriodStatisticsBlock globalCommunityStatistics, PeriodStatisticsBlock totalStatistics, PeriodStatisticsConcatenated periodStatistics, PeriodStatisticsList filterStatistics, PeriodStatisticsAdditionalInfo additionalInfo)
        {
            GlobalCommunityStatistics = globalCommunityStatistics;
            TotalStatistics = totalStatistics;
            PeriodStatistics = periodStatistics;
            FilterStatistics = filterStatistics;
            AdditionalInfo = additionalInfo;
        }

        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize
            (
                writer.CreateAttributeSerializer("AdditionalInfo", AdditionalInfo, true),
                writer.CreateAttributeSerializer("GlobalStatistics", GlobalCommunityStatistics, true),
                writer.CreateAttributeSerializer("TotalStatistics", TotalStatistics, true),
                writer.CreateAttributeSerializer("PeriodStatistics", PeriodStatistics, true),
                writer.CreateAttributeSerializer("FilterStatistics", FilterStatistics, true)
            );
        }
    }
}
