using System;
using System.Globalization;
using System.IO;
using System.Web;

using PellaLor.Common;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.Data.Statistics.Visualization;


namespace PellaLor.Exchange.Plugin.v1.Client.Service.
    ExtendedSMTPFilteringService.Web.Controls.Statistics
{
	/// <summary>
	///		Represents an extended SMTP filtering statistics graph context.
	/// </summary>
	[Serializable]
	public sealed class ExtendedSMTPFilteringGraphContext : GraphContextBase
	{
		#region Constructors

		/// <summary>
		///		Initializes a new instance of the <see cref="ExtendedSMTPFilteringGraphContext"/> class.
		/// </summary>
		public ExtendedSMTPFilteringGraphContext()
		{
			// Start and end default to the widest possible range, so a context with no query
			// values covers every date.
			StartDate				= DateTime.MinValue;
			EndDate					= DateTime.MaxValue;
			UniqueMailEnabledEntityID = Guid.Empty;
			GraphType				= ExtendedSMTPFilteringGraphTypeEnum.Spline;
			GroupByRoutingAddress	= DEFAULT_GROUP_BY_ROUTINGADDRESS;
			StatisticsDataType		= ExtendedSMTPFilteringStatisticsDataTypeEnum.All;
		}

		/// <summary>
		///		Initializes a new instance of the <see cref="ExtendedSMTPFilteringGraphContext"/> class.
		/// </summary>
		/// <param name="reader">The <see cref="SerializationReader"/></param>
		public ExtendedSMTPFilteringGraphContext(SerializationReader reader) :
			base(reader)
		{ }
        /// <summary>
        /// The special constructor is used to deserialize values.
        /// </summary>
        /// <param name="info">
        /// The serialization information.
        /// </param>
        /// <param name="context">
        /// The streaming context.
        /// </param>
        private ExtendedSMTPFilteringGraphContext(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
		#endregion

		#region Serialization

		/// <summary>
        /// Serializes the specified <see cref="SerializationWriter"/>.
		/// </summary>
        /// <param name="writer">
        /// The <see cref="SerializationWriter"/> to write the object data into.
        /// </param>
        public override void SerializeObjectData(SerializationWriter writer)
		{
			// The field order here must match DeserializeObjectData exactly, after the base data;
			// reordering or inserting a field breaks reading of data already written.
			base.SerializeObjectData(writer);
			writer.Write(UniqueMailEnabledEntityID);
			// GraphType is written as one byte, so the enum must keep values within 0 to 255.
			writer.Write((byte)GraphType);
			writer.Write(GroupByRoutingAddress);
		}
        /// <summary>
        /// Deserializes the specified <see cref="SerializationReader"/>.
        /// </summary>
        /// <param name="reader">
        /// The <see cref="SerializationReader"/> to read the object data from.
        /// </param>
        public override void DeserializeObjectData(SerializationReader reader)
		{
			base.DeserializeObjectData(reader);
			// The reads mirror SerializeObjectData: entity GUID, graph type byte, then the
			// grouping flag. StatisticsDataType is not read here, so after a round trip it keeps
			// its default.
			UniqueMailEnabledEntityID	= reader.ReadGuid();
			GraphType					= (ExtendedSMTPFilteringGraphTypeEnum)reader.ReadByte();
			GroupByRoutingAddress		= reader.ReadBoolean();
		}
		#endregion

		#region Static methods

		/// <summary>
		///		Creates a new <see cref="ExtendedSMTPFilteringGraphContext"/>.
		/// </summary>
		/// <param name="context">The <see cref="HttpContext"/>.</param>
		/// <returns>identityStatisticsGraphContext.</returns>
		internal static ExtendedSMTPFilteringGraphContext Create(HttpContext context)
		{
			ExtendedSMTPFilteringGraphContext identityStatisticsGraphContext = new ExtendedSMTPFilteringGraphContext();
			var nameValueCollection = context.Request.QueryString;
			// The base Create fills the common fields from the query first; the fields below are
			// parsed afterwards.
			Create(nameValueCollection, identityStatisticsGraphContext);
			// A present but malformed "umee" value makes the Guid constructor throw, so a bad
			// query string fails the request here.
			identityStatisticsGraphContext.UniqueMailEnabledEntityID = (nameValueCollection[PARAM_UNIQUEMAILENABLEDENTITY] == null) ?
				Guid.Empty :
				new Guid(nameValueCollection[PARAM_UNIQUEMAILENABLEDENTITY]);
			// With no "grt" the type falls back to 1. A value that is not a number or is above 255
			// makes Convert.ToByte throw.
			identityStatisticsGraphContext.GraphType = (ExtendedSMTPFilteringGraphTypeEnum)((nameValueCollection["grt"] != null) ? Convert.ToByte(nameValueCollection["grt"]) : 1);
			// Grouping is on when "gbra" is absent or exactly "1". Any other value, such as "0" or
			// "true", turns it off.
			identityStatisticsGraphContext.GroupByRoutingAddress = 
				(nameValueCollection[PARAM_GROUP_BY_ROUTINGADDRESS] == null || nameValueCollection[PARAM_GROUP_BY_ROUTINGADDRESS] == "1");
			return identityStatisticsGraphContext;
		}

		#endregion

		#region Internals

		/// <summary>
		///		Builds a graph context id.
		/// </summary>
		internal string CacheID
		{
			get
			{
				// The id is built once and then reused. Changing the dates, grouping or entity
				// afterwards leaves a stale id.
				if (_cacheID == null)
				{
					// The id holds only the dates, grouping and entity. GraphType and
					// StatisticsDataType are not part of it, so contexts that differ only in those
					// share one id.
					_cacheID = "&EXTENDEDSMTPFILTERINGGRAPH=1&s=" + Conversion.ToFileTimeUtc(StartDate).ToString(CultureInfo.InvariantCulture) +
						"&e=" + Conversion.ToFileTimeUtc(EndDate).ToString(CultureInfo.InvariantCulture) +
						"&gbra=" + (GroupByRoutingAddress ? "1" : "0");
					// The entity part is added only for a non-empty GUID, so "no entity" and
					// Guid.Empty give the same id.
					if (UniqueMailEnabledEntityID != Guid.Empty)
						_cacheID += "&umee=" + UniqueMailEnabledEntityID;
				}
				return _cacheID;
			}
		}

		/// <summary>
		///		Gets the E-Tag.
		/// </summary>
		internal string ETag
		{
			// The tag is rebuilt on every read and covers the type and data type, which CacheID
			// leaves out. It is returned quoted, as HTTP entity tags are.
			get
			{
				using (MemoryStream stream = new MemoryStream())
				{
					using (BinaryWriter writer = new BinaryWriter(stream))
					{
						writer.Write(StartDate.ToFileTimeUtc());
						writer.Write(EndDate.ToFileTimeUtc());
						writer.Write((byte)GraphType);
						writer.Write(GroupByRoutingAddress);
						writer.Write((byte)StatisticsDataType);
						// The GUID bytes are added only when an entity is set. This makes the
						// buffer 19 bytes without an entity and 35 bytes with one.
						if (UniqueMailEnabledEntityID != Guid.Empty)
							writer.Write(UniqueMailEnabledEntityID.ToByteArray());
						writer.Flush();
						return "\"" + Convert.ToBase64String(stream.ToArray()) + "\"";
					}
				}
			}
		}
		#endregion

		#region Overrides

		/// <summary>
		///		Gets the URL parameters.
		/// </summary>
		public override string UrlParameters
		{
			get
			{
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(256);
                stringBuilder.Append(base.UrlParameters);
				// The parameter names written here must match the ones Create reads back: umee,
				// grt, gbra. "sdt" is written but Create does not parse it.
				if (UniqueMailEnabledEntityID != Guid.Empty)
					stringBuilder.Append("&umee=" + UniqueMailEnabledEntityID);
				stringBuilder.Append("&grt=" + ((byte)GraphType).ToString(CultureInfo.InvariantCulture));
				stringBuilder.Append("&gbra=" + (GroupByRoutingAddress ? "1" : "0"));
				stringBuilder.Append("&sdt=" + ((byte)StatisticsDataType).ToString(CultureInfo.InvariantCulture));
				return stringBuilder.ToString();
			}
		}
		#endregion

		#region Graph URL

	    /// <summary>
		/// Builds the graph URL for this context.
		/// </summary>
		/// <returns>The graph URL.</returns>
		internal string BuildGraphUrl()
		{
			// The handler URL and the parameters are joined with "&", so the parameter string
			// starts with a separator of its own.
			return DynamicHttpHandlerFactory.BuildHandlerUrl(typeof(ExtendedSMTPFilteringGraphStreamer)) + "&" + this.UrlParameters;
		}

		#endregion

		#region Private fields

		/// <summary>
		///		The cached graph context id.
		/// </summary>
		private string _cacheID;
		private const bool DEFAULT_GROUP_BY_ROUTINGADDRESS = true;
		private const string PARAM_UNIQUEMAILENABLEDENTITY = "umee";
		private const string PARAM_GROUP_BY_ROUTINGADDRESS = "gbra";

		/// <summary>
		///		Gets or sets whether the data is grouped by routing address.
		/// </summary>
		internal bool GroupByRoutingAddress;

		/// <summary>
		///		Gets or sets the graph type.
		/// </summary>
		internal ExtendedSMTPFilteringGraphTypeEnum GraphType;

		/// <summary>
		///		Gets or sets the unique mail enabled entity.
		/// </summary>
		internal Guid UniqueMailEnabledEntityID;


		/// <summary>
		///		Gets or sets the statistics data type.
		/// </summary>
		internal ExtendedSMTPFilteringStatisticsDataTypeEnum StatisticsDataType;
        
		#endregion
	}
}
