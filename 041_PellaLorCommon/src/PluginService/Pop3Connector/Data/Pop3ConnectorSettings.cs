/*
 * Holds the POP3 connector's plugin settings: poll interval, thread count, and an optional header
 * name and value added to each fetched mail. JsonSerialize and JsonDeserialize write and read the
 * five fields by name, and absent attributes fall back to the defaults. Clone copies the fields
 * one by one. Validate accepts only the listed poll intervals and a non-empty header name and
 * value.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;

namespace PellaLor.Common.PluginService.Pop3Connector.Data
{
    [Serializable]
    public sealed class Pop3ConnectorSettings : Settings, IAutomateSerialization, IPluginServiceSettings
    {
        public const string EMAILADDRESS_PARAMETER = "%pop3username%";

		// 5 min, 10 min, 15 min, 30 min, 1 h, 2 h, 5 h, 10 h, 24 h
		public const ushort DEFAULT_POLLINTERVAL = 15;

		public ushort PollInterval = DEFAULT_POLLINTERVAL;

		public const byte DEFAULT_THREADCOUNT = 2;

		public byte ThreadCount = DEFAULT_THREADCOUNT;

		public const bool DEFAULT_ADDHEADER = true;

		public bool AddHeader = DEFAULT_ADDHEADER;

		public const string DEFAULT_HEADERNAME = "X-PellaLor-POP3Connector";

		public string HeaderName = DEFAULT_HEADERNAME;

		/// <summary>
		/// The placeholder stays literal here. The queue replaces it with the user's username when
		/// it adds the header, so username "u1" gives "Pop3Connector (u1)".
		/// </summary>
		public const string DEFAULT_HEADERVALUE = "Pop3Connector (" + EMAILADDRESS_PARAMETER + ")";

		public string HeaderValue = DEFAULT_HEADERVALUE;

		/// <summary>
		/// Copy constructor, called only by Clone. The strings are shared references, which is
		/// harmless because strings are immutable.
		/// </summary>
		private Pop3ConnectorSettings(Pop3ConnectorSettings clone)
		{
			PollInterval = clone.PollInterval;
			ThreadCount = clone.ThreadCount;
			AddHeader = clone.AddHeader;
			HeaderName = clone.HeaderName;
			HeaderValue = clone.HeaderValue;
		}

		public Pop3ConnectorSettings()
		{
		}

		/// <summary>
		/// Field initialisers run before the base constructor, so any field the base constructor
		/// does not restore keeps its default.
		/// </summary>
		public Pop3ConnectorSettings(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public void JsonSerialize(JsonWriter writer)
		{
		    writer.Serialize(
                writer.CreateAttributeSerializer("PollInterval", PollInterval, true),
                writer.CreateAttributeSerializer("ThreadCount", ThreadCount, true),
                writer.CreateAttributeSerializer("AddHeader", AddHeader, true),
                writer.CreateAttributeSerializer("HeaderName", HeaderName, true),
                writer.CreateAttributeSerializer("HeaderValue", HeaderValue, true)
                );
		}

		public void JsonDeserialize(JsonReader reader)
		{
		    reader.Deserialize
                (
                    reader.CreateAttributeDeserializer("PollInterval", delegate (ushort v){PollInterval = v;}, DEFAULT_POLLINTERVAL, true),
                    reader.CreateAttributeDeserializer("ThreadCount", delegate (byte v){ThreadCount = v;}, DEFAULT_THREADCOUNT, true),
                    reader.CreateAttributeDeserializer("AddHeader", delegate (bool v){AddHeader = v;}, true, true),
                    reader.CreateAttributeDeserializer("HeaderName", delegate (string v){HeaderName = v;}, Pop3ConnectorSettings.DEFAULT_HEADERNAME, true),
                    reader.CreateAttributeDeserializer("HeaderValue", delegate (string v){HeaderValue = v;}, Pop3ConnectorSettings.DEFAULT_HEADERVALUE, true)
		        );
		}

		#region ICloneable<PluginServiceSettings> Members

		public IPluginServiceSettings Clone()
		{
			return new Pop3ConnectorSettings(this);
		}

		#endregion

		#region IPlugin Members

		public bool Validate()
		{
			// Values are minutes, matching the nine intervals listed above DEFAULT_POLLINTERVAL,
			// and 0 and 1 are also accepted. For example, 45 fails and 60 passes.
			switch (PollInterval)
			{
				case 0:
				case 1:
				case 5:
				case 10:
				case 15:
				case 30:
				case 60:
				case 120:
				case 300:
				case 600:
				case 1440:
					break;
				default:
					return false;
			}
			// An empty header name or value fails validation even when AddHeader is false.
			if (string.IsNullOrEmpty(HeaderName) || string.IsNullOrEmpty(HeaderValue))
			{
				return false;
			}
			return true;
		}

		#endregion
    }
}
