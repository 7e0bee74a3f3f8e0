using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Data.Statistics.Presentation.JSON
{
    /// <summary>
    /// Represents the statistics of a period
    /// </summary>
    public sealed class PeriodStatisticsConcatenated : IJSONWritableObject, IJSONWritableObjectWithSurrogate
    {
        /// <summary>
        /// All the processed mails
        /// </summary>
        public readonly PeriodStatisticsBlock Inbound;

        /// <summary>
        /// Virusfilter statistics
        /// </summary>
        public readonly PeriodStatisticsBlock Antivirus;

        /// <summary>
        /// Mails that are passed and delivered
        /// </summary>
        public readonly PeriodStatisticsBlock Passed;

        /// <summary>
        /// Spam filtering statistics
        /// </summary>
        public readonly PeriodStatisticsBlock Spam;

        /// <summary>
        /// Received and handled mails
        /// </summary>
        public readonly PeriodStatisticsBlock Received;

        /// <summary>
        /// This constructor is internal, so instances are only built inside this assembly. The five
        /// blocks are stored as given and cannot be reassigned afterwards. Each block stands for
        /// one filter stage of the same period.
        /// </summary>
        internal PeriodStatisticsConcatenated(PeriodStatisticsBlock inbound, PeriodStatisticsBlock antivirus, PeriodStatisticsBlock passed, PeriodStatisticsBlock spam, PeriodStatisticsBlock received)
        {
            Inbound = inbound;
            Antivirus = antivirus;
            Passed = passed;
            Spam = spam;
            Received = received;
        }

        #region Implementation of IJSONWritableObject

        /// <summary>
        /// Serializes itself
        /// </summary>
        /// <param name="writer">JSon surrogate</param>
        public void JsonSerialize(JsonWriter writer)
        {
            // The JSON keys are written literally and in this fixed order, so renaming a field
            // does not rename its key. Changing a key string changes the output that page
            // consumers read.
            writer.Serialize(
                writer.CreateAttributeSerializer("Inbound", Inbound, true),
                writer.CreateAttributeSerializer("Antivirus", Antivirus, true),
                writer.CreateAttributeSerializer("Passed", Passed, true),
                writer.CreateAttributeSerializer("Spam", Spam, true),
                writer.CreateAttributeSerializer("Received", Received, true));
        }

        #endregion
    }
}
