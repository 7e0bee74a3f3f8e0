/*
 * Two login-assistant cookie records that share the base's encrypted username and usergroup
 * format. One is written persistently under "rl", the other under "rlt" as a non-persistent
 * cookie.
 */
using System;
using PellaLor.Common.IO;
using PellaLor.Common.Security;
using PellaLor.Common.Web.Controls.ClientCookieData;

namespace PellaLor.Enterprise.Administration.Controls
{
	public sealed class EnterpriseLoginAssistantData : EnterpriseLoginAssistantDataBase
	{
		public EnterpriseLoginAssistantData() : base("rl", true)
		{ }

		public EnterpriseLoginAssistantData(string username, Guid usergroupID) : base(username, usergroupID, "rl", true)
		{ }
	}

	public sealed class EnterpriseTemporaryLoginAssistantData : EnterpriseLoginAssistantDataBase
	{
		public EnterpriseTemporaryLoginAssistantData() : base("rlt", false)
		{ }

		public EnterpriseTemporaryLoginAssistantData(string username, Guid usergroupID) : base(username, usergroupID, "rlt", false)
		{ }
	}
}
