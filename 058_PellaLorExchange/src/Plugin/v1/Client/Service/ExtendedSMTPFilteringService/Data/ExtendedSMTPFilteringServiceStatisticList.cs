using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PellaLor.Common;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Exchange.UserDirectory;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Data
{
    [Serializable]
    public sealed class ExtendedSMTPFilteringServiceStatisticList : FastSerializableList<ExtendedSMTPFilteringServiceStatisticsEntryBase>, ICloneable<ExtendedSMTPFilteringServiceStatisticList>
    {
        #region Constructors
        public ExtendedSMTPFilteringServiceStatisticList()
        { }

        public ExtendedSMTPFilteringServiceStatisticList(int capacity)
            : base(capacity)
        { }

        public ExtendedSMTPFilteringServiceStatisticList(IEnumerable<ExtendedSMTPFilteringServiceStatisticsEntryBase> collection)
            : base(collection)
        { }

        public ExtendedSMTPFilteringServiceStatisticList(SerializationReader reader)
        {
            // Fills the list from the reader instead of a base constructor.
            DeserializeObjectData(reader);
        }

        /// <summary>
        /// Used by runtime serialization of the Serializable type.
        /// </summary>
        private ExtendedSMTPFilteringServiceStatisticList(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
        #endregion Constructors

        #region Private methods
        /// <summary>
        /// Example: start 00:00 and end 23:00 of the same day means the end is the last hour, so
        /// one hour is added to reach midnight; any other end gets a whole day added so the range
        /// covers that day.
        /// </summary>
        private static DateTime AdjustEndTime(DateTime startTime, DateTime endTime)
        {
            bool isLastHourOfDay = startTime.AddHours(23) == endTime;
            return isLastHourOfDay ? endTime.AddHours(1) : endTime.AddDays(1);
        }
        #endregion Private methods

        #region Public methods
        /// <summary>
        /// filters statistics by time period
        /// </summary>
        public IEnumerable<ExtendedSMTPFilteringServiceStatisticsEntryBase> Select(DateTime startTime, DateTime endTime)
        {
            for (int i = 0, len = this.Count; i != len; ++i)
            {
                ExtendedSMTPFilteringServiceStatisticsEntryBase entry = this[i];

                // Start is inclusive and end exclusive, so adjacent periods never count an entry
                // twice.
                if (entry.CreateTimeUTC >= startTime && entry.CreateTimeUTC < endTime)
                    yield return entry;
            }
        }

        /// <summary>
        /// filters statistics by time period and mail enabled entity
        /// </summary>
        public IEnumerable<ExtendedSMTPFilteringServiceStatisticsEntryBase> Select(
            DateTime startTime, DateTime endTime, IPluginMailEnabledEntity mailEnabledEntity)
        {
            for (int i = 0, len = this.Count; i != len; ++i)
            {
                ExtendedSMTPFilteringServiceStatisticsEntryBase entry = this[i];

                if (entry.CreateTimeUTC >= startTime && entry.CreateTimeUTC < endTime)
                    if (entry.RedirectAddress == mailEnabledEntity.PrimarySMTPAddress ||
                        Array.IndexOf(mailEnabledEntity.SecondarySMTPAddresses, entry.RedirectAddress) != -1)
                        yield return entry;
            }
        }

        /// <summary>
        /// filters statistics and returns new list with grouping by OriginalRecipientAddress memmber
        /// </summary>
        public ExtendedSMTPFilteringServiceStatisticList GroupByOriginalRecipientAddress(
            DateTime startTime, DateTime endTime, IPluginMailEnabledEntity mailEnabledEntity)
        {
            // fill input list
            ExtendedSMTPFilteringServiceStatisticList list = new ExtendedSMTPFilteringServiceStatisticList();
            // The cast to the derived entry type throws if a selected entry is of another
            // subclass, and the lambda's cast yields null for such entries in the list.
            foreach (ExtendedSMTPFilteringServiceStatisticsEntry current in this.Select(startTime, endTime, mailEnabledEntity))
            {
                // find existing
                ExtendedSMTPFilteringServiceStatisticsEntryBase existing =
                    list.Find(entry => current.OriginalRecipientAddress == (entry as ExtendedSMTPFilteringServiceStatisticsEntry).OriginalRecipientAddress);

                if (existing == null)
                    list.Add(current);
                else
                {   // update existing
                    // Counts are added onto the first matching entry itself, not a copy, so
                    // grouping also changes that entry in this list.
                    existing.IntelligentRoutingCount += current.IntelligentRoutingCount;
                    existing.CatchAllCount += current.CatchAllCount;
                    existing.WildcardAddressCount += current.WildcardAddressCount;
                }
            }

            return list;
        }

        /// <summary>
        /// TimeShiftPeriodStatistics - it will shift the time by its own time offset 
        /// representation from UTC.  so that when it is interpretted in its assumed timezone, 
        /// the current time in UTC is reached.
        /// 
        /// For CST Timezone, all times will show up 6 hours earlier.
        ///
        /// Warning: Please note that this will affect the entire list of mail records.
        /// If you do not plan to do a search after this, then it does not matter.  But 
        /// if you plan to search after this, it is better to fix the time so at the search
        /// time it is correct.
        /// </summary>
        /// <param name="shiftToTimeZone">the time zone to shift to.</param>
        public void TimeShiftPeriodStatistics(TimeZoneEx shiftToTimeZone)
        {
            TimeSpan timeOffset = shiftToTimeZone.CurrentMachineTimeOffset;
            // A zero offset leaves every entry untouched, so the loop is skipped.
            if (timeOffset != TimeSpan.Zero)
            {
                foreach (var entry in this)
                {
                    // Changes the stored times in place; later Select calls then compare against
                    // shifted values, not UTC.
                    entry.CreateTimeUTC = entry.CreateTimeUTC.Add(timeOffset);
                }
            }
        }

        /// <summary>
        /// convenience method.
        /// </summary>
        /// <param name="shiftToTimeZone">the time zone to shift to</param>
        public void TimeShiftPeriodStatistics(TimeZoneTypeEnum shiftToTimeZone)
        {
            this.TimeShiftPeriodStatistics(TimeZoneEx.GetTimeZoneEx(shiftToTimeZone));
        }

        /// <summary>
        /// Get MailEnabledUserStatisticList from ServiceStatisticList
        /// </summary>
        /// <param name="mailEnabledEntityList">ExchangeMailEnabledEntityList</param>
        /// <returns>ServiceStatisticList</returns>
        public ExtendedSMTPFilteringServiceStatisticList GroupByMailEnabledEntity(ExchangeMailEnabledEntityList mailEnabledEntityList)
        {
            int iLen = this.Count;
            ExtendedSMTPFilteringServiceStatisticList list = new ExtendedSMTPFilteringServiceStatisticList();
            if (iLen > 0)
            {
                // Holds entities already summed so later entries for the same entity are skipped
                // instead of counted again.
                HashSet<IPluginMailEnabledEntity> pluginMailEnabledEntityListProcessed = new HashSet<IPluginMailEnabledEntity>();
                for (int i = 0; i != iLen; ++i)
                {
                    var first = this[i];
                    IPluginMailEnabledEntity pluginMailEnabledEntity =
                        mailEnabledEntityList.Find(entity => first.RedirectAddress == entity.PrimarySMTPAddress || Array.IndexOf(entity.SecondarySMTPAddresses, first.RedirectAddress) != -1);

                    // Each entity is summed once, at the first entry that maps to it; the inner
                    // loop then adds every later entry for it, so the result keeps the first
                    // entry's time and redirect address.
                    if ((pluginMailEnabledEntity != null) &&
                        (!pluginMailEnabledEntityListProcessed.Contains(pluginMailEnabledEntity)))
                    {

                        ExtendedSMTPFilteringServiceStatisticsMailEnabledUserEntry entry =
                            new ExtendedSMTPFilteringServiceStatisticsMailEnabledUserEntry(first.CreateTimeUTC, pluginMailEnabledEntity, first.RedirectAddress, first.IntelligentRoutingCount, first.CatchAllCount, first.WildcardAddressCount);

                        // Starts after i because entries before i either matched no entity,
                        // belonged to one already processed, or are this first entry itself.
                        for (int j = i + 1; j != iLen; ++j)
                        {
                            var item = this[j];
                            if (item.RedirectAddress == pluginMailEnabledEntity.PrimarySMTPAddress || Array.IndexOf(pluginMailEnabledEntity.SecondarySMTPAddresses, item.RedirectAddress) != -1)
                            {
                                entry.IntelligentRoutingCount += item.IntelligentRoutingCount;
                                entry.CatchAllCount += item.CatchAllCount;
                                entry.WildcardAddressCount += item.WildcardAddressCount;
                            }
                        }

                        list.Add(entry);

                        pluginMailEnabledEntityListProcessed.Add(pluginMailEnabledEntity);
                    }
                }
            }

            return list;
        }
        #endregion Public methods

        #region ICloneable<TList> Members
        public ExtendedSMTPFilteringServiceStatisticList Clone()
        {
            ExtendedSMTPFilteringServiceStatisticList list = new ExtendedSMTPFilteringServiceStatisticList(this.Count);
            for (int i = 0, len = this.Count; i != len; ++i)
            {
                // Each entry is cloned so changes to the copy, such as grouping sums or time
                // shifts, leave this list intact.
                list.Add(this[i].Clone());
            }

            return list;
        }
        #endregion ICloneable Members
    }

}
