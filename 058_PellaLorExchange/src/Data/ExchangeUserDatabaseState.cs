/*
 * Holds one user's stored database state, as returned through the out parameter of
 * GetUserDBStateByUniqueID, in seven readonly fields that only the constructor sets, so a caller
 * cannot reassign them afterward.
 */
using System;

using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Filter;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Net.Distributed.Messaging.Data;
using PellaLor.Enterprise.Policy;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Exchange.Data
{
	/// <summary>
	/// Structure of user's state in the Exchange database.
	/// </summary>
	public sealed class ExchangeUserDatabaseState
	{
		public readonly Guid UniqueID;
		public readonly UserStateEnum Userstate;
		public readonly Guid UsergroupID;
		public readonly Guid PolicyGUID;
		public readonly Guid UserConfigurationPolicyGUID;
		public readonly int LanguageID;

		public readonly SecurityTypeEnum SecurityType;

		/// <summary>
		/// Copies each argument straight into its field without any checks, so Guid.Empty IDs or
		/// any language number are kept exactly as passed in.
		/// </summary>
		public ExchangeUserDatabaseState(Guid uniqueID, UserStateEnum userstate, Guid usergroupID, Guid policyGUID, Guid userConfigurationPolicyGUID, int languageID, SecurityTypeEnum securityType) {
			UniqueID = uniqueID;
			Userstate = userstate;
			UsergroupID = usergroupID;
			PolicyGUID = policyGUID;
			UserConfigurationPolicyGUID = userConfigurationPolicyGUID;
			LanguageID = languageID;
			SecurityType = securityType;
		}
	}
}
