/*
 * Holds a request, read from JSON, that names a user group, a unique user and a policy by their
 * GUIDs. The values are exposed read-only within this assembly.
 */
using PellaLor.Common.IO.Serialization.JSON;
using System;

using PellaLor.Enterprise.Administration.Pages.Configuration.Usergroups.Dialog;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Usergroups.JSON
{
	public sealed class ChangeUsergroupRequest : IJSONReadableObject
	{
		private Guid _usergroupID;
		private Guid _uniqueUserID;
		private Guid _policyGuid;

		/// <summary>
		/// All three IDs start as Guid.Empty, _policyGuid through default field initialization. A
		/// key missing from the JSON therefore leaves Guid.Empty in place rather than raising an
		/// error.
		/// </summary>
		public ChangeUsergroupRequest()
		{
			_usergroupID = Guid.Empty;
			_uniqueUserID = Guid.Empty;
		}

		internal Guid UsergroupID
		{
			get
			{
				return _usergroupID;
			}
		}

		internal Guid UniqueUserID
		{
			get
			{
				return _uniqueUserID;
			}
		}

		internal Guid PolicyGuid
		{
			get
			{
				return _policyGuid;
			}
		}

		/// <summary>
		/// Each key is paired with a setter delegate that stores the parsed Guid. The key names
		/// here form the contract with the sender.
		/// </summary>
		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer("UsergroupID", delegate(Guid v) { _usergroupID = v; }),
				reader.CreateAttributeDeserializer("UniqueUserID", delegate(Guid v) { _uniqueUserID = v; }),
				reader.CreateAttributeDeserializer("PolicyGuid", delegate(Guid v) { _policyGuid = v; })
			);
		}
	}
}
