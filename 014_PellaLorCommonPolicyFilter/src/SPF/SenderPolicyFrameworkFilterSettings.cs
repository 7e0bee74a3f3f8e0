/*
 * Defines the settings object for the sender policy framework filter, which holds no values.
 * Binary and JSON serialization write and read nothing, and it adds nothing to the processing
 * result cache key. Clone returns a fresh default instance and Validate always succeeds.
 */
using System;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.SPF
{
	/// <summary>
	/// Handles settings for sender policy framework filter.
	/// </summary>
	[Serializable]
	public sealed class SenderPolicyFrameworkFilterSettings : PellaLor.Common.Data.Settings, IMailFilterSettings, IMailFilterProcessingResultCacheKeyBuilderParticipant
	{
		#region COMMON

		/// <summary>
		/// Reported through Version; since the callbacks write nothing, the version number has no
		/// effect on what deserialization reads.
		/// </summary>
		private const uint VERSION = 1;
		public override uint Version
		{
			get
			{
				return VERSION;
			}
		}

		private SenderPolicyFrameworkFilterSettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
		public SenderPolicyFrameworkFilterSettings() {}

		public override void SerializeObjectDataCallback(SerializationWriter writer)
		{
		}

		public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
		{
		}

		#endregion COMMON

		public void JsonSerialize(JsonWriter writer)
		{
		}

		public void JsonDeserialize(JsonReader reader)
		{
		}

		public void AddProcessingResultCacheKeyMemberVariables(MailFilterProcessingResultCacheKeyBuilder cacheKeyBuilder)
		{
		}

		/// <summary>
		/// With no state to copy, a new default instance is an equal clone.
		/// </summary>
		public IMailFilterSettings Clone()
		{
			return new SenderPolicyFrameworkFilterSettings();
		}

		public bool Validate()
		{
			return true;
		}
	}
}
