/*
 * Wraps one time zone, read from the registry's time zone database or, where that registry key is
 * absent, from the system's own TimeZoneInfo database under the same names, and works out its
 * offsets, names and daylight-saving state. A static constructor fills a case-insensitive map from
 * registry subkey names to TimeZoneTypeEnum, builds and caches the sorted list of known zones
 * through GetTimeZones, and picks the machine's zone by standard name or, failing that, by nearest
 * current UTC offset. Each instance keeps a TimeZoneInformation record holding a bias in minutes
 * and daylight start and end rules. The name, id and standard-offset getters call Refresh first,
 * which rereads that record by the zone's id. IsDaylightSavingTime feeds CurrentUtcOffset, and
 * both rely on GetDaylightChanges, which turns the record's rules, or a per-year Dynamic DST
 * record, into concrete dates through CreateDate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Interop.Win32;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Resources.Text;
using System.Runtime.Serialization;

namespace PellaLor.Common
{
    /// <summary>
    /// A time zone identified by its registry subkey name (_id) and its TimeZoneTypeEnum value. It
    /// also serves as its own IComparer, which Sort uses to order zones by bias.
    /// </summary>
    [Serializable()]
    public sealed class TimeZoneEx : FastSerializableObject, IComparer<TimeZoneEx>,
        IJSONSerializableObject
    {
        /// <summary>
        /// Serializable list type in which GetTimeZones caches and returns the sorted zones.
        /// </summary>
        public sealed class TimeZoneExList: FastSerializableList<TimeZoneEx>
        {
            public TimeZoneExList() { }
            public TimeZoneExList(int capacity) : base(capacity) { }
            public TimeZoneExList(IEnumerable<TimeZoneEx> collection) : base(collection) { }
            /// <summary>
            /// Rebuilds the list from a binary stream through DeserializeObjectData instead of
            /// chaining to a base constructor.
            /// </summary>
            public TimeZoneExList(SerializationReader reader)
            {
                DeserializeObjectData(reader);
            }

#region "Add compatibility for .net framwork 2.0"
            /// <summary>
            /// Constructor used by .NET binary serialization; it passes the stored data to the base
            /// list.
            /// </summary>
            internal TimeZoneExList(SerializationInfo info, StreamingContext context)
                : base(info, context) { }
#endregion
        }

        /// <summary>
        /// Only presizes TimeZoneMap; the dictionary still grows if more names are added.
        /// </summary>
        const int TIMEZONE_COUNT = 94;
        // Registry key names compare without regard to case (Mono's registry lists them in lower case).
        static readonly Dictionary<string, TimeZoneTypeEnum> TimeZoneMap = new Dictionary<string, TimeZoneTypeEnum>(TIMEZONE_COUNT, StringComparer.OrdinalIgnoreCase);

#region Windows Time zone mapping (http://msdn.microsoft.com/en-us/library/ms912391.aspx)
        /// <summary>
        /// Fills TimeZoneMap before anything else, because GetTimeZones and the machine-zone lookup
        /// below both filter registry subkeys through it. Type initialization therefore reads the
        /// registry or system database once for every known zone.
        /// </summary>
        static TimeZoneEx()
        {
            // Keys are the registry subkey names. A subkey missing from this map is skipped by
            // GetTimeZones and by the standard-name search, so a zone is listed only when it is
            // both mapped here and present on the machine.
            TimeZoneMap.Add("Dateline Standard Time", TimeZoneTypeEnum.DatelineStandardTime);
            TimeZoneMap.Add("Samoa Standard Time", TimeZoneTypeEnum.SamoaStandardTime);
            TimeZoneMap.Add("Hawaiian Standard Time", TimeZoneTypeEnum.HawaiianStandardTime);
            TimeZoneMap.Add("Alaskan Standard Time", TimeZoneTypeEnum.AlaskanStandardTime);
            TimeZoneMap.Add("Pacific Standard Time (Mexico)", TimeZoneTypeEnum.PacificStandardTimeMexico);
            TimeZoneMap.Add("Pacific Standard Time", TimeZoneTypeEnum.PacificStandardTime);
            TimeZoneMap.Add("US Mountain Standard Time", TimeZoneTypeEnum.USMountainStandardTime);
            TimeZoneMap.Add("Mountain Standard Time (Mexico)", TimeZoneTypeEnum.MountainStandardTimeMexico);
            TimeZoneMap.Add("Mountain Standard Time", TimeZoneTypeEnum.MountainStandardTime);
            TimeZoneMap.Add("Central America Standard Time", TimeZoneTypeEnum.CentralAmericaStandardTime);
            TimeZoneMap.Add("Central Standard Time", TimeZoneTypeEnum.CentralStandardTime);
            TimeZoneMap.Add("Central Standard Time (Mexico)", TimeZoneTypeEnum.CentralStandardTimeMexico);
            TimeZoneMap.Add("Canada Central Standard Time", TimeZoneTypeEnum.CanadaCentralStandardTime);
            TimeZoneMap.Add("SA Pacific Standard Time", TimeZoneTypeEnum.SAPacificStandardTime);
            TimeZoneMap.Add("Eastern Standard Time", TimeZoneTypeEnum.EasternStandardTime);
            TimeZoneMap.Add("US Eastern Standard Time", TimeZoneTypeEnum.USEasternStandardTime);
            TimeZoneMap.Add("Venezuela Standard Time", TimeZoneTypeEnum.VenezuelaStandardTime);
            TimeZoneMap.Add("Paraguay Standard Time", TimeZoneTypeEnum.ParaguayStandardTime);
            TimeZoneMap.Add("Atlantic Standard Time", TimeZoneTypeEnum.AtlanticStandardTime);
            TimeZoneMap.Add("Central Brazilian Standard Time", TimeZoneTypeEnum.CentralBrazilianStandardTime);
            TimeZoneMap.Add("SA Western Standard Time", TimeZoneTypeEnum.SAWesternStandardTime);
            TimeZoneMap.Add("Pacific SA Standard Time", TimeZoneTypeEnum.PacificSAStandardTime);
            TimeZoneMap.Add("Newfoundland Standard Time", TimeZoneTypeEnum.NewfoundlandStandardTime);
            TimeZoneMap.Add("E. South America Standard Time", TimeZoneTypeEnum.EastSouthAmericaStandardTime);
            TimeZoneMap.Add("Argentina Standard Time", TimeZoneTypeEnum.ArgentinaStandardTime);
            TimeZoneMap.Add("SA Eastern Standard Time", TimeZoneTypeEnum.SAEasternStandardTime);
            TimeZoneMap.Add("Greenland Standard Time", TimeZoneTypeEnum.GreenlandStandardTime);
            TimeZoneMap.Add("Montevideo Standard Time", TimeZoneTypeEnum.MontevideoStandardTime);
            TimeZoneMap.Add("Mid-Atlantic Standard Time", TimeZoneTypeEnum.MidAtlanticStandardTime);
            TimeZoneMap.Add("Azores Standard Time", TimeZoneTypeEnum.AzoresStandardTime);
            TimeZoneMap.Add("Cape Verde Standard Time", TimeZoneTypeEnum.CapeVerdeStandardTime);
            TimeZoneMap.Add("Morocco Standard Time", TimeZoneTypeEnum.MoroccoStandardTime);
            TimeZoneMap.Add("UTC", TimeZoneTypeEnum.UTC);
            TimeZoneMap.Add("GMT Standard Time", TimeZoneTypeEnum.GMTStandardTime);
            TimeZoneMap.Add("Greenwich Standard Time", TimeZoneTypeEnum.GreenwichStandardTime);
            TimeZoneMap.Add("W. Europe Standard Time", TimeZoneTypeEnum.WestEuropeStandardTime);
            TimeZoneMap.Add("Central Europe Standard Time", TimeZoneTypeEnum.CentralEuropeStandardTime);
            TimeZoneMap.Add("Romance Standard Time", TimeZoneTypeEnum.RomanceStandardTime);
            TimeZoneMap.Add("Central European Standard Time", TimeZoneTypeEnum.CentralEuropeanStandardTime);
            TimeZoneMap.Add("W. Central Africa Standard Time", TimeZoneTypeEnum.WestCentralAfricaStandardTime);
            TimeZoneMap.Add("Jordan Standard Time", TimeZoneTypeEnum.JordanStandardTime);
            TimeZoneMap.Add("GTB Standard Time", TimeZoneTypeEnum.GTBStandardTime);
            TimeZoneMap.Add("Middle East Standard Time", TimeZoneTypeEnum.MiddleEastStandardTime);
            TimeZoneMap.Add("Egypt Standard Time", TimeZoneTypeEnum.EgyptStandardTime);
            TimeZoneMap.Add("South Africa Standard Time", TimeZoneTypeEnum.SouthAfricaStandardTime);
            TimeZoneMap.Add("FLE Standard Time", TimeZoneTypeEnum.FLEStandardTime);
            TimeZoneMap.Add("Israel Standard Time", TimeZoneTypeEnum.IsraelStandardTime);
            TimeZoneMap.Add("E. Europe Standard Time", TimeZoneTypeEnum.EastEuropeStandardTime);
            TimeZoneMap.Add("Namibia Standard Time", TimeZoneTypeEnum.NamibiaStandardTime);
            TimeZoneMap.Add("Arabic Standard Time", TimeZoneTypeEnum.ArabicStandardTime);
            TimeZoneMap.Add("Arab Standard Time", TimeZoneTypeEnum.ArabStandardTime);
            TimeZoneMap.Add("Russian Standard Time", TimeZoneTypeEnum.RussianStandardTime);
            TimeZoneMap.Add("E. Africa Standard Time", TimeZoneTypeEnum.EastAfricaStandardTime);
            TimeZoneMap.Add("Iran Standard Time", TimeZoneTypeEnum.IranStandardTime);
            TimeZoneMap.Add("Arabian Standard Time", TimeZoneTypeEnum.ArabianStandardTime);
            TimeZoneMap.Add("Azerbaijan Standard Time", TimeZoneTypeEnum.AzerbaijanStandardTime);
            TimeZoneMap.Add("Caucasus Standard Time", TimeZoneTypeEnum.CaucasusStandardTime);
            TimeZoneMap.Add("Mauritius Standard Time", TimeZoneTypeEnum.MauritiusStandardTime);
            TimeZoneMap.Add("Georgian Standard Time", TimeZoneTypeEnum.GeorgianStandardTime);
            TimeZoneMap.Add("Afghanistan Standard Time", TimeZoneTypeEnum.AfghanistanStandardTime);
            TimeZoneMap.Add("Ekaterinburg Standard Time", TimeZoneTypeEnum.EkaterinburgStandardTime);
            TimeZoneMap.Add("Pakistan Standard Time", TimeZoneTypeEnum.PakistanStandardTime);
            TimeZoneMap.Add("West Asia Standard Time", TimeZoneTypeEnum.WestAsiaStandardTime);
            TimeZoneMap.Add("India Standard Time", TimeZoneTypeEnum.IndiaStandardTime);
            TimeZoneMap.Add("Sri Lanka Standard Time", TimeZoneTypeEnum.SriLankaStandardTime);
            TimeZoneMap.Add("Nepal Standard Time", TimeZoneTypeEnum.NepalStandardTime);
            TimeZoneMap.Add("Central Asia Standard Time", TimeZoneTypeEnum.CentralAsiaStandardTime);
            TimeZoneMap.Add("N. Central Asia Standard Time", TimeZoneTypeEnum.NorthCentralAsiaStandardTime);
            TimeZoneMap.Add("Myanmar Standard Time", TimeZoneTypeEnum.MyanmarStandardTime);
            TimeZoneMap.Add("SE Asia Standard Time", TimeZoneTypeEnum.SEAsiaStandardTime);
            TimeZoneMap.Add("North Asia Standard Time", TimeZoneTypeEnum.NorthAsiaStandardTime);
            TimeZoneMap.Add("China Standard Time", TimeZoneTypeEnum.ChinaStandardTime);
            TimeZoneMap.Add("North Asia East Standard Time", TimeZoneTypeEnum.NorthAsiaEastStandardTime);
            TimeZoneMap.Add("Singapore Standard Time", TimeZoneTypeEnum.SingaporeStandardTime);
            TimeZoneMap.Add("W. Australia Standard Time", TimeZoneTypeEnum.WestAustraliaStandardTime);
            TimeZoneMap.Add("Taipei Standard Time", TimeZoneTypeEnum.TaipeiStandardTime);
            TimeZoneMap.Add("Ulaanbaatar Standard Time", TimeZoneTypeEnum.UlaanbaatarStandardTime);
            TimeZoneMap.Add("Tokyo Standard Time", TimeZoneTypeEnum.TokyoStandardTime);
            TimeZoneMap.Add("Korea Standard Time", TimeZoneTypeEnum.KoreaStandardTime);
            TimeZoneMap.Add("Yakutsk Standard Time", TimeZoneTypeEnum.YakutskStandardTime);
            TimeZoneMap.Add("Cen. Australia Standard Time", TimeZoneTypeEnum.CenAustraliaStandardTime);
            TimeZoneMap.Add("AUS Central Standard Time", TimeZoneTypeEnum.AUSCentralStandardTime);
            TimeZoneMap.Add("E. Australia Standard Time", TimeZoneTypeEnum.EastAustraliaStandardTime);
            TimeZoneMap.Add("AUS Eastern Standard Time", TimeZoneTypeEnum.AUSEasternStandardTime);
            TimeZoneMap.Add("West Pacific Standard Time", TimeZoneTypeEnum.WestPacificStandardTime);
            TimeZoneMap.Add("Tasmania Standard Time", TimeZoneTypeEnum.TasmaniaStandardTime);
            TimeZoneMap.Add("Vladivostok Standard Time", TimeZoneTypeEnum.VladivostokStandardTime);
            TimeZoneMap.Add("Central Pacific Standard Time", TimeZoneTypeEnum.CentralPacificStandardTime);
            TimeZoneMap.Add("New Zealand Standard Time", TimeZoneTypeEnum.NewZealandStandardTime);
            TimeZoneMap.Add("Fiji Standard Time", TimeZoneTypeEnum.FijiStandardTime);
            TimeZoneMap.Add("Kamchatka Standard Time", TimeZoneTypeEnum.KamchatkaStandardTime);
            TimeZoneMap.Add("Tonga Standard Time", TimeZoneTypeEnum.TongaStandardTime);
            TimeZoneMap.Add("Mexico Standard Time", TimeZoneTypeEnum.MexicoStandardTime);
            TimeZoneMap.Add("Mexico Standard Time 2", TimeZoneTypeEnum.MexicoStandardTime2);

            // Runs before MachineTimeZone is set because the fallback below walks this list. It
            // sits outside the try, so any exception it raises leaves type initialization.
            AvailableTimeZones = GetTimeZones();
            try
            {
                // Looks up the zone whose registry Std value matches the machine's standard name.
                // It throws when the registry root is missing, when no mapped subkey matches, or
                // when the name is empty. Every one of these cases lands in the catch below.
                MachineTimeZone = new TimeZoneEx(TimeZone.CurrentTimeZone.StandardName);
            }
            catch (Exception)
            {
                // Alternative method
                DateTime d = DateTime.UtcNow;
                TimeZone z = TimeZone.CurrentTimeZone;
                // Offset of the machine at the current local time, so it includes daylight saving
                // when that is in effect.
                TimeSpan utc = z.GetUtcOffset(d.ToLocalTime());
                TimeZoneEx nearestZone = null; int smallestDifference = int.MaxValue; int difference;
                foreach (TimeZoneEx zone in AvailableTimeZones)
                {
                    // Difference in whole seconds between the two offsets. For example, machine
                    // +05:30 (19800 s) against a zone at +05:45 (20700 s) gives 900.
                    difference = Convert.ToInt32(Math.Abs(zone.CurrentUtcOffset.TotalSeconds - utc.TotalSeconds));
                    // There may be more than one time zone using the same bias.
                    if (difference == 0)
                    {
                        // An exact offset match stops the search at the first zone in sorted order
                        // that has it.
                        nearestZone = zone;
                        break;
                    }
                    // If we find multiple time zones with the same offset, 
                    // the first one is preferred.
                    else if (difference < smallestDifference)
                    {
                        // The strict less-than keeps the earliest zone among several that are
                        // equally close.
                        nearestZone = zone;
                        smallestDifference = difference;
                    }
                }
                // Stays null only when AvailableTimeZones is empty.
                MachineTimeZone = nearestZone;
            }
        }
#endregion

        /// <summary>
        /// Cache filled on the first call of GetTimeZones, which the static constructor makes.
        /// Every later call returns this same list object.
        /// </summary>
        static TimeZoneEx.TimeZoneExList AvailableTimeZones;

        /// <summary>
        /// Set once during type initialization. CurrentTimeZone refreshes and hands out this shared
        /// instance.
        /// </summary>
        readonly static TimeZoneEx MachineTimeZone;

        /// <summary>
        /// Registry subkey name, also used as the id for the system time zone database. Refresh
        /// relies on it to find the zone's data again.
        /// </summary>
        string _id;
        /// <summary>
        /// Display text from the registry's Display value or from TimeZoneInfo.DisplayName.
        /// </summary>
        string _displayName;
        TimeZoneTypeEnum _timeZoneType;
        /// <summary>
        /// Created with every instance, so SetBytes and field writes always have a target, even for
        /// instances built with the parameterless constructor.
        /// </summary>
        Win32Kernel.TimeZoneInformation _tzi = new Win32Kernel.TimeZoneInformation();

        /// <summary>
        /// Used by GetTimeZones before it fills _id and _timeZoneType, and by Sort as a comparer
        /// object. It reads nothing from the registry.
        /// </summary>
        TimeZoneEx() { }

        /// <summary>
        /// Fills the instance by searching the registry for a zone whose Std value equals
        /// standardName. It throws when nothing matches.
        /// </summary>
        TimeZoneEx(string standardName)
        {
            SetValues(standardName);
        }

#region "Add compatibility for .net framwork 2.0"
        /// <summary>
        /// Constructor used by .NET binary serialization, forwarded to the base class.
        /// </summary>
        TimeZoneEx(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
#endregion

#region Serialization
        /// <summary>
        /// Writes the type as an int, then the id, the display name and the raw record bytes.
        /// DeserializeObjectData must read them back in this same order.
        /// </summary>
        public override void SerializeObjectData(SerializationWriter writer)
        {
            writer.Write((int)_timeZoneType);
            writer.Write(_id);
            writer.Write(_displayName);
            writer.WriteBytesDirect(_tzi.GetBytes());
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            _timeZoneType = (TimeZoneTypeEnum)reader.ReadInt32();
            _id = reader.ReadString();
            _displayName = reader.ReadString();
            // Reads a fixed 44 bytes with no length read first. This count has to equal what
            // _tzi.GetBytes produces, or the record will not match what was written.
            _tzi.SetBytes(reader.ReadBytesDirect(44));
        }

        /// <summary>
        /// Each attribute has a setter lambda. TimeZoneType falls back to the value of UTC, and the
        /// others fall back to null. TZI arrives as a Base64 string, which is decoded before
        /// SetBytes.
        /// </summary>
        public void JsonDeserialize(JsonReader reader)
        {
            JsonReaderExtensions.Deserialize(reader, new JsonAttributeDeserializer[]
            {
                JsonReaderExtensions.CreateAttributeDeserializer(reader, "TimeZoneType", new Action<int>(v => _timeZoneType = (TimeZoneTypeEnum)v), (int)TimeZoneTypeEnum.UTC, true),
                JsonReaderExtensions.CreateAttributeDeserializer(reader, "ID", new Action<string>(v => _id = v), null, true),
                JsonReaderExtensions.CreateAttributeDeserializer(reader, "DisplayName", new Action<string>(v => _displayName = v), null, true),
                JsonReaderExtensions.CreateAttributeDeserializer(reader, "TZI", new Action<string>(v => _tzi.SetBytes(Convert.FromBase64String(v))), null, true)
            });
        }

        /// <summary>
        /// Emits the same four attributes that JsonDeserialize reads. The record bytes are handed
        /// over as a byte array.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            JsonWriterExtensions.Serialize(writer, new JsonAttributeSerializer[]
            {
                JsonWriterExtensions.CreateAttributeSerializer<int>(writer, "TimeZoneType", (int)_timeZoneType, true),
                JsonWriterExtensions.CreateAttributeSerializer<string>(writer, "ID", _id, true),
                JsonWriterExtensions.CreateAttributeSerializer<string>(writer, "DisplayName", _displayName, true),
                JsonWriterExtensions.CreateAttributeSerializer<byte[]>(writer, "TZI", _tzi.GetBytes(), true)
            });
        }
#endregion

#region Basic attributes
        public TimeZoneTypeEnum TimeZoneType
        {
            get { return _timeZoneType; }
        }

        /// <summary>
        /// Every read calls Refresh, which reopens the registry or queries the system database. A
        /// value restored by deserialization is therefore replaced by what the machine currently
        /// holds for _id.
        /// </summary>
        public string DisplayName
        {
            get
            {
                Refresh();

                return _displayName;
            }
        }

        /// <summary>
        /// Falls back to the standard name when this year's daylight delta is zero, meaning the
        /// zone has no daylight saving in the current year.
        /// </summary>
        public string DaylightName
        {
            get
            {
                Refresh();

                // The year comes from CurrentTime, the zone's own clock, so near New Year the year
                // can differ from the machine's.
                return GetDaylightChanges(CurrentTime.Year).Delta == TimeSpan.Zero ? _tzi.standardName : _tzi.daylightName;
            }
        }

        public string StandardName
        {
            get
            {
                Refresh();

                return _tzi.standardName;
            }
        }

        /// <summary>
        /// The zone's wall-clock time, built from UTC plus the current offset. For example, 12:00
        /// UTC at an offset of -05:00 gives 07:00. The kind is Local even when this zone is not the
        /// machine's.
        /// </summary>
        public DateTime CurrentTime
        {
            get
            {
                DateTime dtNow = DateTime.UtcNow;
                return new DateTime(dtNow.Ticks + CurrentUtcOffset.Ticks, DateTimeKind.Local);
            }
        }

        /// <summary>
        /// How far this zone's clock runs ahead of the machine zone's clock. For example, a zone at
        /// +09:00 against a machine at +01:00 gives +08:00.
        /// </summary>
        public TimeSpan CurrentMachineTimeOffset
        {
            get
            {
                // Zones of the same type as the machine zone are treated as identical without
                // computing offsets.
                if (_timeZoneType == MachineTimeZone.TimeZoneType)
                {
                    return TimeSpan.Zero;
                }
                else
                {
                    // CurrentTimeZone refreshes the shared machine instance before its offset is
                    // read.
                    TimeZoneEx tz = CurrentTimeZone;
                    return CurrentUtcOffset - tz.CurrentUtcOffset;
                }
            }
        }

        /// <summary>
        /// The bias is in minutes and counts from local time to UTC, so the offset is its negation.
        /// For example, bias -60 and daylightBias -60 give +02:00 during daylight saving and +01:00
        /// otherwise.
        /// </summary>
        public TimeSpan CurrentUtcOffset
        {
            get
            {
                // This runs GetDaylightChanges and therefore opens registry keys on every call.
                if (IsDaylightSavingTime)
                {
                    return new TimeSpan(0, -(_tzi.bias + _tzi.daylightBias), 0);
                }
                else
                {
                    return new TimeSpan(0, -_tzi.bias, 0);
                }
            }
        }

        /// <summary>
        /// Builds a label such as "(GMT+05:45) name" from the localized text for this zone type and
        /// the standard offset. Daylight saving is ignored.
        /// </summary>
        public string GetText(int languageID)
        {
            TimeSpan displayTime = StandardUtcOffset;
            // Hours keeps the sign, and minutes are taken as an absolute value. For example,
            // -03:30 gives -3 and 30, which format as "(GMT-03:30)".
            int displayHoursOffset = displayTime.Hours;
            int displayMinutesOffset = Math.Abs(displayTime.Minutes);

            string displayName = TimeZoneTextResources.GetText(languageID, (int)_timeZoneType);
            if (!string.IsNullOrEmpty(displayName))
            {
                // The plus sign is added only for a non-negative hour, because the {1:00} format
                // already prints a minus sign for negative hours.
                return string.Format("(GMT{0}{1:00}:{2:00}) {3}", 
                    displayHoursOffset >= 0 ? "+" : string.Empty, displayHoursOffset, displayMinutesOffset, displayName);
            }
            else
            {
                // Used when the resources have no text for this type and language. This branch
                // does not call Refresh.
                return _displayName;
            }
        }

        /// <summary>
        /// Linear search over the cached list. It returns the shared list entry itself, or null
        /// when no listed zone has that type.
        /// </summary>
        public static TimeZoneEx GetTimeZoneEx(TimeZoneTypeEnum timeZoneType)
        {
            foreach (TimeZoneEx tz in TimeZoneEx.GetTimeZones())
            {
                if (tz.TimeZoneType == timeZoneType)
                {
                    return tz;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the same instance on every call, after refreshing its data.
        /// </summary>
        public static TimeZoneEx CurrentTimeZone
        {
            get
            {
                TimeZoneEx.MachineTimeZone.Refresh();
                return TimeZoneEx.MachineTimeZone;
            }
        }

        /// <summary>
        /// The offset without daylight saving, as the negated bias. For example, bias 300 gives
        /// -05:00.
        /// </summary>
        public TimeSpan StandardUtcOffset
        {
            get
            {
                Refresh();

                return new TimeSpan(0, -_tzi.bias, 0);
            }
        }

        public string Id
        {
            get
            {
                Refresh();

                return _id;
            }
        }
#endregion

#region Static methods
        /// <summary>
        /// Builds the zone list once, from the registry when its time zone key exists and otherwise
        /// from the system database. Later calls return the cached list.
        /// </summary>
        public static TimeZoneEx.TimeZoneExList GetTimeZones()
        {
            if (AvailableTimeZones == null)
            {
                Microsoft.Win32.RegistryKey timeZonesKey = null;
                try
                {
                    timeZonesKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones", false);
                    if (timeZonesKey != null)
                    {
                        string[] keyNames = timeZonesKey.GetSubKeyNames();
                        // One TimeZoneEx per mapped subkey, each filled from its own registry data
                        // through SetValues.
                        List<TimeZoneEx> zones = new List<TimeZoneEx>(keyNames.Length); TimeZoneTypeEnum timeZoneType; TimeZoneEx zoneEx;
                        foreach (string keyName in keyNames)
                        {
                            // Whether the enumeration map contains included all of the built-in time zones.
                            if (TimeZoneMap.TryGetValue(keyName, out timeZoneType))
                            {
                                // A zone whose data fails to load is skipped without notice, so
                                // the list may hold fewer zones than the map.
                                try
                                {
                                    zoneEx = new TimeZoneEx();
                                    zoneEx._id = keyName;
                                     zoneEx._timeZoneType = timeZoneType;
                                    zoneEx.SetValues();
                                    zones.Add(zoneEx);
                                }
                                catch (Exception) { }
                            }
                        }
                        // Sorted here so that both GetTimeZoneEx and the nearest-offset fallback
                        // in the static constructor see zones ordered by bias.
                        Sort(zones);
                        AvailableTimeZones = new TimeZoneEx.TimeZoneExList(zones);
                    }
                    else
                    {
                        // Without the time zone database of the Windows registry (under Mono on Linux), the zones are
                        // those of the system's own time zone database that it knows under the same names.
                        List<TimeZoneEx> zones = new List<TimeZoneEx>();
                        // Every mapped name that TimeZoneInfo knows becomes a zone. Unlike the
                        // registry branch, an exception from SetValues here is not caught.
                        foreach (KeyValuePair<string, TimeZoneTypeEnum> entry in TimeZoneMap)
                        {
                            if (FindSystemTimeZone(entry.Key) != null)
                            {
                                TimeZoneEx zoneEx = new TimeZoneEx();
                                zoneEx._id = entry.Key;
                                zoneEx._timeZoneType = entry.Value;
                                zoneEx.SetValues();
                                zones.Add(zoneEx);
                            }
                        }
                        // Without a single known zone, the list is not cached and the call throws.
                        if (zones.Count == 0)
                        {
                            throw new KeyNotFoundException("Cannot find the windows registry key (Time Zone).");
                        }
                        Sort(zones);
                        AvailableTimeZones = new TimeZoneEx.TimeZoneExList(zones);
                    }
                }
                finally
                {
                    if (timeZonesKey != null)
                    {
                        timeZonesKey.Close();
                        timeZonesKey = null;
                    }
                }
            }

            return AvailableTimeZones;
        }

        /// <summary>
        /// Sorts in place. The comparer is a bare instance that only supplies Compare.
        /// </summary>
        static void Sort(List<TimeZoneEx> tzInfos)
        {
            tzInfos.Sort(new TimeZoneEx());
        }
#endregion

        /// <summary>
        /// Returns the daylight period for a year in the zone's local time. Delta is zero when the
        /// zone has no daylight rule.
        /// </summary>
        public DaylightTime GetDaylightChanges(int year)
        {
            Win32Kernel.TimeZoneInformation tzi = new Win32Kernel.TimeZoneInformation();
            Microsoft.Win32.RegistryKey timeZonesKey = null, zoneKey = null, dynamicDstKey = null;
            try
            {
                // In the registry, a zone may have a Dynamic DST subkey with one binary value per
                // year, named by the year in invariant digits (for example "2010"). That per-year
                // record takes precedence over the zone's main Tzi data.
                timeZonesKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones", false);
                if (timeZonesKey != null)
                {
                    zoneKey = timeZonesKey.OpenSubKey(_id, false);
                    if (zoneKey != null)
                    {
                        dynamicDstKey = zoneKey.OpenSubKey("Dynamic DST", false);
                        if (dynamicDstKey != null)
                        {
                            if (Array.IndexOf(dynamicDstKey.GetValueNames(), year.ToString("d", CultureInfo.InvariantCulture)) != -1)
                            {
                                tzi.SetBytes((byte[])dynamicDstKey.GetValue(year.ToString("d", CultureInfo.InvariantCulture)));
                            }
                            else
                            {
                                // Years without their own entry use the zone's main record,
                                // freshly reread.
                                Refresh();
                                tzi = _tzi;
                            }
                        }
                        else
                        {
                            Refresh(); 
                            tzi = _tzi;
                        }
                    }
                    else
                    {
                        // The zone's subkey is missing, even though the registry root exists.
                        throw new Exception("Unknown time zone.");
                    }
                }
                else
                {
                    // the system's own time zone database (no year rules of its own): the zone's main data
                    Refresh();
                    tzi = _tzi;
                }
            }
            finally
            {
                if (dynamicDstKey != null)
                {
                    dynamicDstKey.Close();
                    dynamicDstKey = null;
                }
                if (zoneKey != null)
                {
                    zoneKey.Close();
                    zoneKey = null;
                }
                if (timeZonesKey != null)
                {
                    timeZonesKey.Close();
                    timeZonesKey = null;
                }
            }

            // Turns the record's transition rules into dates within the given year.
            DateTime dtDst = GetStartDate(tzi, year), dtStd = GetEndDate(tzi, year);
            //system is no daylight saving
            if (dtDst == DateTime.MinValue || dtStd == DateTime.MinValue)
            {
                return new DaylightTime(dtDst, dtStd, new TimeSpan(0, 0, 0));
            }
            else
            {
                // The delta comes from the instance's own daylightBias, not from the year's
                // record. For example, a daylightBias of -60 gives a delta of 60 minutes.
                return new DaylightTime(dtDst, dtStd, new TimeSpan(0, -_tzi.daylightBias, 0));
            }
        }

        /// <summary>
        /// Decides whether daylight saving is in effect right now for this zone. It compares the
        /// current time with the daylight start and end dates from GetDaylightChanges.
        /// </summary>
        public bool IsDaylightSavingTime
        {
            get
            {
                // dstKey is the current local standard time, and stdKey is the current local time
                // shifted by the daylight bias. The start date is compared with the first and the
                // end date with the second.
                DateTime dstKey = DateTime.UtcNow.AddMinutes(-_tzi.bias);
                DateTime stdKey = DateTime.UtcNow.AddMinutes(-(_tzi.bias + _tzi.daylightBias));

                DaylightTime daylightTime = null;
                // When daylight starts in a month no later than it ends (northern pattern, such as
                // March to November), the daylight period lies inside one year. Two months of 0
                // also land here, and the delta is then zero.
                if (_tzi.daylightDate.Month <= _tzi.standardDate.Month)
                {
                    daylightTime = GetDaylightChanges(dstKey.Year);
                    if (daylightTime.Delta != TimeSpan.Zero)
                    {
                        // Daylight saving is in effect only between the start and the end of the
                        // same year.
                        return (dstKey >= (daylightTime.Start) && stdKey < (daylightTime.End));
                    }
                }
                else
                {
                    daylightTime = GetDaylightChanges(stdKey.Year);
                    if (daylightTime.Delta != TimeSpan.Zero)
                    {
                        // When the start month is after the end month (southern pattern, such as
                        // October to April), daylight saving spans New Year. It is in effect after
                        // this year's start or before this year's end.
                        return (dstKey >= (daylightTime.Start) || stdKey < (daylightTime.End));
                    }
                }
                // No daylight rule for the relevant year means standard time.
                return false;
            }
        }

#region Local methods
        /// <summary>
        /// Resolves a recurring rule ("the wDay-th wDayOfWeek of the month", with 0 meaning Sunday)
        /// to a date. A wDay of 5 means the last occurrence.
        /// </summary>
        static DateTime CreateDate(int wYear, int wMonth, int wDay, int wDayOfWeek, int wHour, int wMinute, int wSecond, int wMilliseconds)
        {
            if (wDay < 1 || wDay > 5)
            {
                throw new ArgumentOutOfRangeException("wDat", wDay, "The value is out of acceptable range (1 to 5).");
            }
            if (wDayOfWeek < 0 || wDayOfWeek > 6)
            {
                throw new ArgumentOutOfRangeException("wDayOfWeek", wDayOfWeek, "The value is out of acceptable range (0 to 6).");
            }

            // dDayOfWeek is the weekday of the 1st of the month, with 0 for Sunday. It uses the
            // same numbering as wDayOfWeek, so the two can be compared directly.
            int days = DateTime.DaysInMonth(wYear, wMonth), dDayOfWeek = (int)new DateTime(wYear, wMonth, 1).DayOfWeek;
            int i = 1; int d = 1;

            // Moves d from the 1st to the first day that has the wanted weekday. For example, a
            // month starting on Wednesday (3) with Sunday (0) wanted gives d = 1 + 7 - 3 = 5.
            if (dDayOfWeek != wDayOfWeek)
            {
                if (wDayOfWeek == 0)
                {
                    d += 7 - dDayOfWeek;
                }
                else if (wDayOfWeek > dDayOfWeek)
                {
                    d += wDayOfWeek - dDayOfWeek;
                }
                else if (wDayOfWeek < dDayOfWeek)
                {
                    d += 7 - dDayOfWeek + wDayOfWeek;
                }
            }
            // Steps forward a week at a time, stopping before the month ends. For example, October
            // 2010 starts on Friday, so the first Sunday is the 3rd, and wDay 5 steps 3, 10, 17,
            // 24, 31 and yields the 31st, the last Sunday. In a month with only four of that
            // weekday, wDay 5 stops on the fourth.
            while (i < wDay && d <= days - 7)
            {
                d += 7; i++;
            }
            return new DateTime(wYear, wMonth, d, wHour, wMinute, wSecond, wMilliseconds, DateTimeKind.Local);
        }

        /// <summary>
        /// A daylight month of 0 means no daylight rule and gives DateTime.MinValue. A Year of 0
        /// marks a recurring rule resolved for the requested year. A nonzero Year gives a fixed
        /// date, and Day is then the day of the month.
        /// </summary>
        static DateTime GetStartDate(Win32Kernel.TimeZoneInformation tzi, int year)
        {
            if (tzi.daylightDate.Month != 0)
            {
                if (tzi.daylightDate.Year == 0)
                {
                    return CreateDate(year, tzi.daylightDate.Month, tzi.daylightDate.Day, tzi.daylightDate.DayOfWeek, tzi.daylightDate.Hour, tzi.daylightDate.Minute, tzi.daylightDate.Second, tzi.daylightDate.Milliseconds);
                }
                else
                {
                    // A fixed date keeps its own year, whatever year was requested.
                    return new DateTime(tzi.daylightDate.Year, tzi.daylightDate.Month, tzi.daylightDate.Day, tzi.daylightDate.Hour, tzi.daylightDate.Minute, tzi.daylightDate.Second, tzi.daylightDate.Milliseconds, DateTimeKind.Local);
                }
            }
            else
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Same scheme as GetStartDate for the return to standard time.
        /// </summary>
        static DateTime GetEndDate(Win32Kernel.TimeZoneInformation tzi, int year)
        {
            if (tzi.standardDate.Month != 0)
            {
                if (tzi.standardDate.Year == 0)
                {
                    return CreateDate(year, tzi.standardDate.Month, tzi.standardDate.Day, tzi.standardDate.DayOfWeek, tzi.standardDate.Hour, tzi.standardDate.Minute, tzi.standardDate.Second, tzi.standardDate.Milliseconds);
                }
                else
                {
                    return new DateTime(tzi.standardDate.Year, tzi.standardDate.Month, tzi.standardDate.Day, tzi.standardDate.Hour, tzi.standardDate.Minute, tzi.standardDate.Second, tzi.standardDate.Milliseconds, DateTimeKind.Local);
                }
            }
            else
            {
                // With no standard-time month, the end is DateTime.MaxValue rather than MinValue.
                return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Rereads the zone's data by _id. It overwrites the display name, the names and the
        /// record.
        /// </summary>
        public void Refresh()
        {
            SetValues();
        }

        /// <summary>
        /// Loads the zone's Display, Dlt, Std and Tzi values from its registry subkey. When the
        /// registry root is missing, it loads from the system database instead.
        /// </summary>
        private void SetValues()
        {
            Microsoft.Win32.RegistryKey timeZonesKey = null, zoneKey = null;
            try
            {
                timeZonesKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones", false);
                if (timeZonesKey != null)
                {
                    zoneKey = timeZonesKey.OpenSubKey(_id, false);
                    if (zoneKey != null)
                    {
                        // Convert.ToString turns a missing value into an empty string rather than
                        // null.
                        _displayName = Convert.ToString(zoneKey.GetValue("Display"));

                        _tzi.daylightName = Convert.ToString(zoneKey.GetValue("Dlt"));
                        _tzi.standardName = Convert.ToString(zoneKey.GetValue("Std"));
                        _tzi.SetBytes((byte[])zoneKey.GetValue("Tzi"));
                    }
                    else
                    {
                        // The registry root exists but has no subkey for this id.
                        throw new Exception("Unknown time zone.");
                    }
                }
                else
                {
                    SetValuesFromSystemTimeZone();
                }
            }
            finally
            {
                if (zoneKey != null)
                {
                    zoneKey.Close();
                    zoneKey = null;
                }
                if (timeZonesKey != null)
                {
                    timeZonesKey.Close();
                    timeZonesKey = null;
                }
            }
        }

        /// <summary>
        /// The zone of the system's own time zone database of the same name, or null.
        /// </summary>
        static TimeZoneInfo FindSystemTimeZone(string id)
        {
            // Other exceptions from the lookup pass through to the caller.
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(id);
            }
            catch (TimeZoneNotFoundException)
            {
                return null;
            }
            catch (InvalidTimeZoneException)
            {
                return null;
            }
        }

        /// <summary>
        /// The zone's data as the registry would hold it, from the system's own time zone database: its bias and, when
        /// it has daylight saving this year, the rule of its start and end (month, week, day of the week and time).
        /// Throws when the system does not know the zone either.
        /// </summary>
        void SetValuesFromSystemTimeZone()
        {
            // _id is used as the system time zone id, which works where that database uses the
            // same names as the registry.
            TimeZoneInfo zone = FindSystemTimeZone(_id);
            if (zone == null)
            {
                throw new KeyNotFoundException("Cannot find the windows registry key (Time Zone).");
            }

            _displayName = zone.DisplayName;
            _tzi.standardName = zone.StandardName;
            _tzi.daylightName = zone.DaylightName;
            // The bias follows the registry's sign: UTC minus local, in minutes. For example, a
            // base offset of +05:30 gives -330.
            _tzi.bias = -(int)zone.BaseUtcOffset.TotalMinutes;
            _tzi.standardBias = 0;
            _tzi.daylightBias = 0;
            // Both dates start out blank, with month 0, so a zone without daylight saving this
            // year ends up with no daylight rule.
            _tzi.standardDate = new Win32Kernel.SystemTime();
            _tzi.daylightDate = new Win32Kernel.SystemTime();
            // Every rule covering the current year with a nonzero delta is applied in turn, so the
            // last such rule wins.
            foreach (TimeZoneInfo.AdjustmentRule rule in zone.GetAdjustmentRules())
            {
                if (rule.DateStart.Year <= DateTime.Today.Year && rule.DateEnd.Year >= DateTime.Today.Year && rule.DaylightDelta != TimeSpan.Zero)
                {
                    // A delta of 1 hour becomes a daylightBias of -60, matching the registry's
                    // sign.
                    _tzi.daylightBias = -(int)rule.DaylightDelta.TotalMinutes;
                    _tzi.daylightDate = ToSystemTime(rule.DaylightTransitionStart);
                    _tzi.standardDate = ToSystemTime(rule.DaylightTransitionEnd);
                }
            }
        }

        /// <summary>
        /// Converts a TimeZoneInfo transition to the record's date layout. Year stays 0, so
        /// GetStartDate and GetEndDate treat the result as recurring.
        /// </summary>
        static Win32Kernel.SystemTime ToSystemTime(TimeZoneInfo.TransitionTime transition)
        {
            Win32Kernel.SystemTime time = new Win32Kernel.SystemTime();
            time.Month = (ushort)transition.Month;
            // Fixed-date rules put the day of the month in Day. Floating rules put the week number
            // there (1 to 5, where 5 is the last).
            time.Day = (ushort)(transition.IsFixedDateRule ? transition.Day : transition.Week);
            time.DayOfWeek = (ushort)transition.DayOfWeek;
            time.Hour = (ushort)transition.TimeOfDay.Hour;
            time.Minute = (ushort)transition.TimeOfDay.Minute;
            return time;
        }

        /// <summary>
        /// Finds the mapped registry subkey whose Std value matches standardName and fills every
        /// field from it. It works only when the registry key exists.
        /// </summary>
        private void SetValues(string standardName)
        {
            if (!string.IsNullOrEmpty(standardName))
            {
                Microsoft.Win32.RegistryKey timeZonesKey = null, zoneKey = null;
                try
                {
                    timeZonesKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones", false);
                    if (timeZonesKey != null)
                    {
                        TimeZoneTypeEnum timeZoneType; string value;
                        // Only subkeys present in TimeZoneMap are considered, so the first
                        // matching subkey in registry enumeration order wins.
                        foreach (string keyName in timeZonesKey.GetSubKeyNames())
                        {
                            // Whether the enumeration map contains included all of the built-in time zones.
                            if (TimeZoneMap.TryGetValue(keyName, out timeZoneType))
                            {
                                zoneKey = timeZonesKey.OpenSubKey(keyName, false);
                                if (zoneKey != null)
                                {
                                    // Subkeys without a Std value are skipped. The match uses
                                    // Functions.StringCompareIgnoreCase.
                                    if ((value = (string)zoneKey.GetValue("Std")) != null && Functions.StringCompareIgnoreCase(value, standardName))
                                    {
                                        _id = keyName;
                                        _timeZoneType = timeZoneType;

                                        _displayName = (string)zoneKey.GetValue("Display");

                                        _tzi.daylightName = (string)zoneKey.GetValue("Dlt");
                                        _tzi.standardName = (string)zoneKey.GetValue("Std");
                                        _tzi.SetBytes((byte[])zoneKey.GetValue("Tzi"));
                                        // The matched subkey is still open here. The finally block
                                        // below closes it.
                                        return;
                                    }
                                    // Each non-matching subkey is closed and cleared so that the
                                    // next iteration, and the finally block, see no stale key.
                                    zoneKey.Close();
                                    zoneKey = null;
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new KeyNotFoundException("Cannot find the windows registry key (Time Zone).");
                    }
                }
                finally
                {
                    if (zoneKey != null)
                    {
                        zoneKey.Close();
                        zoneKey = null;
                    }
                    if (timeZonesKey != null)
                    {
                        timeZonesKey.Close();
                        timeZonesKey = null;
                    }
                }
                // Reached only when the search finished without a match.
                throw new ArgumentException("Unknown time zone.", "standardName=\"" + standardName + "\"");
            }
            else
            {
                throw new ArgumentNullException("standardName", "Value cannot be null or empty.");
            }
        }
#endregion

        /// <summary>
        /// Returns DisplayName, which also triggers a Refresh.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }

        public override bool Equals(object obj)
        {
            TimeZoneEx o = obj as TimeZoneEx;
            // Compares the stored display name, id and record directly, without Refresh. The zone
            // type is not compared.
            return o != null && _displayName == o._displayName && _id == o._id && _tzi.Equals(o._tzi);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Orders zones by descending bias, so western zones come first. For example, bias 480
        /// (UTC-08:00) sorts before bias -60 (UTC+01:00). Zones with equal bias are ordered by
        /// display name using invariant culture.
        /// </summary>
        public int Compare(TimeZoneEx x, TimeZoneEx y)
        {
            if (x._tzi.bias == y._tzi.bias)
            {
                return string.Compare(x._displayName, y._displayName, StringComparison.InvariantCulture);
            }
            else
            {
                if (x._tzi.bias > y._tzi.bias)
                {
                    return -1;
                }
                else if (x._tzi.bias < y._tzi.bias)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

    }

}
