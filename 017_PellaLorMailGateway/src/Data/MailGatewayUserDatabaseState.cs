/*
 * Holds an immutable snapshot of one user's database state, which GetUserDBStateByUniqueID returns
 * through its out parameter.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Reflection;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.MailGateway.Data
{
	/// <summary>
	/// Summary description for MailGatewayUserDatabaseState.
	/// </summary>
	public sealed class MailGatewayUserDatabaseState
	{
		public readonly Guid UniqueID;
		public readonly UserStateEnum Userstate;
		public readonly Guid UsergroupID;
		public readonly Guid PolicyGUID;
		public readonly Guid UserConfigurationPolicyGUID;
		public readonly int LanguageID;
		public readonly SecurityTypeEnum SecurityType;

		/// <summary>
		/// Copies its seven arguments into readonly fields in order, without checking them.
		/// </summary>
		public MailGatewayUserDatabaseState(Guid uniqueID, UserStateEnum userstate, Guid usergroupID, Guid policyGUID, Guid userConfigurationPolicyGUID, int languageID, SecurityTypeEnum securityType)
		{
			this.UniqueID = uniqueID;
			this.Userstate = userstate;
			this.UsergroupID = usergroupID;
			this.PolicyGUID = policyGUID;
			this.UserConfigurationPolicyGUID = userConfigurationPolicyGUID;
			this.LanguageID = languageID;
			this.SecurityType = securityType;
		}
	}
}
