/*
 * Holds the JSON body for reconfiguring an existing policy action range: the policy, range and
 * filter identifiers, the action type, the mail direction and the range's minimum and maximum.
 * JsonDeserialize fills the fields, and Validate must run after it. Before deserializing, every
 * Guid is empty, so Validate would return false.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.IO.Serialization.Web;
using PellaLor.Common.Policy.PolicyAction;
using BackendPlugin = PellaLor.Common.Plugin.v1;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies.JSON
{
	/// <summary>
	/// Handle serialization/deserialization of request data.
	/// </summary>
	public sealed class PolicyActionRangeConfigureRequestData : IJSONReadableObject
	{
		private Guid _policyGuid;
		internal Guid PolicyGuid
		{
			get { return _policyGuid; }
		}

		private Guid _rangeGuid;
		internal Guid RangeGuid
		{
			get { return _rangeGuid; }
		}

		private Guid _filterGuid;
		internal Guid FilterGuid
		{
			get { return _filterGuid; }
		}

		private int _rangeMin;
		internal int RangeMin
		{
			get { return _rangeMin; }
		}

		private int _rangeMax;
		internal int RangeMax
		{
			get { return _rangeMax; }
		}

		private PolicyActionTypeEnum _policyActionType;
		internal PolicyActionTypeEnum PolicyActionType
		{
			get { return _policyActionType; }
		}

		private BackendPlugin.MailDirectionEnum _mailDirection;
		internal BackendPlugin.MailDirectionEnum MailDirection
		{
			get { return _mailDirection; }
		}

		#region IJSONReadableObject Members

		/// <summary>
		/// Omitted fields fall back to Guid.Empty, action type 1, mail direction 1 and the full
		/// range 0 to 100.
		/// </summary>
		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer("PolicyGuid", delegate(Guid v) { this._policyGuid = v; }, Guid.Empty, true),
				reader.CreateAttributeDeserializer("RangeGuid", delegate(Guid v) { this._rangeGuid = v; }, Guid.Empty, true),
				reader.CreateAttributeDeserializer("FilterGuid", delegate(Guid v) { this._filterGuid = v; }, Guid.Empty, true),
				reader.CreateAttributeDeserializer("PolicyActionType", delegate(int v) { this._policyActionType =(PolicyActionTypeEnum) v;}, 1, true),
				reader.CreateAttributeDeserializer("MailDirection", delegate(int v) { this._mailDirection = (BackendPlugin.MailDirectionEnum)v; }, 1, true),
				reader.CreateAttributeDeserializer("RangeMin", delegate(int v) { this._rangeMin = v; }, 0, true),
				reader.CreateAttributeDeserializer("RangeMax", delegate(int v) { this._rangeMax = v; }, 100, true)
				);
		}

		#endregion


		/// <summary>
		/// Requires a policy identifier, a range identifier and 0 &lt;= min &lt;= max &lt;= 100;
		/// the filter, action type and direction are not checked. For example, min 30 with max 20
		/// fails, min 20 with max 20 passes, and omitting both bounds gives 0 to 100, which passes.
		/// </summary>
		internal bool Validate()
		{
			return _policyGuid != Guid.Empty &&
				_rangeMin >= 0 && _rangeMin <= _rangeMax && _rangeMax <= 100 &&
				_rangeGuid != Guid.Empty;
		}
	}
}
