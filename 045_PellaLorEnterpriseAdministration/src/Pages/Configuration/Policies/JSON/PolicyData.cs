/*
 * Represents one policy in JSON, built from PolicySettings by copying its identifier, default flag
 * and name. Writing emits all three values, but reading accepts only Name. A deserialized instance
 * therefore keeps Guid.Empty and false for the other two.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Policy.Settings;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies.JSON
{
	/// <summary>
	/// Handle serialization/deserialization of request/response data.
	/// </summary>
	public sealed class PolicyData : IJSONSerializableObject
	{
		private string _name;
		/// <summary>
		/// These fields are readonly, so only the PolicySettings constructor can set them; JSON
		/// input can never change them.
		/// </summary>
		private readonly bool _isDefault;
		private readonly Guid _policyGuid;

		public Guid PolicyGuid
		{
			get { return _policyGuid; }
		}

		public bool IsDefault
		{
			get { return _isDefault; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Leaves the identifier empty and IsDefault false; only Name can be filled in afterwards.
		/// </summary>
		public PolicyData() { }
		public PolicyData(PolicySettings settings)
		{
			this._policyGuid = settings.PolicyGuid;
			this._isDefault = settings.IsDefault;
			this._name = settings.Name;
		}

		#region IJSONWritableObject Members

		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("PolicyGuid", _policyGuid, true),
				writer.CreateAttributeSerializer<string>("Name", Name, true),
				writer.CreateAttributeSerializer<bool>("IsDefault", _isDefault, true)
				);
		}

		#endregion

		#region IJSONReadableObject Members

		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer("Name", delegate(string v) { this._name = v; }, null, true)
				);
		}

		#endregion
	}
}
