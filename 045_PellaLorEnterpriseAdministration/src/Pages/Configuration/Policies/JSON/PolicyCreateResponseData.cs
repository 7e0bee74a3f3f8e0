using System;
using PellaLor.Common.Diagnostics.Trace.Log;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.IO.Serialization.Web;
using PellaLor.Common.IO.Streams;
using PellaLor.Common.Policy.Models;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Policy.SpamCondition;
using PellaLor.Common.Tools.JSON;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies.JSON
{
	/// <summary>
	/// Handle serialization/deserialization of response data.
	/// </summary>
	public sealed class PolicyCreateResponseData : IJSONWritableObject
	{
		private readonly Guid _policyGuid;

		/// <summary>
		/// Holds the Guid of the policy that was just created so the client can refer to it.
		/// </summary>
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
