/*
 * Holds the JSON body for creating a policy: its name and, optionally, a policy to copy from.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies.JSON
{
	/// <summary>
	/// Handle serialization/deserialization of request data.
	/// </summary>
	public sealed class PolicyCreateRequestData : IJSONReadableObject
	{
		private string _name;
		private Guid _copyFromPolicyGuid = Guid.Empty;

		internal string Name
		{
			get { return _name; }
		}

		internal Guid CopyFromPolicyGuid
		{
			get { return _copyFromPolicyGuid; }
		}

		#region IJSONReadableObject Members

		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer("Name", delegate(string v) { this._name = v; }, null, true),
				reader.CreateAttributeDeserializer("CopyFromPolicyGuid", delegate(Guid v) { this._copyFromPolicyGuid = v; }, Guid.Empty, true)
				);
		}

		#endregion


		/// <summary>
		/// Only a null or empty name fails, so a name made of spaces passes. CopyFromPolicyGuid is
		/// never checked, and Guid.Empty is accepted.
		/// </summary>
		internal bool Validate()
		{
			return !string.IsNullOrEmpty(_name);
		}

	}
}
