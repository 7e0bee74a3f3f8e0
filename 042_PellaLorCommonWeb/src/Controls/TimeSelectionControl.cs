using System;
using System.Collections.Generic;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// Helpers for a weekly grid of hour flags. The grid is indexed [day, hour], is 7 by 24, and
    /// day 0 is Monday.
    /// </summary>
    public sealed partial class TimeSelectionControl : System.Web.UI.WebControls.CompositeControl
    {
        #region Constants

        private const int HOURS_IN_A_DAY = 24;
        private const int DAYS_IN_A_WEEK = 7;

        #endregion //Constants

        #region Methods

        /// <summary>
        /// Returns the start of the first selected hour from the search start onward. Returns
        /// DateTime.MaxValue when no hour is selected.
        /// </summary>
        public static DateTime CalculateFirstTimeout(Boolean[,] timeSelection, ViewTypeEnum viewType)
        {
            // Wraps the single grid in a one-entry dictionary so the generic sort can be reused.
            // The key value carries no meaning.
            Dictionary<Boolean, Boolean[,]> dic = new Dictionary<Boolean, Boolean[,]>();
            dic.Add(true, timeSelection);

            List<Pair<Boolean, DateTime>> list = SortTimeSelections<Boolean>(dic, viewType);

            return list.Count == 0 ? DateTime.MaxValue : list[0].Second;
        }


        public static Boolean[,] TimeShiftSelections(Boolean[,] timeSelections, TimeZoneTypeEnum timeZoneType)
        {
            return TimeShiftSelections(timeSelections, TimeZoneEx.GetTimeZoneEx(timeZoneType));
        }

        // Time shifts a day/hour boolean array with a defined time offset to that of the gateway.
        public static Boolean[,] TimeShiftSelections(Boolean[,] timeSelections, TimeZoneEx timeZone)
        {
            Boolean[,] newTimeSelection = timeSelections;

            // Do nothing if the time zone offset is zero
            if (timeZone.CurrentMachineTimeOffset == TimeSpan.Zero)
            {
                return newTimeSelection;
            }

            // Calculate hour time zone shift
            TimeSpan timeSpan = timeZone.CurrentMachineTimeOffset;
            // Only the whole-hour part of the offset is used, and its sign is flipped. Example: an
            // offset of -2:00 gives a shift of +2, which moves selections two hours later.
            Int32 timeZoneShift = timeSpan.Hours * (-1);
            // If there is no shift or the shift is one or more full days - just return.
            if (timeSpan == TimeSpan.Zero || Math.Abs(timeZoneShift) >= HOURS_IN_A_DAY)
            {
                return newTimeSelection;
            }

            // A fresh grid is filled from here on, so the caller's array is not written to. The
            // early returns above hand back the same instance that was passed in.
            newTimeSelection = new Boolean[DAYS_IN_A_WEEK, HOURS_IN_A_DAY];

            for (Int32 hourIndex = 0; hourIndex != DAYS_IN_A_WEEK; hourIndex++)
            {
                for (Int32 dayIndex = 0; dayIndex != HOURS_IN_A_DAY; dayIndex++)
                {
                    if (timeSelections[hourIndex, dayIndex])
                    {
                        int destinationHour;
                        int destinationDay;

                        if (timeZoneShift > 0)
                        {
                            //e.g: Selection 0:00-23:59, timezone offset = -2
                            //Machines timezone is 2 hours earlier than gateway
                            if (dayIndex + timeZoneShift > 23)
                            {
                                // Example: hour 23 with a shift of +2 lands on hour 1 of the next
                                // day. Day 6 wraps to day 0.
                                destinationDay = hourIndex + 1;
                                //Check: sunday -> monday
                                if (destinationDay == DAYS_IN_A_WEEK)
                                {
                                    destinationDay = 0;
                                }
                                destinationHour = dayIndex + timeZoneShift - HOURS_IN_A_DAY;
                            }
                            else
                            {
                                destinationHour = dayIndex + timeZoneShift;
                                destinationDay = hourIndex;
                            }
                        }
                        else
                        {
                            //e.g: Selection 0:00-23:59, timezone offset = 2
                            //Machines timezone is 2 hours later than gateway
                            if (dayIndex + timeZoneShift < 0)
                            {
                                // Example: hour 0 with a shift of -2 lands on hour 22 of the
                                // previous day. Day 0 wraps to day 6.
                                destinationDay = hourIndex - 1;
                                // Change monday -> sunday.
                                if (destinationDay == -1)
                                {
                                    destinationDay = 6;
                                }

                                destinationHour = HOURS_IN_A_DAY + dayIndex + timeZoneShift;
                            }
                            else
                            {
                                destinationHour = dayIndex + timeZoneShift;
                                destinationDay = hourIndex;
                            }
                        }

                        // Adjust the selection based on the time shift.
                        newTimeSelection[destinationDay, destinationHour] = true;
                    }
                }
            }
            return newTimeSelection;
        }

        public static List<Pair<T, DateTime>> SortTimeSelections<T>(Dictionary<T, Boolean[,]> timeSelectionDictionary, ViewTypeEnum viewType)
        {
            // Searches from one hour ahead of now, so the current hour is not returned.
            return SortTimeSelections<T>(timeSelectionDictionary, viewType, DateTime.Now.AddHours(1));
        }

        public static List<Pair<T, DateTime>> SortTimeSelections<T>(Dictionary<T, Boolean[,]> timeSelectionDictionary, ViewTypeEnum viewType, DateTime currentDay)
        {
            List<Pair<T, DateTime>> lst = new List<Pair<T, DateTime>>();

            //Monday = 0 ... Sunday = 6
            Int32 todayIsWeekDay = (((Int32)currentDay.DayOfWeek) + DAYS_IN_A_WEEK - 1) % DAYS_IN_A_WEEK;
            // This holds the current hour of currentDay. For today, only hours from this one
            // onward are scanned.
            Int32 hoursLeftInToday = currentDay.Hour;

            foreach (T key in timeSelectionDictionary.Keys)
            {
                // Rotates the grid so that row 0 is today. Example: on a Wednesday (index 2), row
                // 0 reads source row 2 and row 5 wraps to source row 0.
                Boolean[,] ts = new Boolean[DAYS_IN_A_WEEK, HOURS_IN_A_DAY];

                Boolean[,] rws = timeSelectionDictionary[key];
                for (Int32 arri = 0; arri != DAYS_IN_A_WEEK; arri++)
                {
                    for (Int32 arrj = 0; arrj != HOURS_IN_A_DAY; arrj++)
                    {
                        ts[arri, arrj] = rws[(arri + todayIsWeekDay) % DAYS_IN_A_WEEK, arrj];
                    }
                }

                for (Int32 i = 0; i <= DAYS_IN_A_WEEK; i++)
                {
                    for (Int32 j = i == 0 ? hoursLeftInToday : 0; j != (i == DAYS_IN_A_WEEK ? hoursLeftInToday : HOURS_IN_A_DAY); j++)
                    {
                        if (ts[i % DAYS_IN_A_WEEK, j])
                        {
                            // Built from date parts plus hour j, so the minutes and seconds of
                            // currentDay are dropped.
                            DateTime dt = (new DateTime(currentDay.Year, currentDay.Month, currentDay.Day, j, 0, 0)).AddDays(i);
                            Pair<T, DateTime> p = new Pair<T, DateTime>(key, dt);
                            // Finding a matching entry depends on Pair equality. When one is
                            // found, the earlier of the two times is kept.
                            Int32 indexOfExistingPair = lst.IndexOf(p);
                            if (indexOfExistingPair != -1)
                            {
                                if (lst[indexOfExistingPair].Second > dt)
                                {
                                    lst[indexOfExistingPair] = p;
                                }
                            }
                            else
                            {
                                lst.Add(p);
                            }
                            // Setting i to the final index and breaking ends both loops at the first
                            // hit. Each key therefore yields at most one time, its earliest.
                            i = DAYS_IN_A_WEEK;
                            break;
                        }
                    }
                }
            }

            // Need to sort the result, since Pair.CompareTo compares the 
            // Key value, which isn't intuitive enough for this special case
            lst.Sort(
            delegate(Pair<T, DateTime> p1, Pair<T, DateTime> p2)
            {
                // Sorts ascending by time, so the earliest time comes first.
                return p1.Second.CompareTo(p2.Second);
            }
            );
            return lst;
        }
        #endregion //Methods


        #region Types
        /// <summary>
        /// Only a week view is defined. The shown methods never read this value.
        /// </summary>
        public enum ViewTypeEnum : byte
        {
            WeekView = 0,

            /// <summary>
            /// The hours were chosen one by one in the grid of the week.
            /// </summary>
            Advanced = 1,

            /// <summary>
            /// The hours are in the time of the server.
            /// </summary>
            SystemTime = 2,

            /// <summary>The name the enterprise engine's update manager uses for <see cref="WeekView"/>.</summary>
            Daily = WeekView,

            /// <summary>The grid of the week as a large table of hours (the enterprise engine's greylisting office hours).</summary>
            LargeTable = 3,

            /// <summary>The grid of the week's days and their hours (the enterprise engine's Windows Update check times).</summary>
            WeekdaysTimes = 4,

            /// <summary>The name the SMTP edition's product update dialog gives <see cref="Daily"/> (one time of the day).</summary>
            Compact = Daily,

            /// <summary>The names the Exchange edition gives the grid of the week (its greylisting and rescan
            /// times, and the rescan's next 24 hours of it) and the hours chosen one by one.</summary>
            Weekly = WeekView,
            Next24Hours = WeekView,
            TimeSelection = Advanced,
            /// <summary>The name the SMTP edition's update manager gives <see cref="Daily"/>, as the enterprise engine's update manager sorts its times.</summary>
            CompressedDouble = Daily,
            /// <summary>The name the enterprise administration's legacy product update dialog gives <see cref="Daily"/> (the update times, as the enterprise engine's update manager sorts them).</summary>
            METRO = Daily
        }
        #endregion // Types
    }
}
