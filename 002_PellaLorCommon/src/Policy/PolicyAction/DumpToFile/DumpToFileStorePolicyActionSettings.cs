/*
 * Holds the dump-to-file action's single setting, the target directory, and writes and reads it as
 * JSON under the name DumpPath. Validate checks only that a path was entered; whether the
 * directory exists is checked when the action loads the settings.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Policy.PolicyAction.DumpToFile
{
	[Serializable]
	public sealed class DumpToFileStorePolicyActionSettings : PellaLor.Common.Data.Settings, IPolicyActionSettings, IAutomateSerialization
	{
		/// <summary>
		/// Empty by default, which Validate rejects.
		/// </summary>
		public string DumpPath = string.Empty;

		#region Constructors

		public DumpToFileStorePolicyActionSettings()
		{
		}

		private DumpToFileStorePolicyActionSettings(DumpToFileStorePolicyActionSettings clone)
		{
			// Strings are immutable, so sharing the reference gives the clone an independent
			// value.
			DumpPath = clone.DumpPath;
		}

		public DumpToFileStorePolicyActionSettings(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#endregion

		#region Implementation of IPolicyActionSettings

		public bool Validate()
		{
			return !string.IsNullOrEmpty(DumpPath);
		}

		#endregion

		#region Implementation of IJSONSerializableObject

		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("DumpPath", DumpPath, true)
				);
		}

		#endregion

		#region Implementation of IJSONDeserializableObject

		public void JsonDeserialize(JsonReader reader)
		{
			// The attribute name must match the one written in JsonSerialize, or a stored path is
			// not read back.
			reader.Deserialize(
				reader.CreateAttributeDeserializer("DumpPath", (string dump) => DumpPath = dump, default(string), true)
				);
		}

		#endregion

		public IPolicyActionSettings Clone()
		{
			return new DumpToFileStorePolicyActionSettings(this);
		}
	}
}
