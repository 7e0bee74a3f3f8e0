/*
 * Holds a JSON request that names one policy and the user unique IDs to import into it.
 * JsonDeserialize fills both fields from the reader, the two properties expose them, and Validate
 * reports whether they arrived in a usable form.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies.JSON
{
	public sealed class PolicyImportUsersRequestData : IJSONReadableObject
	{
		private Guid _policyGuid;
		private List<Guid> _importUserUniqueIDs;

		#region IJSONReadableObject Members

		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer("PolicyGuid", delegate(Guid v) { _policyGuid = v; }, Guid.Empty, true),
				reader.CreateAttributeDeserializer<Guid>("UniqueIDs", delegate(List<Guid> v) { _importUserUniqueIDs = v; }, null, true));
		}

		#endregion

		internal Guid PolicyGuid
		{
			get { return _policyGuid; }
		}

		internal List<Guid> ImportUserUniqueIDs
		{
			get { return _importUserUniqueIDs; }
		}

		/// <summary>
		/// False when the policy Guid is empty, when the list is still null (the default given to
		/// the deserializer) or when the list has no entries.
		/// </summary>
		internal bool Validate()
		{
			return _policyGuid != Guid.Empty
			       && _importUserUniqueIDs != null
			       && _importUserUniqueIDs.Count != 0;
		}
	}
}
