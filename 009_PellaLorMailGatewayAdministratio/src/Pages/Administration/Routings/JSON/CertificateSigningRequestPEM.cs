/*
 * Wraps a PEM string so it can be written as JSON with one attribute named PEM.
 */
using AS = PellaLor.Common.IO.Serialization.JSON.JsonAttributeSerializer;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.IO;

namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.JSON
{
	internal sealed class CertificateSigningRequestPEM : IJSONWritableObject, IJSONWritableObjectWithSurrogate
	{
		private readonly string _pem;

		/// <summary>
		/// The value is stored as given, and the readonly field keeps it fixed afterwards. Null is
		/// not checked here.
		/// </summary>
		internal CertificateSigningRequestPEM(string pem)
		{
			_pem = pem;
		}

		#region Implementation of IJSONWritableObjectWithSurrogate

		public void JsonSerialize(JsonWriter writer)
		{
			// Each call writes the same single attribute.
			writer.Serialize(writer.CreateAttributeSerializer("PEM", _pem, true));
		}

		#endregion
	}
}
