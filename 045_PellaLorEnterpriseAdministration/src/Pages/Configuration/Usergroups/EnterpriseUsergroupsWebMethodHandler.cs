/*
 * Serves the usergroup administration web methods. ProcessRequestCallback routes each call by
 * method name and HTTP verb to a static handler, which reads request values or a JSON body, checks
 * them against lists from EnterpriseCacheManager, and then either writes JSON or returns a status
 * code. Create, update, delete and criteria updates go through the current
 * IEnterpriseAdminInteraction, after which the cached policy, usergroup and user lists are
 * cleared. Every method except changeusergroup needs a system administrator; changeusergroup
 * instead checks access to the target usergroup before storing it on the context. Invalid input
 * ends with Not_Acceptable, either thrown as a JSONException or returned.
 */
namespace PellaLor.Enterprise.Administration.Pages.Configuration.Usergroups
{
	using System;
	using System.Collections.Generic;

	using PellaLor.Common.IO.Serialization.JSON;
	using PellaLor.Common.IO.Serialization.Web;
	using PellaLor.Common.Net.Http;
	using PellaLor.Common.Net.Mail;
	using PellaLor.Common.Plugin.v1.UserDirectory;
	using PellaLor.Common.UserDirectory;
	using PellaLor.Common.UserDirectory.LDAP;
	using PellaLor.Common.Web;
	using PellaLor.Common.Web.Administration;
	using PellaLor.Common.Web.Administration.Client;
	using PellaLor.Common.Web.Controls.Datagrid.JSON;
	using PellaLor.Enterprise.Administration.Controls;
	using PellaLor.Enterprise.Administration.Pages.Configuration.Usergroups.JSON;
	using PellaLor.Enterprise.Administration.Resources.Text;
	using PellaLor.Enterprise.Administration.WebMethods;
	using PellaLor.Enterprise.Data;
	using PellaLor.Enterprise.UserDirectory;
	using PellaLor.Enterprise.UserDirectory.ActiveDirectory;

	/// <summary>
	/// Enterprise usergroups web method handler
	/// </summary>
	public sealed class EnterpriseUsergroupsWebMethodHandler : EnterpriseWebMethodRequestHandler
	{
		/// <summary>
		/// Method usergroups
		/// </summary>
		private const string METHOD_USERGROUPS = "usergroups";

		/// <summary>
		/// Method organizationalunits which gets all organizational units in active directory domain
		/// </summary>
		private const string METHOD_ORGANIZATIONAL_UNITS = "organizationalunits";

		/// <summary>
		/// Method usergroup
		/// </summary>
		private const string METHOD_USERGROUP = "usergroup";

		/// <summary>
		/// Method update user list based on criteria
		/// </summary>
		private const string METHOD_UPDATE_USERLIST_BASED_ON_CRITERIA = "updateuserlistbasedoncriteria";
		
		/// <summary>
		/// Method to check wether a usergroup can be deleted or not
		/// </summary>
		private const string METHOD_CAN_DELETE_USERGROUP = "candeleteusergroup";

		/// <summary>
		/// To verify whether a super administrator can chnage the usergroup associated to him or not
		/// </summary>
		private const string METHOD_CHANGE_USERGROUP = "changeusergroup";

		/// <summary>
		/// Method to validate a top domain of a usergroup
		/// </summary>
		private const string METHOD_USERGROUP_VALIDATE_TOPDOMAIN = "validatetopdomain";

		/// <summary>
		/// Check, if a given usergroup can be deleted
		/// </summary>
		private static HttpErrorCodeEnum CanDeleteUsergroup(EnterpriseWebMethodContext handlerContext)
		{
			// Guid.Empty is the fallback for usergroupID. It is rejected below, together with the
			// default usergroup, the global usergroup and any ID not in the cached list.
			Guid usergroupID = handlerContext.GetRequestValue("usergroupID", Guid.Empty);

			var usergroupList = EnterpriseCacheManager.GetUsergroups(false);

			if (usergroupID == PluginUsergroupConstants.DEFAULT_USERGROUPID
					|| usergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID || usergroupID == Guid.Empty
					|| usergroupList.GetUsergroup(usergroupID) == null)
			{
				throw new JSONException("Invalid usergroupID", HttpErrorCodeEnum.Not_Acceptable);
			}

			// If the usergroup has users, the response lists every other usergroup except the
			// global one as SimpleUsergroup entries. If it has no users, No_Content is returned.
			var users = EnterpriseCacheManager.GetUserList(false).GetUsergroupUsers(usergroupID);

			if (users.Count != 0)
			{
				var cnt = usergroupList.Count;

				// The capacity is the full count, but at most cnt - 1 entries are added because
				// the requested usergroup itself is skipped.
				var otherUsergroups = new List<JSON.SimpleUsergroup>(cnt);

				foreach (var usergroup in usergroupList)
				{
					if (usergroup.UsergroupID != usergroupID
					    && usergroup.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
					{
						otherUsergroups.Add(new JSON.SimpleUsergroup(usergroup));
					}
				}

				return JSONHelper.OutputJSON(handlerContext, otherUsergroups);
			}

			return HttpErrorCodeEnum.No_Content;
		}

		/// <summary>
		/// Change Usergroup for super administrator
		/// </summary>
		/// <param name="handlerContext">HandlerContext</param>
		/// <returns>Http error code</returns>
		private static HttpErrorCodeEnum ChangeUsergroup(EnterpriseWebMethodContext handlerContext)
		{
			// The target is taken from UsergroupID. If that is empty, it comes from the user's
			// usergroup when UniqueUserID is set, otherwise from the policy's usergroup when
			// PolicyGuid is set. For example, with an empty UsergroupID and an unknown
			// UniqueUserID, the else-if is never reached, so the ID stays empty and the result is
			// Not_Acceptable even if PolicyGuid is valid.
			var req = JSONHelper.FromJSON<ChangeUsergroupRequest>(handlerContext);

			if (req != null)
			{
				var usergroupID = req.UsergroupID;

				if (usergroupID == Guid.Empty)
				{
					if (req.UniqueUserID != Guid.Empty)
					{
						var userList = EnterpriseCacheManager.GetUserList(true);

						var user = userList.GetUser(req.UniqueUserID);

						if (user != null)
						{
							usergroupID = user.UsergroupID;
						}
					}
					else if (req.PolicyGuid != Guid.Empty)
					{
						var policyList = EnterpriseCacheManager.GetPolicyList(true);

						var policy = policyList.GetPolicy(req.PolicyGuid);

						if (policy != null)
						{
							usergroupID = policy.UsergroupID;
						}						
					}
				}

				if (usergroupID != Guid.Empty)
				{
					var usergroupList = EnterpriseCacheManager.GetUsergroups(true);

					var usergroup = usergroupList.GetUsergroup(usergroupID);

					// The usergroup must exist and the caller must be allowed to access it.
					// Storing it in handlerContext.UsergroupID is the method's only effect.
					if (usergroup != null && IsAllowedAccessToUsergroup(handlerContext, usergroupID))
					{
						handlerContext.UsergroupID = usergroupID;

						return HttpErrorCodeEnum.No_Content;
					}
				}
			}

			return HttpErrorCodeEnum.Not_Acceptable;
		}

		/// <summary>
		/// To check the valid security type
		/// </summary>
		/// <param name="handlerContext">Handler Context</param>
		/// <param name="usergroupID">Usergroup ID</param>
		/// <returns>Check</returns>
		private static bool IsAllowedAccessToUsergroup(EnterpriseWebMethodContext handlerContext, Guid usergroupID)
		{
			// A usergroup administrator or an operator may only reach their own usergroup, and a
			// system administrator may reach any. Every other security type falls through to
			// false.
			switch (handlerContext.UserSecurityType)
			{
				case SecurityTypeEnum.UsergroupAdministrator:
				case SecurityTypeEnum.Operator:
					return usergroupID == handlerContext.UserUsergroupID;

				case SecurityTypeEnum.SystemAdministrator:
					return true;
			}

			return false;
		}

		/// <summary>
		/// To create Usergroup
		/// </summary>
		/// <param name="handlerContext">HandlerContext</param>
		/// <returns>Http error code</returns>
		private static HttpErrorCodeEnum CreateUsergroup(EnterpriseWebMethodContext handlerContext)
		{
			var newUsergroup = JSONHelper.FromJSON<Common.UserDirectory.Usergroup>(handlerContext);

			if (newUsergroup != null)
			{
				var usergroupList = EnterpriseCacheManager.GetUsergroups(true);

				// Creation requires the usergroup to pass its own Validate and its ID to be absent
				// from the cached list. Otherwise, or on a null body, a JSONException is thrown.
				if (newUsergroup.Validate() && usergroupList.GetUsergroup(newUsergroup.UsergroupID) == null)
				{
					ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.CreateUsergroup(newUsergroup);

					// The caches are cleared after the write so that later requests do not reuse
					// lists read before it.
					EnterpriseCacheManager.ClearPolicyList();
					EnterpriseCacheManager.ClearUsergroups();
					EnterpriseCacheManager.ClearUserList();

					return HttpErrorCodeEnum.No_Content;
				}
			}

			throw new JSONException("Failed to validate usergroup", HttpErrorCodeEnum.Not_Acceptable);
		}

		/// <summary>
		/// Delete usergroup
		/// </summary>
		/// <param name="handlerContext">HandlerContext</param>
		/// <returns>Http error code</returns>
		private static HttpErrorCodeEnum DeleteUsergroup(EnterpriseWebMethodContext handlerContext)
		{
			DeleteUsergroupRequest request = WebObjectSerializer.Deserialize<DeleteUsergroupRequest>(
					handlerContext.Context, true);

			// The empty, default and global IDs are refused with a JSONException. An ID that is no
			// longer in the list returns No_Content without any change, so repeating a delete
			// still succeeds.
			if (request.UsergroupID != Guid.Empty && request.UsergroupID != PluginUsergroupConstants.DEFAULT_USERGROUPID
					&& request.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
			{
				var usergroupList = EnterpriseCacheManager.GetUsergroups(false);

				if (usergroupList.GetUsergroup(request.UsergroupID) == null)
				{
					return HttpErrorCodeEnum.No_Content;
				}
				
				// With a move target, which must exist, every user of the deleted usergroup is
				// moved to the target and to the target's default policy. Without one, the users
				// are flagged for deletion, except under Active Directory, where they are left
				// unchanged.
				if (request.MoveMailboxesToUsergroupID != Guid.Empty)
				{
					if (usergroupList.GetUsergroup(request.MoveMailboxesToUsergroupID) == null)
					{
						throw new JSONException("Failed to retrieve usergroup where mailboxes should be moved to", HttpErrorCodeEnum.Not_Acceptable);
					}

					var newPolicyGUID = EnterpriseCacheManager.GetPolicyList(true).GetDefaultPolicy(
							request.MoveMailboxesToUsergroupID).PolicyGuid;

					var users = EnterpriseCacheManager.GetUserList(true).GetUsergroupUsers(request.UsergroupID);

					foreach (IEnterpriseUser user in users)
					{
						user.UsergroupID = request.MoveMailboxesToUsergroupID;
						user.PolicyGUID = newPolicyGUID;
					}

					EnterpriseCacheManager.SetUserList(users, true);
				}
				else
				{
					// In this branch the user list is fetched with false, while the move branch
					// above uses true.
					if (EnterpriseCacheManager.GetInstallationDetails(false).UserDirectoryType != UserDirectoryTypeEnum.ActiveDirectory)
					{
						var users = EnterpriseCacheManager.GetUserList(false).GetUsergroupUsers(request.UsergroupID);

						foreach (IEnterpriseUser user in users)
						{
							user.SetDeleteFlag();
						}

						EnterpriseCacheManager.SetUserList(users, true);
					}
				}

				// The usergroup is deleted only after its users have been moved or flagged.
				// Afterwards all four caches are cleared, including the notification list.
				IAdminInteraction interaction = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current;

				interaction.DeleteUsergroup(request.UsergroupID);
				
				EnterpriseCacheManager.ClearUserList();
				EnterpriseCacheManager.ClearUsergroups();
				EnterpriseCacheManager.ClearPolicyList();
				EnterpriseCacheManager.ClearNotificationList();

				return HttpErrorCodeEnum.No_Content;
			}

			throw new JSONException("Failed to validate usergroup", HttpErrorCodeEnum.Not_Acceptable);
		}

		/// <summary>
		/// Gets a list of the organizational units on the domain
		/// </summary>
		/// <param name="handlerContext">Context</param>
		/// <returns>Http error code</returns>
		private static HttpErrorCodeEnum GetOrganizationalUnits(EnterpriseWebMethodContext handlerContext)
		{
			// The units are copied into a new list so that sorting does not reorder the collection
			// held by the cached settings.
			List<ActiveDirectoryUnitInformation> unit = new List<ActiveDirectoryUnitInformation>((EnterpriseCacheManager.GetUserDirectorySettings(true) as EnterpriseActiveDirectoryUserDirectorySettings).OrganizationalUnits);

			// Paths with fewer comma-separated parts sort first. When the part counts are equal,
			// the parts are compared from the last one backwards using the invariant culture. For
			// example, "OU=B,DC=x" (2 parts) comes before "OU=A,OU=C,DC=x" (3 parts). "OU=B,DC=x"
			// and "OU=A,DC=x" tie on "DC=x", so they are then ordered by "OU=A" before "OU=B".
			unit.Sort(delegate(ActiveDirectoryUnitInformation p1, ActiveDirectoryUnitInformation p2)
			{
				string[] p = p1.AdsPath.Split(',');
				string[] q = p2.AdsPath.Split(',');
				int cmp = p.Length.CompareTo(q.Length);

				if (cmp == 0)
				{
					var i = p.Length;

					while (i != 0)
					{
						i--;

						cmp = string.Compare(p[i], q[i], StringComparison.InvariantCulture);

						if (cmp != 0)
						{
							break;
						}
					}
				}

				return cmp;
			});

			return JSONHelper.OutputJSON(handlerContext, new OrganizationalUnitsTree(unit));
		}

		/// <summary>
		/// Gets the target usergroup
		/// </summary>
		/// <param name="handlerContext">Context</param>
		/// <returns>Http error code</returns>
		private static HttpErrorCodeEnum GetUsergroup(EnterpriseWebMethodContext handlerContext)
		{
			Guid usergroupID = handlerContext.GetRequestValue("usergroupID", Guid.Empty);

			// When no usergroupID is given, the response is a new usergroup created from the
			// global usergroup as a template, not an error.
			if (usergroupID == Guid.Empty)
			{
				return JSONHelper.OutputJSON(handlerContext, Common.UserDirectory.Usergroup.CreateFromTemplate(
						EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(
								PluginUsergroupConstants.GLOBAL_USERGROUPID)));
			}

			IUsergroup usergroup = EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(usergroupID);

			if (usergroup != null)
			{
				return JSONHelper.OutputJSON(handlerContext, usergroup);
			}

			throw new JSONException("UsergroupID not found", HttpErrorCodeEnum.Not_Acceptable);
		}

		/// <summary>
		/// Gets all usergroups
		/// </summary>
		/// <param name="handlerContext">Context</param>
		/// <returns>Http error code</returns>
		private static HttpErrorCodeEnum GetUsergroups(EnterpriseWebMethodContext handlerContext)
		{
			var req = DataGridDataRequest.Create<DataGridDataRequest>(handlerContext);

			var usergroupList = EnterpriseCacheManager.GetUsergroups(true);

			// The global usergroup is excluded from the grid, which is why the capacity is one
			// less than the cached count.
			var usergroups = new List<IUsergroup>(usergroupList.Count - 1);

			foreach (var usergroup in usergroupList)
			{
				if (usergroup.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
				{
					usergroups.Add(usergroup);
				}
			}

			var installation = EnterpriseCacheManager.GetInstallationDetails(true);

			// The grid data is built from the filtered usergroups, the installation's user
			// directory type and the datagrid request read above.
			return JSONHelper.OutputJSON(handlerContext, UsergroupGridDataList.Create(usergroups,
					installation.UserDirectoryType, req));
		}

		/// <summary>
		/// To set updated values of the target Usergroup
		/// </summary>
		/// <param name="handlerContext">HandlerContext</param>
		/// <returns>Http error code</returns>
		private static HttpErrorCodeEnum SetUsergroup(EnterpriseWebMethodContext handlerContext)
		{
			var usergroup = JSONHelper.FromJSON<Common.UserDirectory.Usergroup>(handlerContext);

			if (usergroup != null)
			{
				var usergroupList = EnterpriseCacheManager.GetUsergroups(true);
				
				// Unlike creation, an update requires the usergroup ID to exist already.
				if (usergroup.Validate() && usergroupList.GetUsergroup(usergroup.UsergroupID) != null)
				{
					ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.UpdateUsergroup(usergroup);

					EnterpriseCacheManager.ClearPolicyList();
					EnterpriseCacheManager.ClearUsergroups();
					EnterpriseCacheManager.ClearUserList();

					return HttpErrorCodeEnum.No_Content;
				}
			}

			throw new JSONException("Failed to validate usergroup", HttpErrorCodeEnum.Not_Acceptable);
		}

		/// <summary>
		/// To update a list of the user, based on criteria
		/// </summary>
		/// <param name="handlerContext">HandlerContext</param>
		/// <returns>Http error code</returns>
		private static HttpErrorCodeEnum UpdateUserlistBasedOnCriteria(EnterpriseWebMethodContext handlerContext)
		{
			Guid usergroupID = handlerContext.GetRequestValue("usergroupID", Guid.Empty);
			
			// Only the presence of an ID is checked, not whether the usergroup exists. The
			// criteria update is passed to the admin interaction with false as its second
			// argument.
			if(usergroupID != Guid.Empty)
			{
				ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.UpdateUserListBasedOnCriteria(usergroupID, false);

				// The same four caches as after a delete are cleared, because the update can
				// change users, policies and notifications.
				EnterpriseCacheManager.ClearPolicyList();
				EnterpriseCacheManager.ClearUsergroups();
				EnterpriseCacheManager.ClearUserList();
				EnterpriseCacheManager.ClearNotificationList();

				return HttpErrorCodeEnum.No_Content;
			}

			throw new JSONException("UsergroupID not found", HttpErrorCodeEnum.Not_Acceptable);
		}

		/// <summary>
		/// Method to Validate TopDomain
		/// </summary>
		/// <param name="handlerContext">Context</param>
		/// <returns>Http error code</returns>
		private static HttpErrorCodeEnum UsergroupValidateTopDomain(EnterpriseWebMethodContext handlerContext)
		{
			var prot = JSONHelper.FromJSON<UsergroupValidateTopDomainRequest>(handlerContext);

			// If validation fails, Not_Acceptable is returned without an exception. A top domain
			// of "*" skips the checks below and is accepted.
			if (prot.Validate())
			{
				if (prot.TopDomain != "*")
				{
					// wild card verification
					if (!MailStrategy.ValidateWildcardDomain(prot.TopDomain))
					{
						// The domain must pass the wildcard-domain check before it is compared
						// with the other usergroups.
						throw new JSONException(EnterpriseConfigureUsergroupTextResources.GetText(
								handlerContext.LanguageID, 33), HttpErrorCodeEnum.Not_Acceptable);
					}
					
					// wild card conflicting with other usergroup's verification
					
					List<string> TopDomains = new List<string>();

					var usergroupList = EnterpriseCacheManager.GetUsergroups(true);

					// Only other usergroups' top domains are gathered, so a usergroup may keep its
					// own domains. List.Contains compares strings exactly and case-sensitively, so
					// "A.com" does not clash with "a.com".
					foreach (IUsergroup usergroup in usergroupList)
					{
						if (prot.UsergroupID != usergroup.UsergroupID)
						{
							TopDomains.AddRange(usergroup.TopDomains);
						}
					}

					if (TopDomains.Contains(prot.TopDomain))
					{
						throw new JSONException(EnterpriseConfigureUsergroupTextResources.GetText(
								handlerContext.LanguageID, 34), HttpErrorCodeEnum.Not_Acceptable);
					}
				}

				return HttpErrorCodeEnum.No_Content;
			}

			return HttpErrorCodeEnum.Not_Acceptable;
		}

		/// <summary>
		/// Gets the supported webmethods
		/// </summary>
		public override string[] SupportedWebMethodNames
		{
			get
			{
				// Each name listed here has a matching case in ProcessRequestCallback.
				return new string[]
				{
					METHOD_USERGROUPS,
					METHOD_ORGANIZATIONAL_UNITS,
					METHOD_USERGROUP,
					METHOD_UPDATE_USERLIST_BASED_ON_CRITERIA,
					METHOD_CAN_DELETE_USERGROUP,
					METHOD_CHANGE_USERGROUP,
					METHOD_USERGROUP_VALIDATE_TOPDOMAIN
				};
			}
		}

		/// <summary>
		/// Process request
		/// </summary>
		/// <param name="handlerContext">Handler context</param>
		/// <returns>Http error code</returns>
		protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
		{
			// All methods except changeusergroup require a system administrator, which is stricter
			// than the UsergroupAdministrator level in RequiredSecurityType. changeusergroup
			// relies on IsAllowedAccessToUsergroup instead.
			if (handlerContext.ContextName != METHOD_CHANGE_USERGROUP
					&& handlerContext.UserSecurityType != SecurityTypeEnum.SystemAdministrator)
			{
				return HttpErrorCodeEnum.Unauthorized;
			}

			switch (handlerContext.ContextName)
			{
				case METHOD_USERGROUPS:
					return GetUsergroups(handlerContext);

				case METHOD_ORGANIZATIONAL_UNITS:
					return GetOrganizationalUnits(handlerContext);
					
				case METHOD_USERGROUP:
					// The usergroup method maps GET to read, POST to create, PUT to update and
					// DELETE to delete. Any other verb breaks out to Method_Not_Allowed.
					switch (handlerContext.HttpVerb)
					{
						case HttpVerbEnum.GET:
							return GetUsergroup(handlerContext);

						case HttpVerbEnum.POST:
							return CreateUsergroup(handlerContext);

						case HttpVerbEnum.PUT:
							return SetUsergroup(handlerContext);

						case HttpVerbEnum.DELETE:
							return DeleteUsergroup(handlerContext);
					}

					break;

				case METHOD_UPDATE_USERLIST_BASED_ON_CRITERIA:
					return UpdateUserlistBasedOnCriteria(handlerContext);

				case METHOD_CAN_DELETE_USERGROUP:
					return CanDeleteUsergroup(handlerContext);

				case METHOD_CHANGE_USERGROUP:
					// changeusergroup accepts only PUT.
					switch (handlerContext.HttpVerb)
					{
						case HttpVerbEnum.PUT:
							return ChangeUsergroup(handlerContext);
					}
					break;

				case METHOD_USERGROUP_VALIDATE_TOPDOMAIN:
					switch (handlerContext.HttpVerb)
					{
						// validatetopdomain accepts only POST, because it reads its input from a
						// JSON body.
						case HttpVerbEnum.POST:
							return UsergroupValidateTopDomain(handlerContext);
					}
					break;

				default:
					// An unknown method name gives Not_Found, whereas a known name with an
					// unsupported verb reaches the Method_Not_Allowed return below.
					return HttpErrorCodeEnum.Not_Found;
			}

			return HttpErrorCodeEnum.Method_Not_Allowed;
		}

		/// <summary>
		/// Required security type
		/// </summary>
		public override SecurityTypeEnum RequiredSecurityType
		{
			get
			{
				// This level sits below the SystemAdministrator check in ProcessRequestCallback,
				// which applies to every method except changeusergroup.
				return SecurityTypeEnum.UsergroupAdministrator;
			}
		}

		/// <summary>
		/// Requires authentication or not
		/// </summary>
		public override bool RequiresAuthentication
		{
			get
			{
				return true;
			}
		}
	}
}
