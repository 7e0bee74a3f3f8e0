/*
 * Carries one success flag and writes it as a JSON attribute named Success.
 */
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.JSON
{
	public sealed class CertificateSigningRequestUploadResponseData : IJSONWritableObject, IJSONWritableObjectWithSurrogate
	{
		private readonly bool _success;

		public CertificateSigningRequestUploadResponseData(bool success)
		{
			_success = success;
		}

		#region Implementation of IJSONWritableObjectWithSurrogate

		/// <summary>
		/// Writes only the flag fixed at construction, so an instance always reports the same
		/// result.
		/// </summary>
		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(writer.CreateAttributeSerializer("Success", _success, true));
		}

		#endregion
	}
}
