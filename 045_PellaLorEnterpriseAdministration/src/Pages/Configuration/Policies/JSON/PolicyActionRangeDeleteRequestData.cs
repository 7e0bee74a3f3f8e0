/*
 * Holds the JSON body for deleting a policy action range: the policy, the range, its action type
 * and its mail direction.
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
	public sealed class PolicyActionRangeDeleteRequestData : IJSONReadableObject
	{
		private Guid _policyGuid;
		internal Guid PolicyGuid
		{
			get { return _policyGuid; }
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

		private Guid _rangeGuid;
		internal Guid RangeGuid
		{
			get { return _rangeGuid; }
		}

		#region IJSONReadableObject Members

		public void JsonDeserialize(JsonReader reader)
		{
			// Action type and mail direction both default to 1 when omitted.
			reader.Deserialize(
				reader.CreateAttributeDeserializer("PolicyGuid", delegate(Guid v) { this._policyGuid = v; }, Guid.Empty, true),
				reader.CreateAttributeDeserializer("RangeGuid", delegate(Guid v) { this._rangeGuid = v; }, Guid.Empty, true),
				reader.CreateAttributeDeserializer("PolicyActionType", delegate(int v) { this._policyActionType = (PolicyActionTypeEnum)v; }, 1, true),
				reader.CreateAttributeDeserializer("MailDirection", delegate(int v) { this._mailDirection = (BackendPlugin.MailDirectionEnum)v; }, 1, true)
				);
		}

		#endregion


		/// <summary>
		/// Only the two identifiers are required; the action type and direction pass with whatever
		/// was read or defaulted. A body carrying just PolicyGuid and RangeGuid validates.
		/// </summary>
		internal bool Validate()
		{
			return _policyGuid != Guid.Empty && _rangeGuid != Guid.Empty;
		}
	}
}
