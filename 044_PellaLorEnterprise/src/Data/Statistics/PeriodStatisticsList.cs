/*
 * Holds a list of PeriodStatistics rows with lazy filters, time shifting, differencing and
 * grouping. The Select methods yield rows whose timestamp lies in the half-open window [start,
 * end) and/or whose filter or user-group Guid matches, and they run only when enumerated. The
 * grouping methods walk the list once and merge each run of adjacent matching rows into a clone
 * via Concat, so their output holds new objects. All of them except the license-type overload of
 * GroupByFilters first sort this list in place. TimeShiftPeriodStatistics and Combine, by
 * contrast, change this list's own rows. Rows with an empty filter Guid act as totals, which
 * CreateTotalStatistics sums and some grouping methods skip.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Enterprise.Data.Statistics
{
    [Serializable]
    public sealed class PeriodStatisticsList : FastSerializableList<PeriodStatistics>, ICloneable<PeriodStatisticsList>
    {
        public PeriodStatisticsList()
        {
        }

        public PeriodStatisticsList(int capacity) : base(capacity)
        {
        }

        public PeriodStatisticsList(IEnumerable<PeriodStatistics> collection) : base(collection)
        {
        }

        /// <summary>
        /// Calls DeserializeObjectData on the given reader right after the empty base list is
        /// built.
        /// </summary>
        public PeriodStatisticsList(SerializationReader reader) : base()
        {
            this.DeserializeObjectData(reader);
        }

        /// <summary>
        /// Expects the whole list as one byte array stored under the name "_" and replays it
        /// through the fast reader.
        /// </summary>
        private PeriodStatisticsList(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base()
        {
            SerializationReader byteReader = new SerializationReader(info.GetValue("_", typeof(byte[])) as byte[]);
            this.DeserializeObjectData(byteReader);
            byteReader = null;
        }

        /// <summary>
        /// The window is half-open, so a row stamped exactly at endTime is left out. This lets
        /// consecutive windows such as [00:00, 01:00) and [01:00, 02:00) never both return the same
        /// row. Count is read when enumeration starts.
        /// </summary>
        public IEnumerable<PeriodStatistics> Select(DateTime startDate, DateTime endTime)
        {
            int i = 0, len = this.Count;
            while (i != len)
            {
                PeriodStatistics entry = this[i];
                if (entry.TimeStamp >= startDate && entry.TimeStamp < endTime)
                {
                    yield return entry;
                }
                i++;
            }
        }

        /// <summary>
        /// All four conditions must hold. Passing Guid.Empty as filterGUID matches only total rows;
        /// it is not a wildcard.
        /// </summary>
        public IEnumerable<PeriodStatistics> Select(DateTime startTime, DateTime endTime, Guid filterGUID, Guid usergroupID)
        {
            int i = 0, len = this.Count;
            while (i != len)
            {
                PeriodStatistics entry = this[i];
                if (entry.FilterGUID.Equals(filterGUID) && entry.TimeStamp >= startTime && entry.TimeStamp < endTime && entry.UsergroupID.Equals(usergroupID))
                {
                    yield return entry;
                }
                i++;
            }
        }

        /// <summary>
        /// The static form filters any sequence, for example the output of a Select call, without
        /// going back to a list.
        /// </summary>
        public static IEnumerable<PeriodStatistics> SelectUsergroupEntries(IEnumerable<PeriodStatistics> stats, Guid usergroupID)
        {
            foreach (PeriodStatistics entry in stats)
            {
                if (entry.UsergroupID.Equals(usergroupID))
                {
                    yield return entry;
                }
            }
        }

        public IEnumerable<PeriodStatistics> SelectUsergroupEntries(Guid usergroupID)
        {
            int i = 0, len = this.Count;
            while (i != len)
            {
                PeriodStatistics entry = this[i];
                if (entry.UsergroupID.Equals(usergroupID))
                {
                    yield return entry;
                }
                i++;
            }
        }

        public IEnumerable<PeriodStatistics> SelectUsergroupEntries(DateTime startTime, DateTime endTime, Guid usergroupID)
        {
            int i = 0, len = this.Count;
            while (i != len)
            {
                PeriodStatistics entry = this[i];
                if (entry.TimeStamp >= startTime && entry.TimeStamp < endTime && entry.UsergroupID.Equals(usergroupID))
                {
                    yield return entry;
                }
                i++;
            }
        }

        public IEnumerable<PeriodStatistics> SelectFilterEntries(Guid filterGUID)
        {
            int i = 0, len = this.Count;
            while (i != len)
            {
                PeriodStatistics entry = this[i];
                if (entry.FilterGUID.Equals(filterGUID))
                {
                    yield return entry;
                }
                i++;
            }
        }

        /// <summary>
        /// Same window rule as Select, restricted to one filter Guid; user group is not checked
        /// here.
        /// </summary>
        public IEnumerable<PeriodStatistics> SelectFilterEntries(DateTime startTime, DateTime endTime, Guid filterGUID)
        {
            int i = 0, len = this.Count;
            while (i != len)
            {
                PeriodStatistics entry = this[i];
                if (entry.FilterGUID.Equals(filterGUID) && entry.TimeStamp >= startTime && entry.TimeStamp < endTime)
                {
                    yield return entry;
                }
                i++;
            }
        }

        /// <summary>
        /// Adds the zone's CurrentMachineTimeOffset to every row's timestamp in place, so an offset
        /// of +2h moves 10:00 to 12:00. Calling it twice shifts the rows twice. A zero offset
        /// leaves the list untouched.
        /// </summary>
        public void TimeShiftPeriodStatistics(TimeZoneEx shiftToTimeZone)
        {
            TimeSpan timeZoneOffset = shiftToTimeZone.CurrentMachineTimeOffset;
            if (timeZoneOffset != TimeSpan.Zero)
            {
                foreach (PeriodStatistics period in this)
                {
                    period.TimeStamp = period.TimeStamp.Add(timeZoneOffset);
                }
            }
        }

        public void TimeShiftPeriodStatistics(TimeZoneTypeEnum shiftToTimeZone)
        {
            this.TimeShiftPeriodStatistics(TimeZoneEx.GetTimeZoneEx(shiftToTimeZone));
        }

        /// <summary>
        /// Turns this list into this-minus-other. Each row of otherList is moved by hourOffset
        /// hours and matched against the first row here with that timestamp, filter, user group,
        /// direction and license type; the policy Guid is not compared. A match has the other row's
        /// counters subtracted, for example Processed 50 at 12:00 minus 20 at 10:00 with hourOffset
        /// 2 gives 30. An unmatched row is appended as a negated clone at the shifted time, so 20
        /// at 11:00 becomes −20 at 13:00. Each lookup scans the whole list, so the cost grows with
        /// the product of both sizes.
        /// </summary>
        public void Combine(PeriodStatisticsList otherList, int hourOffset)
        {
            bool found;
            DateTime timeOffset;
            foreach (PeriodStatistics other in otherList)
            {
                found = false;
                timeOffset = other.TimeStamp.AddHours(hourOffset);
                foreach (PeriodStatistics entry in this)
                {
                    if (entry.TimeStamp == timeOffset && entry.FilterGUID == other.FilterGUID && entry.UsergroupID == other.UsergroupID && entry.MailDirection == other.MailDirection && entry.LicenseType == other.LicenseType)
                    {
                        entry.Processed       -= other.Processed;
                        entry.Blocked         -= other.Blocked;
                        entry.Ignored         -= other.Ignored;
                        entry.Whitelisted     -= other.Whitelisted;
                        entry.Blacklisted     -= other.Blacklisted;
                        entry.UserBlocked     -= other.UserBlocked;
                        entry.UserUnblocked   -= other.UserUnblocked;
                        entry.UserWhitelisted -= other.UserWhitelisted;
                        entry.UserBlacklisted -= other.UserBlacklisted;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    PeriodStatistics p = other.Clone();
                    p.Processed       *= -1;
                    p.Blocked         *= -1;
                    p.Ignored         *= -1;
                    p.Whitelisted     *= -1;
                    p.Blacklisted     *= -1;
                    p.UserBlocked     *= -1;
                    p.UserUnblocked   *= -1;
                    p.UserWhitelisted *= -1;
                    p.UserBlacklisted *= -1;
                    p.TimeStamp = timeOffset;
                    base.Add(p);
                }
            }
        }
        
        /// <summary>
        /// Does not sort, so only adjacent rows with the same filter merge; filters ordered A, B, A
        /// yield three output rows. Rows of other license types are skipped without breaking a run.
        /// Each merged row keeps the timestamp and other keys of the first row in its run.
        /// </summary>
        public PeriodStatisticsList GroupByFilters(MailFilterLicenseTypeRequiredEnum licenseType)
        {
            PeriodStatisticsList periodStatistics = new PeriodStatisticsList();
            PeriodStatistics periodStatisticsOutput = null;
            foreach (PeriodStatistics periodStatisticsEntry in this)
            {
                if (licenseType == periodStatisticsEntry.LicenseType)
                {
                    if (periodStatisticsOutput == null)
                    {
                        periodStatisticsOutput = periodStatisticsEntry.Clone();
                    }
                    else if (periodStatisticsOutput.FilterGUID == periodStatisticsEntry.FilterGUID)
                    {
                        periodStatisticsOutput.Concat(periodStatisticsEntry);
                    }
                    else
                    {
                        periodStatistics.Add(periodStatisticsOutput);
                        periodStatisticsOutput = periodStatisticsEntry.Clone();
                    }
                }
            }
            if (periodStatisticsOutput != null)
            {
                periodStatistics.Add(periodStatisticsOutput);
            }
            return periodStatistics;
        }

        /// <summary>
        /// Returns the distinct filter Guids in first-seen order. Because the Contains check is
        /// linear, the cost grows with the square of the number of distinct filters.
        /// </summary>
        public List<Guid> GetFilterGuids()
        {
            List<Guid> filterGuids = new List<Guid>();
            foreach (PeriodStatistics periodStatisticsEntry in this)
            {
                if (!filterGuids.Contains(periodStatisticsEntry.FilterGUID))
                {
                    filterGuids.Add(periodStatisticsEntry.FilterGUID);
                }
            }
            return filterGuids;
        }

        public PeriodStatisticsList GroupByFilters(Guid[] onlyFilterGuids)
        {
            return GroupByFilters(new List<Guid>(onlyFilterGuids));
        }

        /// <summary>
        /// Sorts this list in place by filter Guid so that each filter forms one run, then merges
        /// each run into one row. With no filter list, total rows (Guid.Empty) are left out. With a
        /// list, a total row is kept only if Guid.Empty is in that list, and an empty list yields
        /// an empty result.
        /// </summary>
        public PeriodStatisticsList GroupByFilters(List<Guid> onlyFilterGuids = null)
        {
            this.Sort((p1, p2) => p1.FilterGUID.CompareTo(p2.FilterGUID));
            PeriodStatisticsList periodStatistics = new PeriodStatisticsList();
            PeriodStatistics periodStatisticsOutput = null;
            foreach (PeriodStatistics periodStatisticsEntry in this)
            {
                if (onlyFilterGuids != null || periodStatisticsEntry.FilterGUID != Guid.Empty)
                {
                    if (onlyFilterGuids == null || onlyFilterGuids.Contains(periodStatisticsEntry.FilterGUID))
                    {
                        if (periodStatisticsOutput == null)
                        {
                            periodStatisticsOutput = periodStatisticsEntry.Clone();
                        }
                        else if (periodStatisticsOutput.FilterGUID == periodStatisticsEntry.FilterGUID)
                        {
                            periodStatisticsOutput.Concat(periodStatisticsEntry);
                        }
                        else
                        {
                            periodStatistics.Add(periodStatisticsOutput);
                            periodStatisticsOutput = periodStatisticsEntry.Clone();
                        }
                    }
                }
            }
            if (periodStatisticsOutput != null)
            {
                periodStatistics.Add(periodStatisticsOutput);
            }
            return periodStatistics;
        }
        
        /// <summary>
        /// compareFunc decides whether two timestamps belong to the same period; by default that
        /// means exact equality. The sort orders timestamps and orders by filter where compareFunc
        /// says the period is the same. Adjacent rows with equal filter and a matching period then
        /// merge, each new row being checked against the first timestamp of its run. For example,
        /// with a same-calendar-day compareFunc, filter A at 09:00 and 15:00 on one day becomes one
        /// row stamped 09:00. Total rows are merged like any other filter.
        /// </summary>
        public PeriodStatisticsList GroupByTimePeriod(Func<DateTime, DateTime, bool> compareFunc = null)
        {
            if (compareFunc == null)
            {
                compareFunc = (d1, d2) => d1.Equals(d2);
            }
            this.Sort((p1, p2) => compareFunc(p1.TimeStamp, p2.TimeStamp) ? p1.FilterGUID.CompareTo(p2.FilterGUID) : p1.TimeStamp < p2.TimeStamp ? -1 : 1);
            PeriodStatisticsList periodStatistics = new PeriodStatisticsList();
            PeriodStatistics periodStatisticsOutput = null;
            foreach (PeriodStatistics periodStatisticsEntry in this)
            {
                if (periodStatisticsOutput == null)
                {
                    periodStatisticsOutput = periodStatisticsEntry.Clone();
                }
                else if (periodStatisticsOutput.FilterGUID == periodStatisticsEntry.FilterGUID && compareFunc(periodStatisticsOutput.TimeStamp, periodStatisticsEntry.TimeStamp))
                {
                    periodStatisticsOutput.Concat(periodStatisticsEntry);
                }
                else
                {
                    periodStatistics.Add(periodStatisticsOutput);
                    periodStatisticsOutput = periodStatisticsEntry.Clone();
                }
            }
            if (periodStatisticsOutput != null)
            {
                periodStatistics.Add(periodStatisticsOutput);
            }
            return periodStatistics;
        }

        /// <summary>
        /// Sums every row that shares an exact timestamp into one row, across filters. It can be
        /// limited to one license type; AnyFilter here means all types. When
        /// excludeTotalPeriodStatistics is true and the sort met a Guid.Empty row, total rows are
        /// skipped so they are not added on top of the per-filter rows; passing false always keeps
        /// them. Each output row keeps the filter Guid and other keys of the first row at its
        /// timestamp.
        /// </summary>
        public PeriodStatisticsList ConcatByTimeperiod(MailFilterLicenseTypeRequiredEnum licenseType = MailFilterLicenseTypeRequiredEnum.AnyFilter, bool excludeTotalPeriodStatistics = true)
        {
            bool hasTotalPeriodStatistics = false;
            // The comparison also marks whether a Guid.Empty row exists; it checks both rows, and a
            // list of one item is never compared, so such a lone total row is not flagged.
            this.Sort((p1, p2) =>
            {
                if (!hasTotalPeriodStatistics && excludeTotalPeriodStatistics && (p1.FilterGUID == Guid.Empty || p2.FilterGUID == Guid.Empty))
                {
                    hasTotalPeriodStatistics = true;
                }
                return p1.TimeStamp.CompareTo(p2.TimeStamp);
            });
            PeriodStatisticsList periodStatistics = new PeriodStatisticsList();
            PeriodStatistics periodStatisticsOutput = null;
            foreach (PeriodStatistics periodStatisticsEntry in this)
            {
                if (!hasTotalPeriodStatistics || periodStatisticsEntry.FilterGUID != Guid.Empty)
                {
                    if (licenseType == MailFilterLicenseTypeRequiredEnum.AnyFilter || licenseType == periodStatisticsEntry.LicenseType)
                    {
                        if (periodStatisticsOutput == null)
                        {
                            periodStatisticsOutput = periodStatisticsEntry.Clone();
                        }
                        else if (periodStatisticsOutput.TimeStamp.Equals(periodStatisticsEntry.TimeStamp))
                        {
                            periodStatisticsOutput.Concat(periodStatisticsEntry);
                        }
                        else
                        {
                            periodStatistics.Add(periodStatisticsOutput);
                            periodStatisticsOutput = periodStatisticsEntry.Clone();
                        }
                    }
                }
            }
            if (periodStatisticsOutput != null)
            {
                periodStatistics.Add(periodStatisticsOutput);
            }
            return periodStatistics;
        }

        /// <summary>
        /// Starts from a zero row stamped startDate with empty filter and policy Guids, and takes
        /// user group and direction from the arguments rather than from the input rows, which are
        /// not checked against them. License types must match exactly: the default AnyFilter picks
        /// only rows whose own type is AnyFilter, unlike the wildcard in ConcatByTimeperiod.
        /// </summary>
        public static PeriodStatistics CreateTotalStatistics(IEnumerable<PeriodStatistics> statistics, DateTime startDate, Guid usergroupID, MailDirectionEnum mailDirection, MailFilterLicenseTypeRequiredEnum licenseType = MailFilterLicenseTypeRequiredEnum.AnyFilter)
        {
            PeriodStatistics summary = new PeriodStatistics(startDate, 0, 0, 0, 0, 0, 0, 0, 0, 0, Guid.Empty, Guid.Empty, usergroupID, mailDirection, licenseType);
            foreach (PeriodStatistics period in statistics)
            {
                //only use filter guid empty items for total results
                if (period.FilterGUID == Guid.Empty && period.LicenseType == licenseType)
                {
                    summary.Concat(period);
                }
            }
            return summary;
        }

        /// <summary>
        /// Deep copy into a list sized to the current count; every row is cloned, so changes to the
        /// copy never reach this list.
        /// </summary>
        public PeriodStatisticsList Clone()
        {
            PeriodStatisticsList list = new PeriodStatisticsList(base.Count);
            foreach (PeriodStatistics input in this)
            {
                list.Add(input.Clone());
            }
            return list;
        }
    }
}
