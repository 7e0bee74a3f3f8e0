/*
 * Carries the email address for a test spam email request. JsonDeserialize reads the
 * "EmailAddress" attribute into a private field, and Validate returns false when that attribute
 * was absent or empty.
 */
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Administration.Pages.Help.Diagnostics.JSON
{
	public sealed class DiagnosticsSendTestSpamEmailRequest : IJSONReadableObject, IJSONReadableObjectWithSurrogate
	{
		private string _emailAddress;

		public DiagnosticsSendTestSpamEmailRequest()
		{
		}

		internal string EmailAddress => _emailAddress;

		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer("EmailAddress", v => _emailAddress = v, null));
		}

		internal bool Validate()
		{
			return !string.IsNullOrEmpty(_emailAddress);
		}
	}
}
