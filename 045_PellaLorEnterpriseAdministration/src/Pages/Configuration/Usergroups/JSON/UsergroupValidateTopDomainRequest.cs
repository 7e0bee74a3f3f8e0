/*
 * Reads, from JSON, a request to check a top domain for a given user group.
 */
using PellaLor.Common.IO.Serialization.JSON;
using System;

using PellaLor.Enterprise.Administration.Pages.Configuration.Usergroups.Dialog;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Usergroups.JSON
{
	public sealed class UsergroupValidateTopDomainRequest : IJSONReadableObject
	{
		private Guid _usergroupID;
		private string _topDomain;

		internal Guid UsergroupID
		{
			get
			{
				return _usergroupID;
			}
		}

		internal string TopDomain
		{
			get
			{
				return _topDomain;
			}
		}

		/// <summary>
		/// Returns true only when TopDomain is neither null nor empty; a key missing from the JSON
		/// leaves it null. UsergroupID is not checked here, and a whitespace-only domain passes.
		/// </summary>
		internal bool Validate()
		{
			return !string.IsNullOrEmpty(_topDomain);
		}

		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer("UsergroupID", delegate(Guid v) { _usergroupID = v; }),
				reader.CreateAttributeDeserializer("TopDomain", delegate(string v) { _topDomain = v; })
			);
		}
	}
}
