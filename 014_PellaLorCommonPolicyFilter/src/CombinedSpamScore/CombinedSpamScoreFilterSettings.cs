using System;
using System.Runtime.Serialization;

using sw_common=PellaLor.Common;
using sw_common_data=PellaLor.Common.Data;
using sw_common_io=PellaLor.Common.IO;
using sw_common_io_serialization=PellaLor.Common.IO.Serialization;
using sw_common_io_serialization_json=PellaLor.Common.IO.Serialization.JSON;
using sw_common_plugin_v1=PellaLor.Common.Plugin.v1;
using sw_common_plugin_client_filter=PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.CombinedSpamScore
{
	/// <summary>
	/// Settings of the combined spam score filter.
	/// </summary>
	[Serializable]
	public sealed class CombinedSpamScoreFilterSettings : sw_common_data.Settings, sw_common_plugin_client_filter.IMailFilterSettings
	{
		#region Constants

		/// <summary>
		/// The current version of the class.
		/// </summary>
		private const uint VERSION = 1;
		
		/// <summary>
		/// The predefined filter threshold values.
		/// </summary>
		internal const uint DEFAULT_DISABLED						= 0;
		/// <summary>
		/// A lower threshold marks more mail as unwanted, so VERY_HIGH filtering uses the smallest
		/// value, 10.
		/// </summary>
		internal const uint DEFAULT_VERY_LOW						= 90;
		internal const uint DEFAULT_LOW								= 70;
		internal const uint DEFAULT_MEDIUM							= 51;
		internal const uint DEFAULT_HIGH							= 30;
		internal const uint DEFAULT_VERY_HIGH						= 10;

		/// <summary>
		/// 70 is the value used whenever no threshold has been stored or read.
		/// </summary>
		internal const uint DEFAULT_FILTER_SCORE					= DEFAULT_LOW;

		#endregion

		#region Variables

		/// <summary>
		/// Contains the score to use as threshold
		/// </summary>
		private uint _filterThreshold = DEFAULT_FILTER_SCORE;

		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new instance of the CombinedSpamScoreFilterSettings class.
		/// </summary>
		public CombinedSpamScoreFilterSettings() : base()
		{ }

		/// <summary>
		/// Copies field by field; a new setting must be added here too.
		/// </summary>
		private CombinedSpamScoreFilterSettings(CombinedSpamScoreFilterSettings clone) : this()
		{
			_filterThreshold	= clone._filterThreshold;
		}

		/// <summary>
		/// Creates a new instance of the CombinedSpamScoreFilterSettings class
		/// base on serialized data.
		/// </summary>
		/// <param name="info">The serialized data.</param>
		/// <param name="context">Context.</param>
		private CombinedSpamScoreFilterSettings(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// empty, requried for the compiler
		}

		#endregion

		#region Overrides

		public override void DeserializeObjectDataCallback(sw_common_io_serialization.SerializationReaderProxy reader, uint version)
		{
			// Data of any other version is skipped, and the threshold keeps its default of 70.
			if(version == VERSION)
			{
				_filterThreshold	= reader.ReadUInt32(DEFAULT_FILTER_SCORE);
			}
		}

		public override void SerializeObjectDataCallback(sw_common_io_serialization.SerializationWriter writer)
		{
			writer.Write(_filterThreshold);
		}

		#region IJSONSerializableObject

		public void JsonSerialize(sw_common_io_serialization_json.JsonWriter writer)
		{
			writer.Serialize(new sw_common_io_serialization_json.JsonAttributeSerializer[]
				{
					writer.CreateAttributeSerializer<uint>("FilterThreshold", _filterThreshold, true),
				});
		}

		public void JsonDeserialize(sw_common_io_serialization_json.JsonReader reader)
		{
			reader.Deserialize(new sw_common_io_serialization_json.JsonAttributeDeserializer[]
				{
					reader.CreateAttributeDeserializer("FilterThreshold", delegate(uint v) { _filterThreshold = v; }, DEFAULT_FILTER_SCORE, true),
				});
		}

		#endregion

		/// <summary>
		/// Gets or sets the filter threshold.
		/// </summary>
		internal uint FilterThreshold
		{
			get { return _filterThreshold; }
			set { _filterThreshold = value; }
		}

		public override uint Version
		{ get { return(VERSION); } }
		#endregion

		#region IMailFilterSettings Members

		/// <summary>
		/// Adds the MemberVariables that differentiates this object
		/// relative to another object of this class.
		/// This is used when a KeyBuilder needs to build a cache key.
		/// </summary>
		public void AddProcessingResultCacheKeyMemberVariables(sw_common_plugin_client_filter.MailFilterProcessingResultCacheKeyBuilder cacheKeyBuilder)
		{
			// The threshold is part of the cache key, so cached results are not reused after it
			// changes.
			cacheKeyBuilder.Append(_filterThreshold);
		}

		/// <summary>
		/// Creates a clone of the settings
		/// </summary>
		/// <returns>A copy of the settings</returns>
		public sw_common_plugin_client_filter.IMailFilterSettings Clone()
		{ return(new CombinedSpamScoreFilterSettings(this)); }
		
		#endregion

		#region ISettings

		/// <summary>
		/// Validates the settings.
		/// </summary>
		public bool Validate()
		{
			// A uint is never below 0, so in effect only values above 100 fail validation.
			if(_filterThreshold < 0 || _filterThreshold > 100)
				return false;

			return true;
		}

		#endregion
	}
}
