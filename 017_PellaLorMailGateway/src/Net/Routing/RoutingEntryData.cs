/*
 * Holds a usergroup ID with its lists of domains and SMTP IP addresses. It converts these three
 * values to and from a binary stream and to and from JSON.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;


namespace PellaLor.MailGateway.Net.Routing
{
	[Serializable]
	public class RoutingEntryData: FastSerializableObject, IJSONSerializableObject
	{
		public Guid UsergroupID;
		public string[] Domains;
		public string[] SMTPIPAddresses;
		
		/// <summary>
		/// Serialization constructor; it only passes info and context on to the base class.
		/// </summary>
		private RoutingEntryData(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		
		public RoutingEntryData()
		{}
		
		/// <summary>
		/// Writes the three fields in a fixed order. DeserializeObjectData reads them back in that
		/// same order, so adding or reordering a field means changing both methods together.
		/// </summary>
		public override void SerializeObjectData(SerializationWriter writer)
		{
			writer.Write(UsergroupID);
			writer.Write(Domains);
			writer.Write(SMTPIPAddresses);
		}
		
		public override void DeserializeObjectData(SerializationReader reader)
		{
			UsergroupID = reader.ReadGuid();
			Domains = reader.ReadStringArray();
			SMTPIPAddresses = reader.ReadStringArray();
		}
		
		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("UsergroupID", UsergroupID),
				writer.CreateAttributeSerializer("Domains", Domains),
				writer.CreateAttributeSerializer("SMTPIPAddresses", SMTPIPAddresses)
			);
		}
		
		/// <summary>
		/// The third argument of each attribute deserializer is Guid.Empty or a null array, given
		/// as that attribute's default.
		/// </summary>
		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer("UsergroupID", v => UsergroupID = v, Guid.Empty),
				reader.CreateAttributeDeserializer("Domains", v => Domains = v, null as string[]),
				reader.CreateAttributeDeserializer("SMTPIPAddresses", v => SMTPIPAddresses = v, null as string[])
			);
		}
	}
}
