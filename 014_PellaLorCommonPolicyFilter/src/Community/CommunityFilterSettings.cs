/*
 * Holds the community filter's settings: the score threshold, whether large mails are skipped, the
 * size limit in kilobytes (CommunityFilterBase multiplies it by 1024) and two rescan values. The
 * copy constructor copies the same five fields, the JSON methods write and read them, and they are
 * appended to the result cache key, so a new field has to be added in each of those places. Binary
 * data of older versions is read through the base callback and then converted, and a one-time run
 * lowers the old medium threshold.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Data;

namespace PellaLor.Common.Policy.Filter.Community
{
	[Serializable]
	public class CommunityFilterSettings : PellaLor.Common.Data.Settings, IMailFilterSettings, IRunOnceActor, IMailFilterProcessingResultCacheKeyBuilderParticipant, IJSONSerializableObject
	{
		// ----- Constants --------------
		protected const uint VERSION = 4;
		internal const byte DEFAULT_COMMUNITY_SCORE = 51;
		internal const byte PROCESS_ALL_MAILS = 0;
		internal const byte PROCESS_ONLY_MAILS_BELOW = 1;
		internal const uint DEFAULT_MAX_MAIL_SIZE = 1000;
		/// <summary>
		/// The names the filter's administration control gives the mail size settings, the default
		/// size and the thresholds of its choices (the custom score is any other).
		/// </summary>
		internal const byte ProcessAllMails = PROCESS_ALL_MAILS;
		internal const byte ProcessOnlyMailsBelowSize = PROCESS_ONLY_MAILS_BELOW;
		internal const uint Max_Size_Default = DEFAULT_MAX_MAIL_SIZE;
		/// <summary>
		/// Lower thresholds block more mail, since CommunityFilterBase rejects when the score is at
		/// least the threshold. A score of 60 is rejected at Medium (51) but accepted at Low (70),
		/// and 0 turns filtering off.
		/// </summary>
		internal const byte Threshold_Disable = 0;
		internal const byte Threshold_VeryLow = 90;
		internal const byte Threshold_Low = 70;
		internal const byte Threshold_Medium = DEFAULT_COMMUNITY_SCORE;
		internal const byte Threshold_High = 30;
		internal const byte Threshold_VeryHigh = 10;
		internal const int DEFAULT_FILTER_ORDER = 3000;
		internal const bool DEFAULT_RESCAN_ENABLED = true;
		internal const byte DEFAULT_RESCAN_THRESHOLD = 10;
		// ----- Fields -----------------
		internal byte FilterThreshold = DEFAULT_COMMUNITY_SCORE;
		/// <summary>
		/// PROCESS_ONLY_MAILS_BELOW skips mails longer than MaxMailSize kilobytes;
		/// PROCESS_ALL_MAILS scans them regardless of size.
		/// </summary>
		internal byte MailSizeSetting = PROCESS_ONLY_MAILS_BELOW;
		internal uint MaxMailSize = DEFAULT_MAX_MAIL_SIZE;
		internal bool RescanEnabled = true;
		internal byte RescanThreshold = 10;
		// ----- Constructor ------------
		public CommunityFilterSettings()
		{
		}
		// ----- Copy constructor ------------
		protected CommunityFilterSettings(CommunityFilterSettings clone)
			: this()
		{	// ------ Copy community filter settings ---
			FilterThreshold = clone.FilterThreshold;
			MailSizeSetting = clone.MailSizeSetting;
			MaxMailSize = clone.MaxMailSize;
			RescanEnabled = clone.RescanEnabled;
			RescanThreshold = clone.RescanThreshold;
		}
		// ----- Deserialization constructor -----
		protected CommunityFilterSettings(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{}
		// ---- Methods -----------------
		// Inherited from ISerializableObject
		// Note: Please remember that this function is NOT thread safe!
		public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
		{
			// Unknown versions fall through every branch, so nothing is read and the field
			// initializers stay in effect.
			if(version == VERSION)
			{
				base.DeserializeObjectDataCallback(reader, version);
			}
			else if(version == 3)
			{
				// Version 3 data with a 500 limit is moved to the current default of 1000; any
				// other stored size is kept.
				base.DeserializeObjectDataCallback(reader, version);
				// Accomodate for change in max mail size
				if(MaxMailSize == 500)
					MaxMailSize = DEFAULT_MAX_MAIL_SIZE;
			}
			else if(version == 2)
			{
				base.DeserializeObjectDataCallback(reader, version);
				// Data of versions 0 to 2 holds 100 minus the threshold, so it is flipped: a
				// stored 30 becomes 70. A stored value above 100 makes Convert.ToByte throw
				// OverflowException.
				FilterThreshold = Convert.ToByte(100-FilterThreshold);
			}
			else if(version == 1)
			{
				base.DeserializeObjectDataCallback(reader, version);
				// Version 1 data also gets the rescan fields reset to their defaults after
				// reading.
				RescanEnabled = true;
				RescanThreshold = DEFAULT_RESCAN_THRESHOLD;
				FilterThreshold = Convert.ToByte(100-FilterThreshold);
			}
			else if(version == 0)
			{
				base.DeserializeObjectDataCallback(reader, version);
				FilterThreshold = Convert.ToByte(100-FilterThreshold);
			}
		}

		// Inherited from IJSONSerializableObject
		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("FilterThreshold", FilterThreshold),
				writer.CreateAttributeSerializer("MailSizeSetting", MailSizeSetting),
				writer.CreateAttributeSerializer("MaxMailSize", MaxMailSize),
				writer.CreateAttributeSerializer("RescanEnabled", RescanEnabled),
				writer.CreateAttributeSerializer("RescanThreshold", RescanThreshold)
			);
		}

		// Inherited from IJSONSerializableObject
		public void JsonDeserialize(JsonReader reader)
		{
			// Each attribute is paired with the same default the field initializer uses.
			reader.Deserialize(
				reader.CreateAttributeDeserializer("FilterThreshold", (v)=> {FilterThreshold = v;}, DEFAULT_COMMUNITY_SCORE),
				reader.CreateAttributeDeserializer("MailSizeSetting", (v)=> {MailSizeSetting = v;}, PROCESS_ONLY_MAILS_BELOW),
				reader.CreateAttributeDeserializer("MaxMailSize", (v)=> {MaxMailSize = v;}, DEFAULT_MAX_MAIL_SIZE),
				reader.CreateAttributeDeserializer("RescanEnabled", (v)=> {RescanEnabled = v;}, true),
				reader.CreateAttributeDeserializer("RescanThreshold", (v)=> {RescanThreshold = v;}, DEFAULT_RESCAN_THRESHOLD)
			);
		}

		// Inherited
		public override uint Version
		{
			get { return VERSION; }
		}

		// Inherited from IRunOnceActor
		public bool PerformRunOnceAction(int runOnceNumber, object data)
		{
			// Run once number 20 changes the community threshold
			if(runOnceNumber == 20)
			{
				// First we update the sensitivity level if it is medium sensitivity
				if(FilterThreshold == DEFAULT_COMMUNITY_SCORE)
				{
					// Just change the sensitivity from 51 to 50.
					FilterThreshold = (byte)(DEFAULT_COMMUNITY_SCORE - 1);
					// True reports that the threshold went from 51 to 50. Every other path returns
					// false and leaves the settings unchanged.
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		// Inherited from IMailFilterProcessingResultCacheKeyBuilderParticipant
		public void AddProcessingResultCacheKeyMemberVariables(MailFilterProcessingResultCacheKeyBuilder cacheKeyBuilder)
		{
			// All five fields go into the cache key, so changing any of them changes the key; a
			// new field belongs here too.
			cacheKeyBuilder.Append(FilterThreshold);
			cacheKeyBuilder.Append(MailSizeSetting);
			cacheKeyBuilder.Append(MaxMailSize);
			cacheKeyBuilder.Append(RescanEnabled);
			cacheKeyBuilder.Append(RescanThreshold);
		}

		// Inherited from IMailFilterSettings
		public IMailFilterSettings Clone()
		{
			// Returns a new object whose five fields are copied by the copy constructor.
			return new CommunityFilterSettings(this);
		}

		// Inherited from IMailFilterSettings
		public bool Validate()
		{
			// FilterThreshold is a byte, so only the upper bound of 100 can fail; MaxMailSize and
			// the rescan fields are not checked.
			bool validSensitivity = (FilterThreshold >= 0 && FilterThreshold <= 100);
			bool validProcessType = (MailSizeSetting == PROCESS_ALL_MAILS || MailSizeSetting == PROCESS_ONLY_MAILS_BELOW);
			return validSensitivity &&
				validProcessType;
		}
	} // End of: class CommunityFilterSettings
}
