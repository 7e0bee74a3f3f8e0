using System;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Policy.PolicyAction.SendNDR
{
	/// <summary>
	/// The text of the non-delivery report; %reason% in it stands for the reason the e-mail was caught.
	/// </summary>
	[Serializable]
	public sealed class SendNDRPolicyActionSettings : Data.Settings, IPolicyActionSettings, IAutomateSerialization
	{
		public string ErrorMessage = string.Empty;

		#region Constructors

		public SendNDRPolicyActionSettings()
		{
		}

		private SendNDRPolicyActionSettings(SendNDRPolicyActionSettings clone)
		{
			ErrorMessage = clone.ErrorMessage;
		}

		public SendNDRPolicyActionSettings(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#endregion

		#region Implementation of IPolicyActionSettings

		public bool Validate()
		{
			return !string.IsNullOrEmpty(ErrorMessage);
		}

		#endregion

		#region Implementation of IJSONSerializableObject

		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("ErrorMessage", ErrorMessage, true)
				);
		}

		#endregion

		#region Implementation of IJSONDeserializableObject

		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer("ErrorMessage", (string message) => ErrorMessage = message, default(string), true)
				);
		}

		#endregion

		public IPolicyActionSettings Clone()
		{
			return new SendNDRPolicyActionSettings(this);
		}
	}
}
