/*
 * Holds per-address SMTP filtering statistic rows and builds filtered or merged views of them.
 * Both Select overloads lazily yield rows whose CreateTimeUTC lies in the half-open range
 * [startTime, endTime), and the second also requires the row's RedirectAddress to be one of the
 * entity's SMTP addresses. GroupByOriginalRecipientAddress builds on that second Select and sums
 * counters into cloned rows, so the source list is left unchanged. GroupByMailEnabledEntity
 * instead builds new composite entries per matched entity. TimeShiftPeriodStatistics is the only
 * member here that rewrites rows in place.
 */
using System;
using System.Collections.Generic;

using PellaLor.Common;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.UserDirectory;

using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data
{
    /// <summary>
    /// TUSER is not used by any member of the list itself; it only fixes the type of the composite
    /// entries that GroupByMailEnabledEntity creates.
    /// </summary>
    [Serializable]
    public sealed class ExtendedSMTPFilteringStatisticList<TUSER>
        : FastSerializableList<ExtendedSMTPFilteringStatisticsEntryBase>, ICloneable<ExtendedSMTPFilteringStatisticList<TUSER>>
            where TUSER : IEnterpriseUser
    {
        public ExtendedSMTPFilteringStatisticList()
            : base()
        {
        }


        public ExtendedSMTPFilteringStatisticList(int capacity)
            : base(capacity)
        {
        }


        public ExtendedSMTPFilteringStatisticList(IEnumerable<ExtendedSMTPFilteringStatisticsEntryBase> collection)
            : base(collection)
        {
        }


        /// <summary>
        /// Starts from an empty list and then fills it from the reader, so the list holds exactly
        /// what was read.
        /// </summary>
        public ExtendedSMTPFilteringStatisticList(SerializationReader reader)
            : base()
        {
            this.DeserializeObjectData(reader);
        }


        /// <summary>
        /// Constructor with the signature that .NET's SerializationInfo-based deserialization
        /// invokes; it only forwards to the base.
        /// </summary>
        private ExtendedSMTPFilteringStatisticList(
            System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        #region Local helper funcions

        /// <summary>
        /// If endTime is exactly 23 hours after startTime, one hour is added; otherwise a whole day
        /// is added. For example, 00:00 to 23:00 becomes 00:00 the next day, while 00:00 to 00:00
        /// the next day becomes 00:00 two days later.
        /// </summary>
        private static DateTime AdjustEndTime(DateTime startTime, DateTime endTime)
        {
            bool same = (startTime.AddHours(23d) == endTime);

            return (same ? endTime.AddHours(1d) : endTime.AddDays(1d));
        }

        #endregion

        /// <summary>
        /// The list count is read once, when enumeration first starts, so items added to the list
        /// after that are not visited.
        /// </summary>
        public IEnumerable<ExtendedSMTPFilteringStatisticsEntryBase> Select(DateTime startTime, DateTime endTime)
        {
            for (int i = 0, len = this.Count; i != len; i++)
            {
                ExtendedSMTPFilteringStatisticsEntryBase current = this[i];

                if (current.CreateTimeUTC >= startTime && current.CreateTimeUTC < endTime)
                {
                    yield return (current);
                }
            }
        }


        /// <summary>
        /// String == is an ordinal, case-sensitive comparison, so addresses that differ only in
        /// case do not match.
        /// </summary>
        public IEnumerable<ExtendedSMTPFilteringStatisticsEntryBase> Select(DateTime startTime, DateTime endTime, IPluginMailEnabledEntity mailEnabledEntity)
        {
            for (int i = 0, len = this.Count; i != len; i++)
            {
                ExtendedSMTPFilteringStatisticsEntryBase current = this[i];

                if (current.CreateTimeUTC >= startTime && current.CreateTimeUTC < endTime)
                {
                    if (current.RedirectAddress == mailEnabledEntity.PrimarySMTPAddress
                        || Array.IndexOf(mailEnabledEntity.SecondarySMTPAddresses, current.RedirectAddress) != -1)
                    {
                        yield return (current);
                    }
                }
            }
        }


        /// <summary>
        /// The result has one row per distinct OriginalRecipientAddress among the rows that Select
        /// matches, in order of first appearance. Find is a linear search, so cost grows with rows
        /// times distinct recipients.
        /// </summary>
        public ExtendedSMTPFilteringStatisticList<TUSER> GroupByOriginalRecipientAddress(
            DateTime startTime, DateTime endTime, IPluginMailEnabledEntity mailEnabledEntity)
        {
            var retList = new ExtendedSMTPFilteringStatisticList<TUSER>();

            // The foreach applies an explicit cast, so every matched row must be an
            // ExtendedSMTPFilteringStatisticsEntry or enumeration throws InvalidCastException.
            foreach (ExtendedSMTPFilteringStatisticsEntry current in this.Select(startTime, endTime, mailEnabledEntity))
            {
                var find = retList.Find((ExtendedSMTPFilteringStatisticsEntryBase entry) =>
                {
                    return (current.OriginalRecipientAddress == (entry as ExtendedSMTPFilteringStatisticsEntry).OriginalRecipientAddress);
                });

                if (find == null)
                {
                    // A copy of the first row for each original recipient is added, so the sums
                    // below leave the rows of this list unchanged.
                    retList.Add(current.Clone());
                }
                else
                {
                    // Only the three counters are summed; the retained row keeps its first
                    // occurrence's time and other fields. For example, rows for one recipient with
                    // IntelligentRoutingCount 2 and 3 yield a single row with 5.
                    find.IntelligentRoutingCount += current.IntelligentRoutingCount;
                    find.CatchAllCount += current.CatchAllCount;
                    find.WildcardAddressCount += current.WildcardAddressCount;
                }
            }

            return (retList);
        }


        /// <summary>
        /// Each row's CreateTimeUTC is changed in place by the current machine offset of the given
        /// zone, so calling this twice shifts the rows twice.
        /// </summary>
        public void TimeShiftPeriodStatistics(TimeZoneEx shiftToTimeZone)
        {
            // Obsługa zmiany strefy czasowej serwera i miejsca wydania statystyki dla okresu

            TimeSpan utcOffset = shiftToTimeZone.CurrentMachineTimeOffset;

            if (utcOffset != TimeSpan.Zero)
            {
                foreach (ExtendedSMTPFilteringStatisticsEntryBase entry in this)
                {
                    entry.CreateTimeUTC = entry.CreateTimeUTC.Add(utcOffset);
                }
            }
        }


        /// <summary>
        /// Resolves the enum to a TimeZoneEx and applies the same in-place shift.
        /// </summary>
        public void TimeShiftPeriodStatistics(TimeZoneTypeEnum shiftToTimeZone)
        {
            TimeShiftPeriodStatistics(TimeZoneEx.GetTimeZoneEx(shiftToTimeZone));
        }


        /// <summary>
        /// Group statistics
        /// </summary>
        /// <param name="mailEnabledEntityList"></param>
        /// <returns></returns>
        public ExtendedSMTPFilteringStatisticList<TUSER> GroupByMailEnabledEntity(EnterpriseMailEnabledEntityList mailEnabledEntityList)
        {
            int count = this.Count;
            var outList = new ExtendedSMTPFilteringStatisticList<TUSER>();

            if (count != 0)
            {
                // Tracks the entities that already have a composite entry, so each entity is
                // emitted only once; matching uses the entity type's own equality.
                HashSet<IPluginMailEnabledEntity> hashSet = new HashSet<IPluginMailEnabledEntity>();

                for (int n1 = 0; n1 != count; n1++)
                {
                    ExtendedSMTPFilteringStatisticsEntryBase currentEntry = this[n1];
                    // The list must be a List<IPluginMailEnabledEntity> for this cast to succeed.
                    // Find returns the first entity whose primary or secondary address equals the
                    // row's RedirectAddress; rows that match no entity are left out of the result.
                    IPluginMailEnabledEntity mailEnabledEntity = ((List<IPluginMailEnabledEntity>)mailEnabledEntityList).Find((IPluginMailEnabledEntity entity) =>
                    {
                        return currentEntry.RedirectAddress == entity.PrimarySMTPAddress
                            || Array.IndexOf(entity.SecondarySMTPAddresses, currentEntry.RedirectAddress) != -1;
                    });

                    if (mailEnabledEntity != null && !hashSet.Contains(mailEnabledEntity))
                    {
                        var compositeEntry = new ExtendedSMTPFilteringStatisticsMailEnabledUserEntry<TUSER>(
                            currentEntry.CreateTimeUTC, mailEnabledEntity, currentEntry.RedirectAddress,
                            currentEntry.IntelligentRoutingCount, currentEntry.CatchAllCount, currentEntry.WildcardAddressCount);

                        // Only rows after n1 are scanned, because earlier rows for this entity
                        // would already have produced the composite entry. For example, rows x(1),
                        // y(2) and x(3), with entity E owning x, give E a total of 4, dated at the
                        // first x row.
                        for (int n2 = n1 + 1; n2 != count; n2++)
                        {
                            // Reusing currentEntry is harmless, because the outer loop reassigns
                            // it and the Find lambda has already run for this row.
                            currentEntry = this[n2];

                            if (currentEntry.RedirectAddress == mailEnabledEntity.PrimarySMTPAddress
                                || Array.IndexOf(mailEnabledEntity.SecondarySMTPAddresses, currentEntry.RedirectAddress) != -1)
                            {
                                compositeEntry.IntelligentRoutingCount += currentEntry.IntelligentRoutingCount;
                                compositeEntry.CatchAllCount += currentEntry.CatchAllCount;
                                compositeEntry.WildcardAddressCount += currentEntry.WildcardAddressCount;
                            }
                        }

                        outList.Add(compositeEntry);

                        hashSet.Add(mailEnabledEntity);
                    }
                }
            }

            return (outList);
        }


        /// <summary>
        /// Makes a deep copy by cloning each row through its virtual Clone, so the clone keeps each
        /// row's runtime type and can be changed without touching this list.
        /// </summary>
        public ExtendedSMTPFilteringStatisticList<TUSER> Clone()
        {
            var clone = new ExtendedSMTPFilteringStatisticList<TUSER>(this.Count);

            for (int n = 0, count = this.Count; n != count; ++n)
            {
                clone.Add(this[n].Clone());
            }

            return (clone);
        }
    }
}
