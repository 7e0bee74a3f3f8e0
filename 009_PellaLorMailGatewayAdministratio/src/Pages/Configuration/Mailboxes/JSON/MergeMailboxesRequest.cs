/*
 * Reads a mailbox merge request from JSON into a primary mailbox ID and a list of mailbox IDs.
 * Call Validate before trusting the getters, because the list field starts as null.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.MailGateway.Administration.Pages.Configuration.Mailboxes.JSON {
	public sealed class MergeMailboxesRequest : IJSONReadableObject {
		/// <summary>Internal reference to the unique ID of the primary mailbox.</summary>
		private Guid _primaryUniqueID;
		
		/// <summary>Internal reference to the list of unique IDs of mailboxes that should be merged.</summary>
		private List<Guid> _uniqueIDs;
		
		public void JsonDeserialize(JsonReader reader) {
			reader.Deserialize(
				reader.CreateAttributeDeserializer<Guid>("UniqueIDs", v => _uniqueIDs = v, null, true),
				reader.CreateAttributeDeserializer("PrimaryUniqueID", v => _primaryUniqueID = v, Guid.Empty, true)
			);
		}
		
		/// <summary>Gets the unique ID of the primary mailbox.</summary>
		internal Guid PrimaryUniqueID { get { return _primaryUniqueID; } }
		
		/// <summary>Gets the list of unique IDs of mailboxes that should be merged.</summary>
		internal List<Guid> UniqueIDs { get { return _uniqueIDs; } }
		
		/// <summary>Validates the request.</summary>
		/// <returns>Returns a boolean value determining whether the request is valid or not.</returns>
		internal bool Validate() {
			// The request is valid only if all of these hold: the primary ID is set, the list is
			// non-null and non-empty, and the primary ID is not in the list. For example, primary
			// A with list [B, C] passes, while primary A with list [A, B] fails.
			return _primaryUniqueID != Guid.Empty && _uniqueIDs != null && _uniqueIDs.Count > 0 && _uniqueIDs.IndexOf(_primaryUniqueID) == -1;
		}
	}
}
