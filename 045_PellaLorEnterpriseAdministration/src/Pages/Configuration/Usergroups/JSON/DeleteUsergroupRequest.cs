/*
 * Carries the user group to delete and the user group that receives its mailboxes. The values can
 * be read either from a JSON body or from the query string.
 */
using System;

using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.IO.Serialization.QueryString;

using PellaLor.Enterprise.Administration.Pages.Configuration.Usergroups.Dialog;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Usergroups.JSON
{
	public sealed class DeleteUsergroupRequest : IJSONReadableObject, IQueryStringReadableObject
	{
		private Guid _usergroupID;
		private Guid _moveMailboxesToUsergroupID;

		/// <summary>
		/// Both GUIDs keep their default value, Guid.Empty, until one of the deserializers sets
		/// them.
		/// </summary>
		public DeleteUsergroupRequest()
		{
		}

		internal Guid UsergroupID
		{
			get
			{
				return _usergroupID;
			}
		}

		internal Guid MoveMailboxesToUsergroupID
		{
			get
			{
				return _moveMailboxesToUsergroupID;
			}
		}

		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
					reader.CreateAttributeDeserializer("UsergroupID", delegate(Guid v) { _usergroupID = v; }),
					reader.CreateAttributeDeserializer("MoveMailboxesToUsergroupID", delegate(Guid v) { _moveMailboxesToUsergroupID = v; })
				);
		}

		/// <summary>
		/// Each ReadGuid call passes Guid.Empty as the fallback. The query-string key strings are
		/// written separately from the JSON ones, so editing one set does not change the other.
		/// </summary>
		public void QueryStringDeserialize(QueryStringReader reader)
		{
			_usergroupID = reader.ReadGuid("UsergroupID", Guid.Empty);
			_moveMailboxesToUsergroupID = reader.ReadGuid("MoveMailboxestoUsergroupID", Guid.Empty);
		}
	}
}
