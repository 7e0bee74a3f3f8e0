/*
 * Describes one statistics graph request and supplies the keys used to cache it. On top of
 * GraphContextBase's dates and presentation settings it adds user, filter, policy, graph type,
 * data type, mail direction and ratio. Create reads these from the request query string and
 * UrlParameters writes them back, with both sides treating a missing parameter as the same
 * default. CacheID groups requests by data scope, ETag also covers presentation, and Select picks
 * the statistics rows for one slot of the graph.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Caching;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Enterprise.Data.Statistics.Visualization
{
	public sealed class GraphCacheEntry : GraphContextBase, ICloneable<GraphCacheEntry>
	{
		#region "Constants"

		private const string PARAM_FILTERGUID = "fid";
		private const string PARAM_SHOWRATIO = "sr";
		private const string PARAM_UNIQUEUSERID = "uid";
		private const string PARAM_POLICYGUID = "pid";
		private const string PARAM_MAILDIRECTION = "md";

		#endregion

		#region "Properties"

		public Guid UniqueUserID = Guid.Empty;
		public Guid FilterGUID = Guid.Empty;
		public Guid PolicyGUID = Guid.Empty;
		public GraphTypeEnum GraphType = GraphTypeEnum.Area;
		public StatisticsDataTypeEnum StatisticsDataType = StatisticsDataTypeEnum.All;
		public MailDirectionEnum MailDirection = MailDirectionEnum.Incoming;
		public bool ShowRatio = false;

		#endregion

		#region "ICloneable<GraphCacheEntry> Members"

		/// <summary>
		/// Copies every public setting through the private constructor. The base's cached adjusted
		/// dates and 24-hour flag are not copied, so the clone recomputes them from its own dates
		/// on first use.
		/// </summary>
		public GraphCacheEntry Clone()
		{
			return new GraphCacheEntry
				   {
						StartDate = StartDate,
						SecondDateHourOffset = SecondDateHourOffset,
						EndDate = EndDate,
						UniqueUserID = UniqueUserID,
						UsergroupID = UsergroupID,
						FilterGUID = FilterGUID,
						PolicyGUID = PolicyGUID,
						TimeZone = TimeZone,
						Title = Title,
						Width = Width,
						Height = Height,
						ShowXAxis = ShowXAxis,
						ShowYAxis = ShowYAxis,
						ShowLegends = ShowLegends,
						ShowTitle = ShowTitle,
						GraphDimensions = GraphDimensions,
						LanguageID = LanguageID,
						GraphType = GraphType,
						StatisticsDataType = StatisticsDataType,
						MailDirection = MailDirection,
						ShowRatio = ShowRatio,
						ShowValues = ShowValues,
						ShowMarkers = ShowMarkers,
						ShowBackground = ShowBackground
				   };
		}

		#endregion

		#region "Constructors"

		/// <summary>
		/// Cloning constructor
		/// </summary>
		private GraphCacheEntry()
		{
		}

		public GraphCacheEntry(Guid usergroupID)
		{
			UsergroupID = usergroupID;
		}

		#endregion

		/// <summary>
		/// Returns the rows for one slot starting at startTime, an hour long in a 24-hour view and
		/// a day long otherwise. For a non-global usergroup, rows are narrowed to that group and,
		/// when FilterGUID is set, also to that filter. For the global usergroup, rows are narrowed
		/// only to the filter when one is set; otherwise all rows in the slot are returned.
		/// </summary>
		internal System.Collections.Generic.IEnumerable<PeriodStatistics> Select(DateTime startTime, PeriodStatisticsList stats)
		{
			DateTime endTime = Is24HourView ? startTime.AddHours(1) : startTime.AddDays(1);

			if (UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
			{
				if (FilterGUID != Guid.Empty)
				{
					return stats.Select(startTime, endTime, FilterGUID, UsergroupID);
				}
				else
				{
					return stats.SelectUsergroupEntries(startTime, endTime, UsergroupID);
				}
			}
			else
			{
				if (FilterGUID != Guid.Empty)
				{
					return stats.SelectFilterEntries(startTime, endTime, FilterGUID);
					
				}
				else
				{
					return stats.Select(startTime, endTime);
				}
			}
		}

		#region "Static methods"

		/// <summary>
		/// A DateTime.MinValue start becomes long.MinValue and a DateTime.MinValue end becomes
		/// long.MaxValue, the same markers UrlParameters writes, so an open range gets a fixed ID.
		/// Mail direction goes in as a byte and the time zone as its int type.
		/// </summary>
		public static string CreateCacheID(DateTime startDate, DateTime endDate, int secondDateHourOffset, Guid usergroupID, Guid policyGUID, Guid uniqueUserID, MailDirectionEnum mailDiretion, TimeZoneEx timeZone)
		{
			long start = startDate == DateTime.MinValue ? long.MinValue : Conversion.ToFileTimeUtc(startDate);
			long end = endDate == DateTime.MinValue ? long.MaxValue : Conversion.ToFileTimeUtc(endDate);

			return "STATGRAPH=1" +
					"&s=" + start+
					"&e=" + end+
					"&sho=" + secondDateHourOffset +
					"&u=" + usergroupID +
					"&uid=" + uniqueUserID +
					"&pid=" + policyGUID +
					"&md=" + (byte)mailDiretion +
					"&tz=" + (int)timeZone.TimeZoneType;
		}

		#endregion

		#region "Properties"

		public string CacheID
		{
			get
			{
				// The offset is passed as int.MinValue, so this ID is the same whatever
				// SecondDateHourOffset is; the offset shows only in CacheIDOther's dates.
				return CreateCacheID(StartDate, EndDate, int.MinValue, UsergroupID, PolicyGUID, UniqueUserID, MailDirection, TimeZone);
			}
		}

		public string CacheIDOther
		{
			get
			{
				// Keys the comparison period by moving both dates back by SecondDateHourOffset
				// hours; for example, an offset of 24 gives the same range one day earlier.
				return CreateCacheID(StartDate.AddHours(SecondDateHourOffset * -1), EndDate.AddHours(SecondDateHourOffset * -1), int.MinValue, UsergroupID, PolicyGUID, UniqueUserID, MailDirection, TimeZone);
			}
		}

		/// <summary>
		/// Packs CacheID plus every presentation setting into bytes, Base64-encodes them and wraps
		/// the result in double quotes, as HTTP entity tags are written. Title and the two GUIDs
		/// are written only when set. Two requests that differ only in a setting left out here get
		/// the same tag.
		/// </summary>
		public string ETag
		{
			get
			{
				using (MemoryStream ms = new MemoryStream())
				{
					using (BinaryWriter bw = new BinaryWriter(ms))
					{
						bw.Write(CacheID);
						bw.Write(LanguageID);
						if (!string.IsNullOrEmpty(Title))
						{
							bw.Write(Title);
						}
						bw.Write(Width);
						bw.Write(Height);
						bw.Write(ShowXAxis ? (byte)1 : (byte)0);
						bw.Write(ShowYAxis ? (byte)1 : (byte)0);
						bw.Write(ShowLegends ? (byte)1 : (byte)0);
						bw.Write(ShowTitle ? (byte)1 : (byte)0);
						bw.Write(ShowRatio ? (byte)1 : (byte)0);
						bw.Write(ShowValues ? (byte)1 : (byte)0);
						bw.Write(ShowMarkers ? (byte)1 : (byte)0);
						bw.Write(ShowBackground ? (byte)1 : (byte)0);
						bw.Write((int)GraphType);
						bw.Write((int)GraphDimensions);
						bw.Write(SecondDateHourOffset);
						if (FilterGUID != Guid.Empty)
						{
							bw.Write(FilterGUID.ToByteArray());
						}
						if (PolicyGUID != Guid.Empty)
						{
							bw.Write(PolicyGUID.ToByteArray());
						}
						bw.Write((int)StatisticsDataType);
						bw.Write((int)TimeZone.TimeZoneType);

						bw.Flush();

						return "\"" + Convert.ToBase64String(ms.ToArray()) + "\"";
					}
				}
			}
		}

		public override string UrlParameters
		{
			get
			{
				StringBuilder urlParameters = new StringBuilder(256);

				urlParameters.Append(base.UrlParameters);

				if (UniqueUserID != Guid.Empty)
				{
					urlParameters.Append("&").Append(PARAM_UNIQUEUSERID).Append("=").Append(UniqueUserID);
				}
				if (PolicyGUID != Guid.Empty)
				{
					urlParameters.Append("&").Append(PARAM_POLICYGUID).Append("=").Append(PolicyGUID);
				}
				// The default for ShowRatio depends on the graph type: true for Area and false
				// otherwise, as Create reads it. It is therefore written only when it differs:
				// Area with ShowRatio false gives "sr=0", and Column with ShowRatio true gives
				// "sr=1".
				if (ShowRatio != (GraphType == GraphTypeEnum.Area))
				{
					urlParameters.Append("&").Append(PARAM_SHOWRATIO).Append("=").Append(ShowRatio ? "1" : "0");
				}
				if (GraphType != GraphTypeEnum.Area)
				{
					urlParameters.Append("&").Append(PARAM_GRAPHTYPE).Append("=").Append((int)GraphType);
				}
				if (StatisticsDataType != StatisticsDataTypeEnum.All)
				{
					urlParameters.Append("&").Append(PARAM_STATISTICSDATATYPE).Append("=").Append((int)StatisticsDataType);
				}
				if (FilterGUID != Guid.Empty)
				{
					urlParameters.Append("&").Append(PARAM_FILTERGUID).Append("=").Append(FilterGUID);
				}

				if (MailDirection != MailDirectionEnum.Incoming)
				{
					urlParameters.Append("&").Append(PARAM_MAILDIRECTION).Append("=").Append((int)MailDirection);
				}

				return urlParameters.ToString();
			}
		}

		#endregion

		#region "Creation & Serialization"

		#region "Create methods"

		/// <summary>
		/// Creates cacheEntry from query string
		/// </summary>
		/// <param name="context">HttpContext with the request</param>
		/// <returns>Initialized cache entry</returns>
		public static GraphCacheEntry Create(HttpContext context)
		{
			// The private constructor leaves UsergroupID empty; the base Create fills it from the
			// "u" parameter, along with the dates and presentation settings.
			GraphCacheEntry graphCacheEntry = new GraphCacheEntry();
			// Date
			NameValueCollection queryString = context.Request.QueryString;
			Create(queryString, graphCacheEntry);
			// Details
			graphCacheEntry.UniqueUserID = String.IsNullOrEmpty(queryString[PARAM_UNIQUEUSERID]) ? Guid.Empty : new Guid(queryString[PARAM_UNIQUEUSERID]);
			// As in the line above, a malformed GUID or number in the query string throws rather
			// than falling back to the default.
			graphCacheEntry.PolicyGUID = String.IsNullOrEmpty(queryString[PARAM_POLICYGUID]) ? Guid.Empty : new Guid(queryString[PARAM_POLICYGUID]);
			graphCacheEntry.GraphType = (GraphTypeEnum)(string.IsNullOrEmpty(queryString[PARAM_GRAPHTYPE]) ? (int)GraphTypeEnum.Area : Convert.ToInt32(queryString[PARAM_GRAPHTYPE]));
			graphCacheEntry.StatisticsDataType = (StatisticsDataTypeEnum)(string.IsNullOrEmpty(queryString[PARAM_STATISTICSDATATYPE]) ? (int)StatisticsDataTypeEnum.All : Convert.ToInt32(queryString[PARAM_STATISTICSDATATYPE]));
			graphCacheEntry.FilterGUID = String.IsNullOrEmpty(queryString[PARAM_FILTERGUID]) ? Guid.Empty : new Guid(queryString[PARAM_FILTERGUID]);
			// The parsed value is narrowed to a byte before the cast to MailDirectionEnum.
			graphCacheEntry.MailDirection = (MailDirectionEnum)(byte)(string.IsNullOrEmpty(queryString[PARAM_MAILDIRECTION]) ? (int)MailDirectionEnum.Incoming : Convert.ToInt32(queryString[PARAM_MAILDIRECTION]));
			// Must follow the GraphType line, because a missing "sr" takes its default from the
			// parsed graph type.
			graphCacheEntry.ShowRatio = string.IsNullOrEmpty(queryString[PARAM_SHOWRATIO]) ? graphCacheEntry.GraphType == GraphTypeEnum.Area : queryString[PARAM_SHOWRATIO] == "1";

			return graphCacheEntry;
		}

		#endregion

		#endregion
	}
}
