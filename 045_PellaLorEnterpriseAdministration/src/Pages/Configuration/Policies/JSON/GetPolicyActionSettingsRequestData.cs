/*
 * Carries what is needed to fetch a policy action's settings: the policy, action and action range
 * identifiers, the action type and the mail direction, taken from a query string or a JSON body.
 * Nothing is checked here. Callers see Guid.Empty or the numeric defaults for anything omitted.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.IO.Serialization.QueryString;
using PellaLor.Common.IO.Serialization.Web;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Resources.Text;
using BackendPlugin = PellaLor.Common.Plugin.v1;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies.JSON
{
	/// <summary>
	/// Handle serialization/deserialization of request data.
	/// </summary>
	public sealed class GetPolicyActionSettingsRequestData : IWebReadableObject
	{
		public GetPolicyActionSettingsRequestData() { }

		private Guid _policyGuid;
		internal Guid PolicyGuid
		{
			get { return _policyGuid; }
		}

		private Guid _policyActionGuid;
		internal Guid PolicyActionGuid
		{
			get { return _policyActionGuid; }
		}
		private Guid _policyActionRangeGuid;
		internal Guid PolicyActionRangeGuid
		{
			get { return _policyActionRangeGuid; }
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

		#region IWebReadableObject Members

		/// <summary>
		/// Defaults are Guid.Empty for each identifier, 1 for the mail direction and 0 for the
		/// action type. The integers are cast to their enums as read, so PolicyActionType=3 becomes
		/// (PolicyActionTypeEnum)3.
		/// </summary>
		public void QueryStringDeserialize(QueryStringReader reader)
		{
			_policyGuid = reader.ReadGuid("PolicyGuid", Guid.Empty);
			_policyActionGuid = reader.ReadGuid("PolicyActionGuid", Guid.Empty);
			_mailDirection = (BackendPlugin.MailDirectionEnum)reader.ReadInt32("MailDirection", 1);
			_policyActionType = (PolicyActionTypeEnum)reader.ReadInt32("PolicyActionType", 0);
			_policyActionRangeGuid = reader.ReadGuid("PolicyActionRangeGuid", Guid.Empty);
		}

		#endregion

		#region IJSONReadableObject Members

		/// <summary>
		/// Uses the same keys and defaults as the query-string path, including action type 0. The
		/// range request classes in this namespace default that field to 1 instead.
		/// </summary>
		public void JsonDeserialize(JsonReader reader)
		{
			reader.Deserialize(
				reader.CreateAttributeDeserializer("PolicyGuid", delegate(Guid v) { this._policyGuid = v; }, Guid.Empty, true),
				reader.CreateAttributeDeserializer("PolicyActionGuid", delegate(Guid v) { this._policyActionGuid = v; }, Guid.Empty, true),
				reader.CreateAttributeDeserializer("MailDirection", delegate(int v) { this._mailDirection = (BackendPlugin.MailDirectionEnum)v; }, 1, true),
				reader.CreateAttributeDeserializer("PolicyActionType", delegate(int v) { this._policyActionType = (PolicyActionTypeEnum)v; }, 0, true),
				reader.CreateAttributeDeserializer("PolicyActionRangeGuid", delegate(Guid v) { this._policyActionRangeGuid = v; }, Guid.Empty, true)
				);
		}

		#endregion
	}
}
