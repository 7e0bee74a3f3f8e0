/*
 * Packs one policy search result for the client: the internal constructor fixes four values, and
 * JsonSerialize writes them as the ResultCount, UniqueUserID, PolicyGuid and Data attributes, in
 * that order.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies.JSON
{
	public sealed class PolicySearchResponseData : IJSONWritableObject
	{
		private readonly int _resultCount;
		private readonly Guid _policyGuid;
		private readonly string _data;
		private readonly Guid _uniqueUserID;

		/// <summary>
		/// The parameters run count, user, policy, data, which is not the field order, so callers
		/// must match this signature and not the field list.
		/// </summary>
		internal PolicySearchResponseData(int resultCount, Guid uniqueUserID, Guid policyGuid, string data)
		{
			_resultCount = resultCount;
			_uniqueUserID = uniqueUserID;
			_policyGuid = policyGuid;
			_data = data;
		}

		#region IJSONWritableObject Members

		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer("ResultCount", _resultCount, true),
				writer.CreateAttributeSerializer("UniqueUserID", _uniqueUserID, true),
				writer.CreateAttributeSerializer("PolicyGuid", _policyGuid, true),
				writer.CreateAttributeSerializer("Data", _data, true));
		}

		#endregion
	}
}
