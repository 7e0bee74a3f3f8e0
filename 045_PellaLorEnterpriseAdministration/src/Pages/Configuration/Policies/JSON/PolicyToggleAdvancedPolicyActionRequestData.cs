/*
 * Reads a request that switches advanced block actions on or off for one policy and one mail
 * direction. The same three values can come from JSON through JsonDeserialize or from a query
 * string through QueryStringDeserialize. Both paths use the same names, the same defaults
 * (Guid.Empty, false, 1) and the same byte narrowing, so either source fills the fields alike.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.IO.Serialization.QueryString;
using PellaLor.Common.IO.Serialization.Web;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies.JSON
{
	public sealed class PolicyToggleAdvancedPolicyActionRequestData : IWebReadableObject
	{
		private Guid _policyGuid;
		private bool _useAdvancedBlockActions;
		private MailDirectionEnum _mailDirection;

		public PolicyToggleAdvancedPolicyActionRequestData()
		{
		}

		internal Guid PolicyGuid
		{
			get { return _policyGuid; }
		}

		internal bool UseAdvancedBlockActions
		{
			get { return _useAdvancedBlockActions; }
		}

		internal MailDirectionEnum MailDirection
		{
			get { return _mailDirection; }
		}

		public void JsonDeserialize(JsonReader reader)
		{
			// MailDirection is read as an int and cast to byte before the enum cast, so only the
			// low byte survives in the default unchecked context: 257 gives 1, and the default
			// passed is 1.
			reader.Deserialize(
				reader.CreateAttributeDeserializer("PolicyGuid", delegate(Guid v) { _policyGuid = v; }, Guid.Empty, true),
				reader.CreateAttributeDeserializer("UseAdvancedBlockActions", delegate(bool v) { _useAdvancedBlockActions = v; }, false, true),
				reader.CreateAttributeDeserializer("MailDirection", delegate(int v) { _mailDirection = (MailDirectionEnum) (byte) v; }, 1, true)
				);
		}

		public void QueryStringDeserialize(QueryStringReader reader)
		{
			_policyGuid = reader.ReadGuid("PolicyGuid", Guid.Empty);
			_useAdvancedBlockActions = reader.ReadBoolean("UseAdvancedBlockActions", false);
			// Same narrowing as the JSON path: 300 becomes 44 and -1 becomes 255 before the enum
			// cast, with 1 as the given default.
			_mailDirection = (MailDirectionEnum) (byte) reader.ReadInt32("MailDirection", 1);
		}
	}
}
