/*
 * Carries the shared provider's public exponent and modulus as hex strings and writes them as a
 * JSON object with Exponent and Modulus attributes, so clients can encrypt against this server.
 */
#region

using PellaLor.Common.IO.Serialization.JSON;

#endregion

namespace PellaLor.Common.Web.WebMethods.Security.JSON
{
	public sealed class PublicKeyData : IJSONWritableObject
	{
		public string Exponent { get; set; }
		public string Modulus { get; set; }

		public static PublicKeyData Create()
		{
			string[] keyValue = EncryptionProvider.Current.GetPublicKey();
			PublicKeyData data = new PublicKeyData {Exponent = keyValue[0], Modulus = keyValue[1]};

			return (data);
		}

		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("Exponent", Exponent, true),
				writer.CreateAttributeSerializer("Modulus", Modulus, true));
		}
	}
}
