/*
 * Request context for administration pages that gets the user's identity and security type from
 * EnterpriseSecurityManager. Solution administrators may choose the active usergroup, kept in the
 * "usergroupID" cookie value. Other users are held to their own usergroup, and each read rewrites
 * the cookie to it. Permitted administrators may act on another user named by the "uid" request
 * value.
 */
using System;
using System.Web;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls.ClientCookieData;
using PellaLor.Enterprise.Administration.Controls;

namespace PellaLor.Enterprise.Administration
{
	public class EnterpriseRequestHandlerContext : RequestHandlerContext
	{
		public const string GET_REQUEST_USERGROUP_IDENTIFIER = "ug";
		public const string GET_REQUEST_USERID_IDENTIFIER = "uid";

		protected EnterpriseRequestHandlerContext(string contextName, HttpContext context) : base(contextName, context)
		{ }

		/// <summary>
		/// Subclasses return false to keep a chosen usergroup instead of being switched to the
		/// default one.
		/// </summary>
		protected virtual bool OverrideUsergroupID()
		{ return true; }

		public override ClientCookieDataManager ClientCookieData
		{
			get
			{ return EnterpriseSecurityManager.GetClientDataManager(Context); }
		}

		/// <summary>
		/// Logging out clears the cookie values, the authentication ticket and the session, so no
		/// stale identity remains.
		/// </summary>
		public void PerformLogOut()
		{
			ClientCookieData.RemoveValue("uniqueID", false);
			ClientCookieData.RemoveValue("securityType", false);

			EnterpriseSecurityManager.DeleteAuthenticationTicket(Context);
			EnterpriseSessionManagement.RemoveSession(Context);
		}

		public override void DisableCompression()
		{ Context.Items["httpcompress.attemptedinstall"] = string.Empty; }

		public override Guid UniqueUserID
		{
			get
			{
				// An Administrator passing the uid of a user in their own usergroup gets that
				// user. A user from another usergroup, an unknown uid or no uid gives the caller's
				// own ID, and a SolutionAdministrator may target any known user.
				if (UsergroupAdministrationAllowed)
				{
					Guid userUniqueID = GetRequestValue(GET_REQUEST_USERID_IDENTIFIER, Guid.Empty);
					if (userUniqueID != Guid.Empty)
					{
						IPluginUser user = EnterpriseCacheManager.GetUserList(true).GetUser(userUniqueID);
						if (user != null)
						{
							// Any other security type falls through to the caller's own ID.
							switch (UserSecurityType)
							{
								case SecurityTypeEnum.Administrator:
									if (user.UsergroupID != EnterpriseSecurityManager.GetUserGroupID())
										break;
									else
										return user.UniqueID;

								case SecurityTypeEnum.SolutionAdministrator:
									return user.UniqueID;
							}
						}
					}
				}
				return EnterpriseSecurityManager.GetUserUniqueID();
			}
		}

		public override SecurityTypeEnum UserSecurityType
		{
			get
			{ return EnterpriseSecurityManager.GetUserSecurityType(); }
		}

		public override Guid UserUsergroupID
		{
			get
			{ return EnterpriseSecurityManager.GetUserGroupID(); }
		}

		public bool UsergroupAdministrationAllowed
		{
			get
			{
				SecurityTypeEnum securityType = UserSecurityType;
				// A SolutionAdministrator always qualifies; an Administrator qualifies only while
				// the active usergroup equals their own.
				return (securityType == SecurityTypeEnum.SolutionAdministrator) ||
					((securityType == SecurityTypeEnum.Administrator) &&
					(UsergroupID == EnterpriseSecurityManager.GetUserGroupID()));
			}
		}

		public override Guid UsergroupID
		{
			get
			{
				if (EnterpriseSecurityManager.IsSolutionAdministrator)
				{
					IUsergroupList usergroups = EnterpriseCacheManager.GetUsergroups(true);

					if ((usergroups.Count == 2) && OverrideUsergroupID())
					{
						// since there are just the default and root usergroup, switch to default usergroup
						ClientCookieData.WriteGuid("usergroupID", PluginUsergroupConstants.DEFAULT_USERGROUPID, false);
						return PluginUsergroupConstants.DEFAULT_USERGROUPID;
					}

					// With no cookie value the default is Guid.Empty, which falls back to the
					// administrator's own usergroup.
					Guid usergroupID = ClientCookieData.GetGuid("usergroupID", Guid.Empty, TriState.NotSpecified);
					if (usergroupID != Guid.Empty)
						return usergroupID;

					return EnterpriseSecurityManager.GetUserGroupID();
				}
				else
				{
					// The cookie is rewritten on every read, so a changed cookie value cannot
					// select another usergroup.
					Guid usergroupID = EnterpriseSecurityManager.GetUserGroupID();
					ClientCookieData.WriteGuid("usergroupID", usergroupID, false);
					return usergroupID;
				}
			}

			set
			{
				// For users who are not solution administrators the setter does nothing; the
				// getter alone decides their usergroup.
				if (EnterpriseSecurityManager.IsSolutionAdministrator)
				{
					IUsergroupList usergroups = EnterpriseCacheManager.GetUsergroups(true);

					if ((usergroups.Count == 2) && OverrideUsergroupID())
						// since there are just the default and root usergroup, switch to default usergroup
						ClientCookieData.WriteGuid("usergroupID", PluginUsergroupConstants.DEFAULT_USERGROUPID, false);
					else
						ClientCookieData.WriteGuid("usergroupID", value, false);
				}
			}
		}
	}
}
