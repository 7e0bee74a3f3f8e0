/*
 * Forwards administration, licensing, update, user-group, logging and plugin calls from the web
 * layer to a remote object over IPC. Every public method binds a private delegate type to the
 * matching method of the remote object and packs its arguments into an object array. It hands both
 * to the inherited RemoteInvoke, always with the same 120000 argument. Results come back as object
 * and are converted per method: Convert for bool and long, "as" casts for reference types, and
 * direct casts for Guid and the update state enum. Methods with out parameters read their results
 * back out of the argument array after the call.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Datatypes;
using PellaLor.Common.License;
using PellaLor.Common.Net.Rss;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Threading;
using PellaLor.Common.Update;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls.WebServices;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Plugin.v1.Server.Web.HttpHandler;
using PellaLor.Common.Platform.IPC.Client;

namespace PellaLor.Common.Web.Controls.Administration.Client
{
	/// <summary>
	/// Implements the admin and plugin remoting interfaces itself, so callers can use it wherever
	/// those interfaces are expected; each member forwards to the remote object instead of doing
	/// the work locally.
	/// </summary>
	public class ClientAdministrationInterface : IPCClientInteractionObjectWrapper<IAdminInteraction>,
		IAdminInteraction,
		IPluginRemotingInteraction,
		IPluginRemoting
	{
		static readonly IReaderWriterLock _delegateMapSyncObject = new SpinReaderWriterLock();

		static readonly Dictionary<Delegate, Delegate> _delegateMap = new Dictionary<Delegate, Delegate>();

		/// <summary>
		/// Each private delegate type mirrors the signature of one remote method, out parameters
		/// included, so the method group can be bound and passed to RemoteInvoke as a Delegate;
		/// changing a remote signature means changing the matching delegate here and the argument
		/// array built for it.
		/// </summary>
		private delegate bool AvailabilityTestDelegate();

		private delegate void CheckForUpdateDelegate(Guid productUpdateGUID, int languageID, out bool isUpdateAvailable, out string updateDescription);

		private delegate void ClearCacheDelegate();

		private delegate Guid CreateUsergroupDelegate(IUsergroup usergroup);

		private delegate void DeleteUsergroupDelegate(Guid usergroupID);

		private delegate void ForceLoginDelegate(Guid usergroupID);

		private delegate ADGroupList GetActiveDirectoryGroupsDelegate();

		private delegate string[] GetExternalLicenseTextDelegate();

		private delegate bool GetLatestNewsDelegate(int languageId, out IRssItemList itemList, out string rssFeedUri);

		private delegate LicenseDataList GetLicenseDataDelegate();

		private delegate long GetPerformanceValueDelegate(byte type);

		private delegate List<Pair<string, Guid>> GetPluginListDelegate();

		private delegate PluginUserList GetPluginUserListDelegate(Guid usergroupID);

		private delegate IPluginUsergroupList GetPluginUsergroupListDelegate();

		private delegate ISettings GetUpdateManagerSettingsDelegate();

		private delegate UpdateManagerStateEnum GetUpdateManagerStateDelegate();

		private delegate UrlRewriteConfigList GetUrlRewriteConfigTypesDelegate();

		private delegate IUsergroupList GetUsergroupsDelegate();

		private delegate WebServiceSecuritySettingsList GetWebServiceSecuritySettingsDelegate();

		private delegate Dictionary<string, Type> GetWebserviceListDelegate();

		private delegate Triplet<string, string, int>[] GetWebserviceMethodDescriptionDelegate(bool reload);

		private delegate void InitiateUpdateDelegate(Guid productUpdateGUID, bool async);

		private delegate void LogExceptionDelegate(Exception ex);

		private delegate void LogExceptionMessageDelegate(string message);

		private delegate object PluginMethodInvocationDelegate(Guid moduleGUID, string methodName, object[] parameters, bool returnValueExpected);

		private delegate object PolicyPluginMethodInvocationDelegate(Guid policyGUID, Guid moduleGUID, MailDirectionEnum mailDirection, string methodName, object[] parameters);

		private delegate void SendDeletedByUserEmailDelegate(Guid usergroupID, Guid mailboxID);

		private delegate void SendEmailDelegate(SupportContactTypeEnum type, string from, string subject, string body, bool sendCopy);

		private delegate void SendTestSpamMailDelegate(Guid uniqueUserID);

		private delegate void SetUpdateManagerSettingsDelegate(ISettings settings);

		private delegate bool UnblockForcefullyBlockedInstallationDelegate(string data);

		private delegate void UpdateUsergroupDelegate(IUsergroup usergroup);

		private delegate bool UseProductKeyDelegate(LicenseKeyTypeEnum type, string licenseKey, int languageLCID, out string processMessage, Guid usergroupID);

		private delegate void UserLoggedInDelegate(Guid usergroupID, Guid uniqueUserID);

		private delegate bool ValidateUsergroupNameDelegate(string usergroupName);

		public ClientAdministrationInterface()
		{
		}

		/// <summary>
		/// Exposes the inherited remote object as the IAdminInteraction type argument so method
		/// groups can be taken from it; it is read afresh on every call, so each delegate binds to
		/// whatever object the base holds at that moment.
		/// </summary>
		private IAdminInteraction StrongIPCClientInteractionRemoteObject
		{
			get { return IPCClientInteractionRemoteObject; }
		}

		public void SendTestSpamMail(Guid uniqueUserID)
		{
			var del = new SendTestSpamMailDelegate(StrongIPCClientInteractionRemoteObject.SendTestSpamMail);
			// Arguments must be in the order of the delegate's parameters; because the array is
			// object[], a wrong count, order or type is not caught at compile time.
			RemoteInvoke(del, new object[] { uniqueUserID }, 120000);
		}

		public bool UnblockForcefullyBlockedInstallation(string data)
		{
			var del = new UnblockForcefullyBlockedInstallationDelegate(StrongIPCClientInteractionRemoteObject.UnblockForcefullyBlockedInstallation);
			return Convert.ToBoolean(RemoteInvoke(del, new object[] { data }, 120000));
		}

		public bool AvailabilityTest()
		{
			var del = new AvailabilityTestDelegate(StrongIPCClientInteractionRemoteObject.AvailabilityTest);
			// A null argument array suits the parameterless delegate, and a null result converts
			// to false, so the service then reads as unavailable.
			return Convert.ToBoolean(RemoteInvoke(del, null, 120000));
		}

		public string[] GetExternalLicenseText()
		{
			var del = new GetExternalLicenseTextDelegate(StrongIPCClientInteractionRemoteObject.GetExternalLicenseText);
			// The "as" cast yields null both when the remote side returns null and when it returns
			// another type, so callers of these list getters must handle null.
			return RemoteInvoke(del, null, 120000) as string[];
		}

		public long GetPerformanceValue(byte type)
		{
			var del = new GetPerformanceValueDelegate(StrongIPCClientInteractionRemoteObject.GetPerformanceValue);
			// Convert.ToInt64 maps a null result to 0 and widens any numeric type the remote side
			// returns.
			return Convert.ToInt64(RemoteInvoke(del, new object[] { type }, 120000));
		}

		public ADGroupList GetActiveDirectoryGroups()
		{
			var del = new GetActiveDirectoryGroupsDelegate(StrongIPCClientInteractionRemoteObject.GetActiveDirectoryGroups);
			return RemoteInvoke(del, null, 120000) as ADGroupList;
		}

		public WebServiceSecuritySettingsList GetWebServiceSecuritySettings()
		{
			var del = new GetWebServiceSecuritySettingsDelegate(StrongIPCClientInteractionRemoteObject.GetWebServiceSecuritySettings);
			return RemoteInvoke(del, null, 120000) as WebServiceSecuritySettingsList;
		}

		public Triplet<string, string, int>[] GetWebserviceMethodDescription(bool reload)
		{
			var del = new GetWebserviceMethodDescriptionDelegate(StrongIPCClientInteractionRemoteObject.GetWebserviceMethodDescription);
			return RemoteInvoke(del, new object[] { reload }, 120000) as Triplet<string, string, int>[];
		}

		public Dictionary<string, Type> GetWebserviceList()
		{
			var del = new GetWebserviceListDelegate(StrongIPCClientInteractionRemoteObject.GetWebserviceList);
			return RemoteInvoke(del, null, 120000) as Dictionary<string, Type>;
		}

		public List<Pair<string, Guid>> GetPluginList()
		{
			var del = new GetPluginListDelegate(StrongIPCClientInteractionRemoteObject.GetPluginList);
			return RemoteInvoke(del, null, 120000) as List<Pair<string, Guid>>;
		}

		public void ClearCache()
		{
			var del = new ClearCacheDelegate(StrongIPCClientInteractionRemoteObject.ClearCache);
			RemoteInvoke(del, null, 120000);
		}

		public bool UseProductKey(LicenseKeyTypeEnum type, string licenseKey, int languageLCID, out string processMessage, Guid usergroupID)
		{
			// The out parameter must be definitely assigned before it can be copied into the
			// array; null is the placeholder the remote call is expected to replace.
			processMessage = null;
			// Order must match UseProductKeyDelegate: processMessage sits at index 3, between
			// languageLCID and usergroupID, which is why it is read back from parameters[3] below.
			var parameters = new object[] {
				type,
				licenseKey,
				languageLCID,
				processMessage,
				usergroupID };
			var del = new UseProductKeyDelegate(StrongIPCClientInteractionRemoteObject.UseProductKey);
			var retval = Convert.ToBoolean(RemoteInvoke(del, parameters, 120000));
			// The message is taken from the array, not from a local, so it only carries a value if
			// RemoteInvoke writes by-reference results back into this same array; otherwise it
			// stays null.
			processMessage = parameters[3] as string;
			return retval;
		}

		public LicenseDataList GetLicenseData()
		{
			var del = new GetLicenseDataDelegate(StrongIPCClientInteractionRemoteObject.GetLicenseData);
			return RemoteInvoke(del, null, 120000) as LicenseDataList;
		}

		public void ForceLogin(Guid usergroupID)
		{
			var del = new ForceLoginDelegate(StrongIPCClientInteractionRemoteObject.ForceLogin);
			RemoteInvoke(del, new object[] { usergroupID }, 120000);
		}

		public void UserLoggedIn(Guid usergroupID, Guid uniqueUserID)
		{
			var del = new UserLoggedInDelegate(StrongIPCClientInteractionRemoteObject.UserLoggedIn);
			RemoteInvoke(del, new object[] { usergroupID, uniqueUserID }, 120000);
		}

		public UrlRewriteConfigList GetUrlRewriteConfigTypes()
		{
			var del = new GetUrlRewriteConfigTypesDelegate(StrongIPCClientInteractionRemoteObject.GetUrlRewriteConfigTypes);
			return RemoteInvoke(del, null, 120000) as UrlRewriteConfigList;
		}

		public IUsergroupList GetUsergroups()
		{
			var del = new GetUsergroupsDelegate(StrongIPCClientInteractionRemoteObject.GetUsergroups);
			return RemoteInvoke(del, null, 120000) as IUsergroupList;
		}

		public Guid CreateUsergroup(IUsergroup usergroup)
		{
			var del = new CreateUsergroupDelegate(StrongIPCClientInteractionRemoteObject.CreateUsergroup);
			// Unboxing with a direct cast throws if the remote call returns null, unlike the
			// Convert and "as" conversions used by the other methods.
			return (Guid)RemoteInvoke(del, new object[] { usergroup }, 120000);
		}

		public void DeleteUsergroup(Guid usergroupID)
		{
			var del = new DeleteUsergroupDelegate(StrongIPCClientInteractionRemoteObject.DeleteUsergroup);
			RemoteInvoke(del, new object[] { usergroupID }, 120000);
		}

		public void UpdateUsergroup(IUsergroup usergroup)
		{
			var del = new UpdateUsergroupDelegate(StrongIPCClientInteractionRemoteObject.UpdateUsergroup);
			RemoteInvoke(del, new object[] { usergroup }, 120000);
		}

		public bool ValidateUsergroupName(string usergroupName)
		{
			var del = new ValidateUsergroupNameDelegate(StrongIPCClientInteractionRemoteObject.ValidateUsergroupName);
			return Convert.ToBoolean(RemoteInvoke(del, new object[] { usergroupName }, 120000));
		}

		public void SendEmail(SupportContactTypeEnum type, string from, string subject, string body, bool sendCopy)
		{
			var del = new SendEmailDelegate(StrongIPCClientInteractionRemoteObject.SendEmail);
			RemoteInvoke(del, new object[] { type, from, subject, body, sendCopy }, 120000);
		}

		public void SendDeletedByUserEmail(Guid usergroupID, Guid mailboxID)
		{
			var del = new SendDeletedByUserEmailDelegate(StrongIPCClientInteractionRemoteObject.SendDeletedByUserEmail);
			RemoteInvoke(del, new object[] { usergroupID, mailboxID }, 120000);
		}

		public ISettings GetUpdateManagerSettings()
		{
			var del = new GetUpdateManagerSettingsDelegate(StrongIPCClientInteractionRemoteObject.GetUpdateManagerSettings);
			return RemoteInvoke(del, null, 120000) as ISettings;
		}

		public void SetUpdateManagerSettings(ISettings settings)
		{
			var del = new SetUpdateManagerSettingsDelegate(StrongIPCClientInteractionRemoteObject.SetUpdateManagerSettings);
			RemoteInvoke(del, new object[] { settings }, 120000);
		}

		public void CheckForUpdate(Guid productUpdateGUID, int languageID, out bool isUpdateAvailable, out string updateDescription)
		{
			// Both out values get defaults first because C# requires definite assignment before
			// they can be boxed into the array.
			isUpdateAvailable = false;
			updateDescription = null;
			var parameters = new object[] {
				productUpdateGUID,
				languageID,
				isUpdateAvailable,
				updateDescription
			};
			var del = new CheckForUpdateDelegate(StrongIPCClientInteractionRemoteObject.CheckForUpdate);
			// The return value is discarded; the results travel only through the array slots at
			// indices 2 and 3.
			RemoteInvoke(del, parameters, 120000);
			// Slot 2 starts as boxed false, so if nothing is written back the method reports that
			// no update is available and the description stays null.
			isUpdateAvailable = Convert.ToBoolean(parameters[2]);
			updateDescription = parameters[3] as string;
		}

		public void InitiateUpdate(Guid productUpdateGUID, bool async)
		{
			var del = new InitiateUpdateDelegate(StrongIPCClientInteractionRemoteObject.InitiateUpdate);
			RemoteInvoke(del, new object[] { productUpdateGUID, async }, 120000);
		}

		public UpdateManagerStateEnum GetUpdateManagerState()
		{
			var del = new GetUpdateManagerStateDelegate(StrongIPCClientInteractionRemoteObject.GetUpdateManagerState);
			// As with the Guid result above, this unboxing cast throws if the remote call returns
			// null.
			return (UpdateManagerStateEnum)RemoteInvoke(del, null, 120000);
		}

		public bool GetLatestNews(int languageId, out IRssItemList itemList, out string rssFeedUri)
		{
			itemList = null;
			rssFeedUri = null;
			// Layout is languageId at 0, itemList at 1 and rssFeedUri at 2, matching
			// GetLatestNewsDelegate and the two reads below.
			var parameters = new object[] { languageId, itemList, rssFeedUri };
			var del = new GetLatestNewsDelegate(StrongIPCClientInteractionRemoteObject.GetLatestNews);
			var retval = Convert.ToBoolean(RemoteInvoke(del, parameters, 120000));
			itemList = parameters[1] as IRssItemList;
			rssFeedUri = parameters[2] as string;
			return retval;
		}

		public void LogException(Exception ex)
		{
			var del = new LogExceptionDelegate(StrongIPCClientInteractionRemoteObject.LogException);
			RemoteInvoke(del, new object[] { ex }, 120000);
		}

		public void LogExceptionMessage(string message)
		{
			var del = new LogExceptionMessageDelegate(StrongIPCClientInteractionRemoteObject.LogExceptionMessage);
			RemoteInvoke(del, new object[] { message }, 120000);
		}

		public object PluginMethodInvocation(Guid moduleGUID, string methodName, object[] parameters, bool returnValueExpected)
		{
			// The remote object is typed as IAdminInteraction, so plugin calls cast it to
			// IPluginRemoting; the cast throws InvalidCastException if the object does not
			// implement that interface.
			var del = new PluginMethodInvocationDelegate(((IPluginRemoting)StrongIPCClientInteractionRemoteObject).PluginMethodInvocation);
			// The caller's parameters array is one element of the outer array, so the remote
			// method receives it whole as its third argument rather than as separate arguments.
			return RemoteInvoke(del, new object[] { moduleGUID, methodName, parameters, returnValueExpected }, 120000);
		}

		public object PolicyPluginMethodInvocation(Guid policyGUID, Guid moduleGUID, MailDirectionEnum mailDirection, string methodName, object[] parameters)
		{
			var del = new PolicyPluginMethodInvocationDelegate(((IPluginRemoting)StrongIPCClientInteractionRemoteObject).PolicyPluginMethodInvocation);
			// The same nesting applies: the plugin parameters array is the fifth argument, after
			// policyGUID, moduleGUID, mailDirection and methodName.
			return RemoteInvoke(del, new object[] { policyGUID, moduleGUID, mailDirection, methodName, parameters }, 120000);
		}

		public PluginUserList GetPluginUserList(Guid usergroupID)
		{
			var del = new GetPluginUserListDelegate(((IPluginRemoting)StrongIPCClientInteractionRemoteObject).GetPluginUserList);
			return RemoteInvoke(del, new object[] { usergroupID }, 120000) as PluginUserList;
		}

		public IPluginUsergroupList GetPluginUsergroupList()
		{
			var del = new GetPluginUsergroupListDelegate(((IPluginRemoting)StrongIPCClientInteractionRemoteObject).GetPluginUsergroupList);
			return RemoteInvoke(del, null, 120000) as IPluginUsergroupList;
		}
	}
}
