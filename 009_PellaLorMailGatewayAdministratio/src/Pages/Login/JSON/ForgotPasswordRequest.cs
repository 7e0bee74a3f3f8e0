/*
 * Reads the e-mail address of a forgot password request from JSON and normalizes it, so that user
 * lookups ignore surrounding spaces and letter case.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.MailGateway.Administration.Pages.Login.JSON {
	public sealed class ForgotPasswordRequest : IJSONReadableObject {
		private String _emailAddress;

		public void JsonDeserialize(JsonReader reader) {
			reader.Deserialize(
				reader.CreateAttributeDeserializer("EmailAddress", v => _emailAddress = v, null, true)
			);
			
			// Adjust
			if (_emailAddress != null) {
				// Trimming happens first, so an address made only of spaces becomes empty and
				// fails Validate.
				_emailAddress = _emailAddress.Trim().ToLowerInvariant();
			}
		}

		internal String EmailAddress { get { return _emailAddress; } }
		
		internal Boolean Validate() {
			return !String.IsNullOrEmpty(_emailAddress);
		}
	}
}
