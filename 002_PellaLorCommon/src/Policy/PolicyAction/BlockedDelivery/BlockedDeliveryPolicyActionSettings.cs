using System;
using System.Runtime.Serialization;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.PolicyAction.BlockedDelivery
{
	/// <summary>
	/// Settings used by the blocked delivery policy action.
	/// </summary>
	[Serializable]
	public sealed class BlockedDeliveryPolicyActionSettings : Data.Settings, IPolicyActionSettings
	{
		#region Constants

		/// <summary>
		/// A constant specifying the version of the class.
		/// </summary>
		private const uint VERSION = 1;

		/// <summary>
		/// A constant specifying if to delete e-mail blocked on outbound mail direction.
		/// </summary>
		internal const bool DEFAULT_DELETE_EMAIL_OUTBOUND = true;

		/// <summary>
		/// A constant specifying if to delete e-mail blocked on internal mail direction.
		/// </summary>
		internal const bool DEFAULT_DELETE_EMAIL_INTERNAL = false;

		#endregion

		#region Private member variables

		/// <summary>
		/// A boolean which determines if blocked e-mail is to be deleted.
		/// </summary>
		private bool _deleteEmail = DEFAULT_DELETE_EMAIL_OUTBOUND;

		#endregion

		#region Constructors

		/// <summary>
		/// Intializes a new instace of <see cref="BlockedDeliveryPolicyActionSettings"/>.
		/// </summary>
		public BlockedDeliveryPolicyActionSettings()
		{
		}

		/// <summary>
		/// Intializes a new instace of <see cref="BlockedDeliveryPolicyActionSettings"/>.
		/// </summary>
		/// <param name="clone">The object from which to clone.</param>
		private BlockedDeliveryPolicyActionSettings(BlockedDeliveryPolicyActionSettings clone)
		{
			_deleteEmail = clone._deleteEmail;
		}

#if !COMPACTFRAMEWORK
		/// <summary>
		/// Initializes a new instance of the <see cref="BlockedDeliveryPolicyActionSettings"/> class. 
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		private BlockedDeliveryPolicyActionSettings(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
#endif

		#endregion

		#region Overrides of Settings

		/// <summary>
		/// Saves the derived class data using the sepecified serialization writer.
		/// </summary>
		/// <param name="writer">The serialization writer.</param>
		public override void SerializeObjectDataCallback(SerializationWriter writer)
		{
			writer.Write(_deleteEmail);
		}

		/// <summary>
		/// Loads the derived class data using the sepecified serialization reader.
		/// </summary>
		/// <param name="reader">The serialization reader.</param>
		/// <param name="version">The version of the serialized data.</param>
		public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
		{
			if (version == VERSION)
			{
				_deleteEmail = reader.ReadBoolean(DEFAULT_DELETE_EMAIL_OUTBOUND);
			}
		}

		/// <summary>
		/// Gets or sets the current version of the settings.
		/// </summary>
		/// <value>The version of the settings.</value>
		public override uint Version
		{
			get { return VERSION; }
		}

		#endregion

		#region Public members

		/// <summary>
		/// Gets or sets a boolean which determines if blocked e-mail is to be deleted.
		/// </summary>
		public bool DeleteEmail
		{
			get { return _deleteEmail; }
			set { _deleteEmail = value; }
		}

		#endregion

		#region Static members

		/// <summary>
		/// Creates the default settings for the policy action based on the type of mail direction to process.
		/// </summary>
		/// <param name="mailDirection">The mail direction to process.</param>
		/// <returns>The default settings for the policy action.</returns>
		internal static BlockedDeliveryPolicyActionSettings CreateDefaultSettings(Plugin.v1.MailDirectionEnum mailDirection)
		{
			BlockedDeliveryPolicyActionSettings result = new BlockedDeliveryPolicyActionSettings();
			MailDirectionEnum type = mailDirection;
			switch (type)
			{
				case MailDirectionEnum.Internal:
					result.DeleteEmail = DEFAULT_DELETE_EMAIL_INTERNAL;
					break;
				case MailDirectionEnum.Outbound:
					result.DeleteEmail = DEFAULT_DELETE_EMAIL_OUTBOUND;
					break;
			}
			return result;
		}

		#endregion

		#region Interface implementations

		/// <summary>
		/// Returns a value indicating whether the settings are valid.
		/// </summary>
		public bool Validate()
		{
			return true;
		}

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		public IPolicyActionSettings Clone()
		{
			return new BlockedDeliveryPolicyActionSettings(this);
		}

		#endregion

		#region IJSONSerializableObject Members

		/// <summary>
		/// Serializes the settings using the specified JSON writer.
		/// </summary>
		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("DeleteEmail", _deleteEmail, true)
			);
		}

		/// <summary>
		/// Performs application-defined tasks associated with deserializing.
		/// </summary>
		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer("DeleteEmail", delegate(bool v) { _deleteEmail = v; }, false, true)
			);
		}
		#endregion
	}
}
