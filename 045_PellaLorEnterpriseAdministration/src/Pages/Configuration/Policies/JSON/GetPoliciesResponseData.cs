/*
 * Wraps a list of items and an edit flag into a JSON response, written as the attributes CanEdit
 * and Data.
 */
using System.Collections.Generic;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.IO.Serialization.Web;
using PellaLor.Common.Policy.Settings;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies.JSON
{
	/// <summary>
	/// Handle serialization/deserialization of response data.
	/// </summary>
	public sealed class GetPoliciesResponseData<TDATA> : IJSONWritableObject
	{
		private readonly List<TDATA> _data;
		private readonly bool _canEdit;

		/// <summary>
		/// The list reference is stored, not copied, so items added to it before JsonSerialize runs
		/// still appear in the output.
		/// </summary>
		internal GetPoliciesResponseData(List<TDATA> data, bool canEdit)
		{
			_data = data;
			_canEdit = canEdit;
		}

		#region IJSONWritableObject Members

		public void JsonSerialize(JsonWriter writer)
		{
			writer.Serialize(
				writer.CreateAttributeSerializer<bool>("CanEdit", _canEdit, true),
				writer.CreateAttributeSerializer<List<TDATA>>("Data", _data, true)
				);
		}

		#endregion
	}
}
