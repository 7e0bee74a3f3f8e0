using System;
using System.Runtime.Serialization;

using sw_common=PellaLor.Common;
using sw_common_data=PellaLor.Common.Data;
using sw_common_io=PellaLor.Common.IO;
using sw_common_io_serialization=PellaLor.Common.IO.Serialization;
using sw_common_io_serialization_json=PellaLor.Common.IO.Serialization.JSON;
using sw_common_plugin_v1=PellaLor.Common.Plugin.v1;
using sw_common_plugin_client_filter=PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.CapsLock
{
	/// <summary>
	/// Settings of the Caps Lock filter.
	/// </summary>
	[Serializable]
	public sealed class CapsLockFilterSettings : sw_common_data.Settings, sw_common_plugin_client_filter.IMailFilterSettings
	{
		#region Constants

		/// <summary>
		/// The current version of the class.
		/// </summary>
		private const uint VERSION = 1;
		
		/// <summary>
		/// The default (initial) value of the minimum number of words.
		/// </summary>
		private const uint DEFAULT_MINIMUM_NUMBER_OF_WORDS = 5;

		/// <summary>
		/// The default (initial) value of the minimum percentage.
		/// </summary>
		private const int DEFAULT_MIN_PERCENTAGE = 40;

		#endregion

		#region Variables

		/// <summary>
		/// Contains the settings minimum number of words.
		/// </summary>
		private uint _minimumNumberOfWords = DEFAULT_MINIMUM_NUMBER_OF_WORDS;

		/// <summary>
		/// Contains the minimum percentage speciefied.
		/// </summary>
		private int _minPercentage = DEFAULT_MIN_PERCENTAGE;

		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new instance of the CapsLockFilterSettings class.
		/// </summary>
		public CapsLockFilterSettings() : base()
		{ }

		/// <summary>
		/// Copies field by field; add any new setting here too, or clones will quietly go back to
		/// its default.
		/// </summary>
		private CapsLockFilterSettings(CapsLockFilterSettings clone) : this()
		{
			_minimumNumberOfWords = clone._minimumNumberOfWords;
			_minPercentage = clone._minPercentage;
		}

		/// <summary>
		/// Creates a new instance of the CapsLockFilterSettings class
		/// base on serialized data.
		/// </summary>
		/// <param name="info">The serialized data.</param>
		/// <param name="context">Context.</param>
		private CapsLockFilterSettings(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// empty, requried for the compiler
		}

		#endregion

		#region Overrides

		public override void DeserializeObjectDataCallback(sw_common_io_serialization.SerializationReaderProxy reader, uint version)
		{
			// Data of any other version is skipped, so the fields keep their defaults.
			if(version == VERSION)
			{
				// The read order must match the write order in SerializeObjectDataCallback.
				_minimumNumberOfWords	= reader.ReadUInt32(DEFAULT_MINIMUM_NUMBER_OF_WORDS);
				_minPercentage			= reader.ReadInt32(DEFAULT_MIN_PERCENTAGE);
			}
		}

		public override void SerializeObjectDataCallback(sw_common_io_serialization.SerializationWriter writer)
		{
			// Writes the word count first and then the percentage; DeserializeObjectDataCallback
			// reads in the same order.
			writer.Write(_minimumNumberOfWords);
			writer.Write(_minPercentage);
		}
		
		/// <summary>
		/// Gets or sets the minimum percentage in use by the settigns.
		/// </summary>
		internal int MinimumPercentage
		{
			get { return _minPercentage; }
			set { _minPercentage = value; }
		}

		/// <summary>
		/// Gets or sets the miminum number of words.
		/// </summary>
		internal uint MinimumNumberOfWords
		{
			get { return _minimumNumberOfWords; }
			set { _minimumNumberOfWords = value; }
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
			// Both values are part of the cache key, so changing either one keeps results cached
			// under the old settings from being reused.
			cacheKeyBuilder.Append(_minimumNumberOfWords);
			cacheKeyBuilder.Append(_minPercentage);
		}

		/// <summary>
		/// Serializes the object using a JsonWriter.
		/// </summary>
		/// <param name="writer">The JSON writer.</param>
		public void JsonSerialize(sw_common_io_serialization_json.JsonWriter writer)
		{
			// The JSON names here must match those in JsonDeserialize, or the values will fall
			// back to their defaults when read.
			writer.Serialize(new sw_common_io_serialization_json.JsonAttributeSerializer[]
				{
					writer.CreateAttributeSerializer<uint>("MinimumNumberOfWords", _minimumNumberOfWords, true),
					writer.CreateAttributeSerializer<int>("MinPercentage", _minPercentage, true),
				});
		}

		/// <summary>
		/// Deserializes the object using a JsonReader.
		/// </summary>
		/// <param name="reader">The JSON reader.</param>
		public void JsonDeserialize(sw_common_io_serialization_json.JsonReader reader)
		{
			reader.Deserialize(new sw_common_io_serialization_json.JsonAttributeDeserializer[]
				{
					reader.CreateAttributeDeserializer("MinimumNumberOfWords", delegate(uint v) { _minimumNumberOfWords = v; }, DEFAULT_MINIMUM_NUMBER_OF_WORDS, true),
					reader.CreateAttributeDeserializer("MinPercentage", delegate(int v) { _minPercentage = v; }, DEFAULT_MIN_PERCENTAGE, true),
				});
		}

		/// <summary>
		/// Creates a clone of the settings
		/// </summary>
		/// <returns>A copy of the settings</returns>
		public sw_common_plugin_client_filter.IMailFilterSettings Clone()
		{ return(new CapsLockFilterSettings(this)); }
		
		#endregion

		#region ISettings

		/// <summary>
		/// Validates the settings.
		/// </summary>
		public bool Validate()
		{
			// The percentage must lie between 0 and 100, both inclusive; the minimum word count is
			// not checked.
			if(_minPercentage < 0 || _minPercentage > 100)
				return false;

			return true;
		}

		#endregion
	}
}
