/*
 * Reads the unique user ID of a user group lookup from JSON. Validate rejects the empty Guid,
 * which is also the default value passed to the deserializer.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.MailGateway.Administration.Pages.Login.JSON {
	public sealed class GetUserUsergroupRequest : IJSONReadableObject {
		private Guid _uniqueUserID;

		public void JsonDeserialize(JsonReader reader) {
			reader.Deserialize(
				reader.CreateAttributeDeserializer("UniqueUserID", v => _uniqueUserID = v, default(Guid), true)
			);
		}

		internal Guid UniqueUserID { get { return _uniqueUserID; } }
		
		internal Boolean Validate() {
			return _uniqueUserID != Guid.Empty;
		}
	}
}
