/*
 * Holds the single setting of an SMTP protocol log, a set of DiagnosticsLogTypeEnum flags, and
 * converts it to and from binary and JSON form.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.MailGateway.Diagnostics
{
	#region MailGatewaySMTPLogSettings
	
    [Serializable]
    public sealed class MailGatewaySMTPLogSettings : Settings, IJSONSerializableObject
    {
		#region Constants

		private static readonly DiagnosticsLogTypeEnum DEFAULT_LOG_TYPES = DiagnosticsLogTypeEnum.adUnspecified;
		private const int VERSION = 1;
		#endregion


		#region Fields

		public DiagnosticsLogTypeEnum LogTypes = DEFAULT_LOG_TYPES;

		#endregion


		#region Constructors

		public MailGatewaySMTPLogSettings()
			: base()
		{
		}

        public MailGatewaySMTPLogSettings(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
        }
        #endregion


		#region Settings overrides

		public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
		{
			// Data with any other version leaves LogTypes at its default of adUnspecified.
			if (version == VERSION)
			{
				// The flags are read as a uint, which matches SerializeObjectDataCallback writing
				// LogTypes.Value.
				LogTypes = (DiagnosticsLogTypeEnum)reader.ReadUInt32(DEFAULT_LOG_TYPES.Value);
			}
		}
		
		public override void SerializeObjectDataCallback(SerializationWriter writer)
		{
			writer.Write(LogTypes.Value);
		}

		public override uint Version { get { return VERSION; } }
		#endregion


		#region IJSONSerializableObject members

		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("LogTypes", this.LogTypes, true)
			);
		}
		
		/// <summary>
		/// Reads the same "LogTypes" attribute name that JsonSerialize writes, with adUnspecified's
		/// number as the default. The delegate casts the uint it reads back to the flags type.
		/// </summary>
		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer("LogTypes", delegate (uint v) { this.LogTypes = (DiagnosticsLogTypeEnum)v; }, (uint)DEFAULT_LOG_TYPES, true)
			);
		}
		#endregion
    }
	
	#endregion
}
