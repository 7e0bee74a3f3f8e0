/*
 * Sends back the identifier of a newly created policy as the single JSON attribute PolicyGuid.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.IO.Serialization.Web;
using PellaLor.Common.Policy.Settings;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies.JSON
{
	/// <summary>
	/// Handle serialization/deserialization of response data.
	/// </summary>
	public sealed class PolicyCreateResponseData : IJSONWritableObject
	{
		private readonly Guid _policyGuid;

		internal PolicyCreateResponseData(Guid policyGuid)
		{
			_policyGuid = policyGuid;
		}

		#region IJSONWritableObject Members

		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("PolicyGuid", _policyGuid, true)
				);
		}

		#endregion
	}
}
