/*
 * Immutable bundle of display values written as one JSON object: a money ratio, a currency symbol,
 * the time saved per mail in milliseconds, and a graph content type. Only the internal constructor
 * sets them. The milliseconds value is written under the key "TimeRatio" rather than its field
 * name.
 */
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Data.Statistics.Presentation.JSON
{
    public sealed class PeriodStatisticsAdditionalInfo : IJSONWritableObject, IJSONWritableObjectWithSurrogate
    {
        public readonly float MoneyRatio;
        public readonly string CurrencySymbol;
        public readonly int TimeSavedMillisecondsPerMailRatio;        
        public readonly string GraphContentType;

        internal PeriodStatisticsAdditionalInfo(float moneyRatio, string currencySymbol, int timeSavedMillisecondsPerMailRatio, string graphContentType)
        {
            MoneyRatio = moneyRatio;
            CurrencySymbol = currencySymbol;
            TimeSavedMillisecondsPerMailRatio = timeSavedMillisecondsPerMailRatio;
            GraphContentType = graphContentType;
        }

        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize
            (
                writer.CreateAttributeSerializer("MoneyRatio", MoneyRatio, true),
                writer.CreateAttributeSerializer("CurrencySymbol", CurrencySymbol, true),
                writer.CreateAttributeSerializer("TimeRatio", TimeSavedMillisecondsPerMailRatio, true),
                writer.CreateAttributeSerializer("GraphContentType", GraphContentType, true)
            );
        }
    }
}
