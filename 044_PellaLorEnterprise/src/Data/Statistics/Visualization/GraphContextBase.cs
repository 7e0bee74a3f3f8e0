/*
 * Holds the settings shared by every statistics graph: the date range, an optional second-period
 * offset, time zone, usergroup, and presentation options such as size, axes, legends and 3D. The
 * fields travel in two forms: binary through SerializeObjectData and DeserializeObjectData, and a
 * compact query string built by UrlParameters and read back by Create. The time-zone-adjusted
 * dates and the 24-hour flag are worked out on first read and kept. Defaults are repeated in the
 * field initializers, UrlParameters and Create, and must stay equal, since the URL leaves out any
 * value at its default.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using System.Runtime.Serialization;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Web.Controls;

namespace PellaLor.Enterprise.Data.Statistics.Visualization
{
	public class GraphContextBase : FastSerializableObject
	{
		#region "Constants"

		/// <summary>
		/// Short query-string keys; GraphCacheEntry adds its own keys and reuses PARAM_GRAPHTYPE
		/// and PARAM_STATISTICSDATATYPE.
		/// </summary>
		protected const int DEFAULT_SECONDDATEHOUROFFSET = 0;
		protected const string PARAM_STARTDATE = "s";
		protected const string PARAM_ENDDATE = "e";
		protected const string PARAM_SECONDDATEOFFSET = "sho";
		protected const string PARAM_TIMEZONE = "tz";
		protected const string PARAM_TITLE = "t";
		protected const string PARAM_WIDTH = "w";
		protected const string PARAM_HEIGHT = "h";
		protected const string PARAM_SHOWXAXIS = "x";
		protected const string PARAM_SHOWYAXIS = "y";
		protected const string PARAM_SHOWLEGENDS = "l";
		protected const string PARAM_SHOWTITLE = "st";
		protected const string PARAM_LANGUAGEID = "lid";
		protected const string PARAM_GRAPHTYPE = "grt";
		protected const string PARAM_GRAPHDIMENSIONS = "gd";
		protected const string PARAM_SHOWVALUES = "sv";
		protected const string PARAM_SHOW_MARKERS = "sm";
		protected const string PARAM_SHOW_BACKGROUND = "sb";
		protected const string PARAM_USERGROUPID = "u";
		protected const string PARAM_STATISTICSDATATYPE = "sdt";

		#endregion

		#region "Properties"

		/// <summary>
		/// DateTime.MinValue means no start or end; UrlParameters turns these into long.MinValue
		/// and long.MaxValue.
		/// </summary>
		public DateTime StartDate = DateTime.MinValue;
		public DateTime EndDate = DateTime.MinValue;
		public int SecondDateHourOffset = DEFAULT_SECONDDATEHOUROFFSET;
		public TimeZoneEx TimeZone;
		public Guid UsergroupID = Guid.Empty;
		public string Title = null;
		public int Width = 450;
		public int Height = 300;
		public bool ShowXAxis = true;
		public bool ShowYAxis = true;
		public bool ShowLegends = true;
		public bool ShowTitle = true;
		public GraphDimensionsEnum GraphDimensions = GraphDimensionsEnum.TwoD;
		public int LanguageID = int.MinValue;
		public bool ShowValues = true;
		public bool ShowMarkers = false;
		public bool ShowBackground = true;

		#endregion

		#region "Private fields"

		/// <summary>
		/// DateTime.MinValue here means not yet computed; see the Adjusted properties.
		/// </summary>
		private DateTime _adjustedStartDate = DateTime.MinValue;
		private DateTime _adjustedEndDate = DateTime.MinValue;
		// This is not serialized, it's volatile and only used internally
		private TriState _is24hourView = TriState.Unset;

		#endregion

		#region "Constructors"

		protected GraphContextBase()
		{
		}

		protected GraphContextBase(SerializationReader reader)
			: base(reader)
		{
		}

		protected GraphContextBase(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		/// <summary>
		/// Field order is the wire format and must match DeserializeObjectData exactly. TimeZone
		/// must be set, because its type is read here. The adjusted dates and the 24-hour flag are
		/// left out and rebuilt after reading.
		/// </summary>
		public override void SerializeObjectData(SerializationWriter writer)
		{
			// Date
			writer.Write(StartDate);
			writer.Write(EndDate);
			writer.Write(UsergroupID);
			writer.Write(SecondDateHourOffset);
			writer.Write((int)TimeZone.TimeZoneType);
			// Presentation
			writer.Write(Title);
			writer.Write(Width);
			writer.Write(Height);
			writer.Write(ShowXAxis);
			writer.Write(ShowYAxis);
			writer.Write(ShowLegends);
			writer.Write(ShowTitle);
			writer.Write((int)GraphDimensions);
			// Other
			writer.Write(LanguageID);
			writer.Write(ShowValues);
			writer.Write(ShowMarkers);
			writer.Write(ShowBackground);
		}

		public override void DeserializeObjectData(SerializationReader reader)
		{
			// Date
			StartDate = reader.ReadDateTime();
			EndDate = reader.ReadDateTime();
			UsergroupID = reader.ReadGuid();
			SecondDateHourOffset = reader.ReadInt32();
			// The time zone is rebuilt from its stored type number rather than stored as an
			// object.
			TimeZone = TimeZoneEx.GetTimeZoneEx((TimeZoneTypeEnum)reader.ReadInt32());
			// Presentation
			Title = reader.ReadString();
			Width = reader.ReadInt32();
			Height = reader.ReadInt32();
			ShowXAxis = reader.ReadBoolean();
			ShowYAxis = reader.ReadBoolean();
			ShowLegends = reader.ReadBoolean();
			ShowTitle = reader.ReadBoolean();
			GraphDimensions = (GraphDimensionsEnum)reader.ReadInt32();
			// Other
			LanguageID = reader.ReadInt32();
			ShowValues = reader.ReadBoolean();
			ShowMarkers = reader.ReadBoolean();
			ShowBackground = reader.ReadBoolean();
		}

		/// <summary>
		/// True when a comparison period is set, that is, when the offset is non-zero.
		/// </summary>
		public bool HasSecondDate
		{
			get
			{
				return SecondDateHourOffset != 0;
			}
		}

		/// <summary>
		/// Shifts StartDate by the time zone's CurrentMachineTimeOffset on first read and keeps the
		/// result, so changes to StartDate or TimeZone after that first read are not reflected. If
		/// the shifted value is itself DateTime.MinValue, it is recomputed on every read.
		/// </summary>
		public DateTime AdjustedStartDate
		{
			get
			{
				if (_adjustedStartDate == DateTime.MinValue)
				{
					_adjustedStartDate = StartDate.Add(TimeZone.CurrentMachineTimeOffset);
				}

				return _adjustedStartDate;
			}
		}

		public DateTime AdjustedEndDate
		{
			get
			{
				if (_adjustedEndDate == DateTime.MinValue)
				{
					_adjustedEndDate = EndDate.Add(TimeZone.CurrentMachineTimeOffset);
				}

				return _adjustedEndDate;
			}
		}

		/// <summary>
		/// True only when EndDate is exactly 23 hours after StartDate, so the range covers 24
		/// hourly slots. For example, 00:00 to 23:00 is a 24-hour view, but 00:00 to the next day's
		/// 00:00 is not. The result is worked out once and kept in the tri-state field.
		/// </summary>
		public bool Is24HourView
		{
			get
			{
				if (_is24hourView == TriState.Unset)
				{
					_is24hourView = StartDate.AddHours(23) == EndDate ? TriState.True : TriState.False;
				}

				return _is24hourView == TriState.True;
			}
		}

		/// <summary>
		/// Always writes start and end, as file-time numbers in the invariant culture, then writes
		/// each other setting only when it differs from its default, which keeps URLs short.
		/// Booleans that default to true are written only as "0", and ShowMarkers only as "1";
		/// Create reads a missing key back as that default.
		/// </summary>
		public virtual string UrlParameters
		{
			get
			{
				// Optimized for tiny URL
				long start = StartDate == DateTime.MinValue ? long.MinValue : Conversion.ToFileTimeUtc(StartDate);
				long end = EndDate == DateTime.MinValue ? long.MaxValue : Conversion.ToFileTimeUtc(EndDate);

				StringBuilder urlParameters = new StringBuilder(256);

				urlParameters.Append(PARAM_STARTDATE).Append("=").Append(start.ToString(CultureInfo.InvariantCulture));
				urlParameters.Append("&").Append(PARAM_ENDDATE).Append("=").Append(end.ToString(CultureInfo.InvariantCulture));

				if (UsergroupID != Guid.Empty)
				{
					urlParameters.Append("&").Append(PARAM_USERGROUPID).Append("=").Append(UsergroupID);
				}

				if (SecondDateHourOffset != DEFAULT_SECONDDATEHOUROFFSET)
				{
					urlParameters.Append("&").Append(PARAM_SECONDDATEOFFSET).Append("=").Append(SecondDateHourOffset);
				}
				if (TimeZone != null)
				{
					urlParameters.Append("&").Append(PARAM_TIMEZONE).Append("=").Append((int)TimeZone.TimeZoneType);
				}

				if (!string.IsNullOrEmpty(Title))
				{
					urlParameters.Append("&").Append(PARAM_TITLE).Append("=").Append(Functions.UrlEncode(Title));
				}

				if (Width != 450)
				{
					urlParameters.Append("&").Append(PARAM_WIDTH).Append("=").Append(Width);
				}
				if (Height != 300)
				{
					urlParameters.Append("&").Append(PARAM_HEIGHT).Append("=").Append(Height);
				}

				if (!ShowXAxis)
				{
					urlParameters.Append("&").Append(PARAM_SHOWXAXIS).Append("=").Append(ShowXAxis ? "1" : "0");
				}
				if (!ShowYAxis)
				{
					urlParameters.Append("&").Append(PARAM_SHOWYAXIS).Append("=").Append(ShowYAxis ? "1" : "0");
				}
				if (!ShowLegends)
				{
					urlParameters.Append("&").Append(PARAM_SHOWLEGENDS).Append("=").Append(ShowLegends ? "1" : "0");
				}
				if (!ShowTitle)
				{
					urlParameters.Append("&").Append(PARAM_SHOWTITLE).Append("=").Append(ShowTitle ? "1" : "0");
				}

				if (LanguageID != int.MinValue)
				{
					urlParameters.Append("&").Append(PARAM_LANGUAGEID).Append("=").Append(LanguageID);
				}

				if (!ShowValues)
				{
					urlParameters.Append("&").Append(PARAM_SHOWVALUES).Append("=").Append(ShowValues ? "1" : "0");
				}

				if (GraphDimensions != GraphDimensionsEnum.TwoD)
				{
					urlParameters.Append("&").Append(PARAM_GRAPHDIMENSIONS).Append("=").Append((int)GraphDimensions);
				}

				if (ShowMarkers)
				{
					urlParameters.Append("&").Append(PARAM_SHOW_MARKERS).Append("=").Append(ShowMarkers ? "1" : "0");
				}

				if (!ShowBackground)
				{
					urlParameters.Append("&").Append(PARAM_SHOW_BACKGROUND).Append("=").Append(ShowBackground ? "1" : "0");
				}

				return urlParameters.ToString();
			}
		}

		/// <summary>
		/// Reverses UrlParameters. A start of long.MinValue gives DateTime.MinValue, but an end of
		/// long.MaxValue gives DateTime.MaxValue, not the MinValue the end field started from.
		/// Missing numbers and flags fall back to the same defaults UrlParameters leaves out, while
		/// malformed numbers or GUIDs throw.
		/// </summary>
		protected static void Create(NameValueCollection queryString, GraphContextBase graphContext)
		{
			// Date
			long start = Convert.ToInt64(queryString[PARAM_STARTDATE]);
			long end = Convert.ToInt64(queryString[PARAM_ENDDATE]);

			graphContext.StartDate = start == long.MinValue ? DateTime.MinValue : Conversion.FromFileTimeUtc(start);
			graphContext.EndDate = end == long.MaxValue ? DateTime.MaxValue : Conversion.FromFileTimeUtc(end);
			graphContext.UsergroupID = String.IsNullOrEmpty(queryString[PARAM_USERGROUPID]) ? Guid.Empty : new Guid(queryString[PARAM_USERGROUPID]);
			// Without a "tz" key, the current time zone is used.
			graphContext.TimeZone = String.IsNullOrEmpty(queryString[PARAM_TIMEZONE]) ? TimeZoneEx.CurrentTimeZone : TimeZoneEx.GetTimeZoneEx((TimeZoneTypeEnum)Convert.ToInt32(queryString[PARAM_TIMEZONE]));
			// Presentation
			graphContext.Title = queryString[PARAM_TITLE] == null ? null : Functions.UrlDecode(queryString[PARAM_TITLE]);
			graphContext.Width = string.IsNullOrEmpty(queryString[PARAM_WIDTH]) ? 450 : Convert.ToInt32(queryString[PARAM_WIDTH]);
			graphContext.Height = string.IsNullOrEmpty(queryString[PARAM_HEIGHT]) ? 300 : Convert.ToInt32(queryString[PARAM_HEIGHT]);
			// If the parameters are missing assume the default (true) otherwise compare with '1'
			graphContext.ShowXAxis = string.IsNullOrEmpty(queryString[PARAM_SHOWXAXIS]) || queryString[PARAM_SHOWXAXIS] == "1";
			graphContext.ShowYAxis = string.IsNullOrEmpty(queryString[PARAM_SHOWYAXIS]) || queryString[PARAM_SHOWYAXIS] == "1";
			graphContext.ShowLegends = string.IsNullOrEmpty(queryString[PARAM_SHOWLEGENDS]) || queryString[PARAM_SHOWLEGENDS] == "1";
			graphContext.ShowTitle = string.IsNullOrEmpty(queryString[PARAM_SHOWTITLE]) || queryString[PARAM_SHOWTITLE] == "1";
			// Needs UsergroupID already parsed above, because a missing "lid" is resolved from the
			// current HTTP context for that usergroup.
			graphContext.LanguageID = string.IsNullOrEmpty(queryString[PARAM_LANGUAGEID]) ? ASPNetHelper.GetCurrentLanguage(System.Web.HttpContext.Current, graphContext.UsergroupID) : Convert.ToInt32(queryString[PARAM_LANGUAGEID]);
			graphContext.GraphDimensions = (GraphDimensionsEnum)(string.IsNullOrEmpty(queryString[PARAM_GRAPHDIMENSIONS]) ? (int)GraphDimensionsEnum.TwoD : Convert.ToInt32(queryString[PARAM_GRAPHDIMENSIONS]));
			graphContext.ShowValues = string.IsNullOrEmpty(queryString[PARAM_SHOWVALUES]) || queryString[PARAM_SHOWVALUES] == "1";
			// The one flag that defaults to false: only "1" turns markers on.
			graphContext.ShowMarkers = !string.IsNullOrEmpty(queryString[PARAM_SHOW_MARKERS]) && queryString[PARAM_SHOW_MARKERS] == "1";
			graphContext.ShowBackground = string.IsNullOrEmpty(queryString[PARAM_SHOW_BACKGROUND]) || queryString[PARAM_SHOW_BACKGROUND] == "1";
			graphContext.SecondDateHourOffset = string.IsNullOrEmpty(queryString[PARAM_SECONDDATEOFFSET]) ? DEFAULT_SECONDDATEHOUROFFSET : Convert.ToInt32(queryString[PARAM_SECONDDATEOFFSET]);
		}
	}
}
