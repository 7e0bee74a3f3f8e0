/*
 * Extends the shared login web methods with three POST calls: forgot password, reset password and
 * fetching a user's user group. SupportedWebMethodNames appends the three names to the base list,
 * and ProcessRequestCallback dispatches on the context name. Other verbs on these names get Method
 * Not Allowed, and all other names go to the base handler. Each call reads and validates its JSON
 * request, then works on the cached user and user group lists from EnterpriseCacheManager. A reset
 * password is written back with SetUserList, while a regenerated password is followed by clearing
 * the cached user list.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Security;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Web.Controls.FormValidation;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Pages.Login;
using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.UserDirectory.DatabaseDirectory;
using PellaLor.MailGateway.Administration.Pages.Login.JSON;
using PellaLor.MailGateway.Administration.Resources.Text;
using PellaLor.MailGateway.Security;
using PellaLor.MailGateway.UserDirectory;
using PellaLor.MailGateway.UserDirectory.DatabaseDirectory;

namespace PellaLor.MailGateway.Administration.Pages.Login {
	/// <summary>Implements the login web methods.</summary>
	internal sealed class MailGatewayLoginWebMethodHandler : EnterpriseLoginWebMethodHandler {
		#region Private Constants
		/// <summary>Name of the method used to get the forgot password dialog.</summary>
		private const String METHOD_FORGOT_PASSWORD = "forgotpassword"; // !! DO NOT CHANGE THIS NAME !!
		
		/// <summary>Name of the method used to get the reset password dialog.</summary>
		private const String METHOD_RESET_PASSWORD = "resetpassword"; // !! DO NOT CHANGE THIS NAME !!

		/// <summary>Name of the method used to get the dialog used to change user and usergroup.</summary>
		private const String METHOD_USER_USERGROUP = "userusergroup"; // !! DO NOT CHANGE THIS NAME !!
		#endregion

		#region Constructors

		/// <summary>Create an instance of this class.</summary>
		internal MailGatewayLoginWebMethodHandler() : base() {}

		#endregion

		#region Private Methods
		/// <summary>Processes the forgot password method.</summary>
		/// <param name="handlerContext">The http handler context.</param>
		private static HttpErrorCodeEnum ForgotPassword(EnterpriseWebMethodContext handlerContext) {
			ForgotPasswordRequest requestJson = JSONHelper.FromJSON<ForgotPasswordRequest>(handlerContext);
			if (requestJson.Validate()) {
				// The lookup uses the trimmed, lower-case address. A user that is not an
				// IMailGatewayUser is treated as not found.
				IMailGatewayUser user = EnterpriseCacheManager.GetUserList(true).GetUserByEmailAddress(requestJson.EmailAddress) as IMailGatewayUser;
				if (user != null) {
					(ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current as IMailGatewayAdminInteraction).RegenerateAndSendPassword(user.UniqueID);

					// Clear cache so new password is loaded
					EnterpriseCacheManager.ClearUserList();
					// No Content signals success. The response carries no password; it is handled
					// by RegenerateAndSendPassword.
					return HttpErrorCodeEnum.No_Content;
				}
			}
			// This is reached both for an invalid request and for an unknown address, so the
			// caller gets the same error text 5 in either case.
			throw new JSONException(MailGatewayForgotPasswordTextResource.GetText(handlerContext.LanguageID, 5), HttpErrorCodeEnum.Not_Acceptable, false);
		}

		/// <summary>Processes the get user usergroup method.</summary>
		/// <param name="handlerContext">The http handler context.</param>
		private static HttpErrorCodeEnum GetUserUsergroup(EnterpriseWebMethodContext handlerContext) {
			// Only the internal database directory is served. With any other directory type the
			// call answers Not Acceptable without reading the request.
			if (EnterpriseCacheManager.GetInstallationDetails(true).UserDirectoryType == UserDirectoryTypeEnum.InternalDatabase) {
				GetUserUsergroupRequest requestJson = JSONHelper.FromJSON<GetUserUsergroupRequest>(handlerContext);
				if (requestJson.Validate()) {
					IPluginUser user = EnterpriseCacheManager.GetUserList(true).GetUser(requestJson.UniqueUserID);
					if (user != null) {
						IUsergroupList usergroups = EnterpriseCacheManager.GetUsergroups(true);
						if (usergroups != null) {
							IUsergroup usergroup = usergroups.GetUsergroup(user.UsergroupID);
							// A group whose DeleteTime is not DateTime.MinValue counts as deleted
							// and is not returned.
							if (usergroup != null && usergroup.DeleteTime == DateTime.MinValue) {
								// The response pairs the user's group with the number of groups in
								// the cached list.
								return JSONHelper.OutputJSON(handlerContext, new GetUserUsergroupResponse(usergroup, usergroups.Count));
							}
						}
					}
				}
			}
			// Every failed check ends here without detail, from a wrong directory type to a
			// missing user or a missing or deleted group.
			return HttpErrorCodeEnum.Not_Acceptable;
		}

		/// <summary>Processes the reset password method.</summary>
		/// <param name="handlerContext">The http handler context.</param>
		private static HttpErrorCodeEnum ResetPassword(EnterpriseWebMethodContext handlerContext) {
			ResetPasswordRequest requestJson = JSONHelper.FromJSON<ResetPasswordRequest>(handlerContext);
			if (requestJson.Validate()) {
				// Scans all cached groups for one that is not deleted and whose name matches
				// ignoring case. The user must then belong to that group.
				foreach (IUsergroup usergroup in EnterpriseCacheManager.GetUsergroups(true)) {
					if (Functions.StringCompareIgnoreCase(requestJson.UsergroupName, usergroup.Name) && usergroup.DeleteTime == DateTime.MinValue) {
						PluginUserList users = EnterpriseCacheManager.GetUserList(true);
						if (users != null) {
							// Only database users can have their password reset here; other user
							// types fail the cast and fall through.
							IMailGatewayDatabaseUser dbUser = users.GetUser(requestJson.UniqueUserID) as IMailGatewayDatabaseUser;
							// The user must belong to the matched group, and the username must
							// match the request ignoring case.
							if (dbUser != null && dbUser.UsergroupID == usergroup.UsergroupID && Functions.StringCompareIgnoreCase(dbUser.Username, requestJson.Username) && Functions.StringCompareIgnoreCase(dbUser.Username, requestJson.Username)) {
								Int32 checkStrInt;
								Guid checkStrUser;
								String checkStrGeneratedChecksum;
								// The check string must split into its three parts, and its user
								// part must equal this user's unique ID.
								if (MailGatewayResetPasswordAssistant.SplitCheckString(requestJson.CheckStr, out checkStrInt, out checkStrUser, out checkStrGeneratedChecksum) && checkStrUser == dbUser.UniqueID) {
									// The checksum is recomputed from the current username and
									// stored password. Once the password changes, a check string
									// built from the old values no longer matches.
									String checkSum = Checksum.GenerateChecksum(dbUser.Username + dbUser.Password);
									if (checkStrGeneratedChecksum.Equals(checkSum)) {
										// The new password is encrypted before it replaces the
										// stored value on the cached user object.
										dbUser.Password = EnterpriseDatabaseUserDirectory<IMailGatewayDatabaseUser>.EncryptPassword(requestJson.Password);
										// Stores the modified list back through the cache manager
										// so that the new password applies.
										EnterpriseCacheManager.SetUserList(users, true);
										return HttpErrorCodeEnum.No_Content;
									}
								}
							}
						}
					}
				}
			}
			// Reached when no group matches or any check fails, including a check string made
			// before the last password change.
			return HttpErrorCodeEnum.Not_Acceptable;
		}
		#endregion

		#region Methods and Properties
		/// <summary>Gets the supported web method names.</summary>
		public override String[] SupportedWebMethodNames {
			get {
				// The base names are copied first, so every base login method stays supported.
				List<String> methodList = new List<String>(base.SupportedWebMethodNames);
				methodList.Add(METHOD_FORGOT_PASSWORD);
				methodList.Add(METHOD_RESET_PASSWORD);
				methodList.Add(METHOD_USER_USERGROUP);
				return methodList.ToArray();
			}
		}

		/// <summary>Callback to process the request.</summary>
		/// <param name="handlerContext">The enterprise web method context.</param>
		/// <returns>Returns the HTTP error code.</returns>
		protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext) {
			// Each mail gateway method below accepts only POST.
			switch (handlerContext.ContextName) {
				case METHOD_FORGOT_PASSWORD:
					switch (handlerContext.HttpVerb) {
						case HttpVerbEnum.Post:
							return ForgotPassword(handlerContext);
					}
					return HttpErrorCodeEnum.Method_Not_Allowed;
					
				case METHOD_RESET_PASSWORD:
					switch (handlerContext.HttpVerb) {
						case HttpVerbEnum.Post:
							return ResetPassword(handlerContext);
					}
					return HttpErrorCodeEnum.Method_Not_Allowed;
					
				case METHOD_USER_USERGROUP:
					switch (handlerContext.HttpVerb) {
						case HttpVerbEnum.Post:
							return GetUserUsergroup(handlerContext);
					}
					return HttpErrorCodeEnum.Method_Not_Allowed;
			}
			// Names not handled here, including the base login methods, are passed to the base
			// handler.
			return base.ProcessRequestCallback(handlerContext);
		}
		#endregion

	}
}
