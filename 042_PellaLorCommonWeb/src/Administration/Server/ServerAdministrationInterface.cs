/*
 * Serves the administration side of a remoting server as a base class: concrete subclasses supply
 * the licensing, mail, cache, plugin and quarantine operations declared abstract here, while this
 * class implements the shared pass-through calls itself. Most implemented methods resolve a
 * process-wide singleton and forward the call: the user group directory provider, plugin host,
 * plugin manager, event pool or web service security facade. Any exception is caught, logged when
 * ExceptionLog is enabled, and replaced by a neutral value such as null, false, Guid.Empty or
 * Undefined. Update manager calls are routed by method name through PluginMethodInvocation to the
 * UpdateManagerService module, and quarantine calls first ask the subclass for a per-user,
 * per-direction manager.
 */
using System;
using System.Collections.Generic;
using System.Web;

using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.License;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Rss;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Platform.IPC.Server;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Threading;
using PellaLor.Common.Update;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls.WebServices;

namespace PellaLor.Common.Web.Administration.Server
{
    /// <summary>
    /// Provides methods to access the functional administrative interface
    /// </summary>
    public abstract class ServerAdministrationInterface : IPCServerInteractionEngine, IAdminInteraction, IQuarantineManagerServerInteraction
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="remotingName">The remoting name of the interface</param>
        protected ServerAdministrationInterface(string remotingName)
            : base(remotingName)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// IAdminInteraction : Sends a test spam email 
        /// </summary>
        /// <param name="uniqueUserID"></param>
        public abstract void SendTestSpamMail(Guid uniqueUserID);

        /// <summary>
        /// IAdminInteraction : Sends a test spam email 
        /// </summary>
        /// <param name="emailAddress"></param>
        public abstract void SendTestSpamMail(string emailAddress);

        /// <summary>
        /// IAdminInteraction : Gets a performance value
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public abstract long GetPerformanceValue(byte type);

        /// <summary>
        /// IAdminInteraction :
        /// </summary>
        /// <returns></returns>
        public abstract ADGroupList GetActiveDirectoryGroups();

        /// <summary>
        /// IAdminInteraction : Clears the entire cache
        /// </summary>
        public abstract void ClearCache();

        /// <summary>
        /// IAdminInteraction :
        /// </summary>
        /// <param name="type"></param>
        /// <param name="licenseKey"></param>
        /// <param name="languageLCID"></param>
        /// <param name="usergroupID"></param>
        /// <param name="processMessage"></param>
        /// <returns></returns>
        public abstract bool UseProductKey(LicenseKeyTypeEnum type, string licenseKey, int languageLCID, Guid usergroupID, out string processMessage);

        /// <summary>
        /// IAdminInteraction :
        /// </summary>
        /// <returns></returns>
        public abstract LicenseDataList GetLicenseData();

        /// <summary>
        /// IAdminInteraction 
        /// </summary>
        /// <param name="usergroupID"></param>
        public abstract void ForceLogin( Guid usergroupID);

        /// <summary>
        /// IAdminInteraction : 
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public abstract bool UnblockForcefullyBlockedInstallation(String code);

        /// <summary>
        /// IAdminInteraction :
        /// </summary>
        /// <param name="moduleGUID"></param>
        /// <param name="PolicyGUID"></param>
        /// <param name="mailDirection"></param>
        /// <param name="methodName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public abstract object PolicyPluginMethodInvocation(Guid moduleGUID, Guid PolicyGUID, MailDirectionEnum mailDirection, string methodName, object[] parameters);

        /// <summary>
        /// IAdminInteraction :
        /// </summary>
        /// <param name="usergroupID"></param>
        /// <returns></returns>
        public abstract PluginUserList GetPluginUserList(Guid usergroupID);

        /// <summary>
        /// IAdminInteraction :
        /// </summary>
        /// <returns></returns>
        public abstract IPluginUsergroupList GetPluginUsergroupList();

        /// <summary>
        /// IAdminInteraction :
        /// </summary>
        /// <param name="type"></param>
        /// <param name="from"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="sendCopy"></param>
        public abstract void SendEmail(SupportContactTypeEnum type, string from, string subject, string body, bool sendCopy);

        /// <summary>
        /// IAdminInteraction : Sends a bounce back message to the sender of a quarantined email
        /// </summary>
        /// <param name="usergroupID"></param>
        /// <param name="mailboxID"></param>
        public abstract void SendDeletedByUserEmail(Guid usergroupID, Guid mailboxID);

        /// <summary>
        /// The routine for returning the basic quarantine manager for the given user
        /// </summary>
        /// <param name="uniqueUserID">The unique user ID to get the quarantine manager for</param>
        /// <param name="mailDirection">The mail direction to get the quarantine manager for</param>
        /// <returns>The QuarantineManager interface to manage quarantined email for the given user for the specified MailDirection</returns>
        protected abstract IQuarantineManagerInteraction GetQuarantineManager(Guid uniqueUserID, MailDirectionEnum mailDirection);

        /// <summary>
        /// Availability test 
        /// </summary>
        /// <returns></returns>
        public bool AvailabilityTest()
        {
            // Always true and does no work; getting any answer back is the whole test.
            return true;
        }

        #region IIPCInformationInteraction Members

        /// <summary>
        /// IIPCInformationInteraction : Gets the external license text if a source code license is in effect
        /// </summary>
        /// <returns></returns>
        public string[] GetExternalLicenseText()
        {
            // Exceptions from reading the license index are logged through LogException, which
            // passes no Error level as the other handlers in this class do, and null is returned.
            try
            {
                return SourceCodeLicenseIndex.LicenseText;
            }
            catch (Exception ex)
            {
                LogException( ex );
            }
            return null;
        }

        #endregion

        #region IIPCUsergroupDirectoryInteraction Members

        /// <summary>
        /// IIPCUsergroupDirectoryInteraction : 
        /// </summary>
        /// <returns></returns>
        public IUsergroupList GetUsergroups()
        {
            try
            {
                // The directory provider is resolved on every call, so the list comes from
                // whichever directory is Current at that moment; on any failure the exception is
                // logged and null returned.
                return ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true).Current.Usergroups;
            }
            catch (Exception e)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(e, ExceptionLevelEnum.Error);
            }
            return null;
        }

        /// <summary>
        /// IIPCUsergroupDirectoryInteraction : 
        /// </summary>
        /// <param name="usergroup"></param>
        /// <returns></returns>
        public Guid CreateUsergroup( IUsergroup usergroup )
        {
            try
            {
                // The as-cast gives null when the current directory is not a UsergroupDirectory;
                // calling Add on it then throws, which lands in the catch and yields Guid.Empty,
                // the same value the caller sees for any other failure.
                return( ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true).Current as UsergroupDirectory ).Add( usergroup );
            }
            catch (Exception e)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(e, ExceptionLevelEnum.Error);

            }
            return Guid.Empty;
        }

        /// <summary>
        /// IIPCUsergroupDirectoryInteraction : 
        /// </summary>
        /// <param name="usergroupID"></param>
        public virtual void DeleteUsergroup( Guid usergroupID )
        {
            // Same resolve-and-cast pattern as CreateUsergroup; errors are logged and not
            // rethrown, so the caller gets no signal that the removal did not happen.
            try
            {
                ( ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true).Current as UsergroupDirectory ).Remove( usergroupID );
            }
            catch (Exception e)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(e, ExceptionLevelEnum.Error);
            }
        }

        /// <summary>
        /// IIPCUsergroupDirectoryInteraction : 
        /// </summary>
        /// <param name="usergroup"></param>
        public void UpdateUsergroup( IUsergroup usergroup )
        {
            // Errors are logged and swallowed as in DeleteUsergroup, so an update that throws
            // looks the same to the caller as one that succeeded.
            try
            {
                ( ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true).Current as UsergroupDirectory ).Update( usergroup );
            }
            catch (Exception e)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(e, ExceptionLevelEnum.Error);
            }
        }

        /// <summary>
        /// IIPCUsergroupDirectoryInteraction : 
        /// </summary>
        /// <param name="usergroupName"></param>
        /// <returns></returns>
        public bool ValidateUsergroupName(string usergroupName)
        {
            try
            {
                // The name check itself is delegated to the current UsergroupDirectory.
                return (ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true).Current as UsergroupDirectory ).ValidateUsergroupName(usergroupName);
            }
            catch (Exception e)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(e, ExceptionLevelEnum.Error);
            }
            // Reached only after an exception, in which case the name is reported as valid.
            return true;
        }

        #endregion

        #region IIPCUpdateManagerInteraction Members

        /// <summary>
        /// IIPCUpdateManagerInteraction : 
        /// </summary>
        /// <returns></returns>
        public ISettings GetUpdateManagerSettings()
        {
            try
            {
                // Sent with returnValueExpected true; a null result or one that is not an
                // ISettings becomes null through the as-cast.
                return ( PluginMethodInvocation( UpdateManagerService.MODULE_GUID, "GetSettings", null, true ) as ISettings );
            }
            catch (Exception e)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(e, ExceptionLevelEnum.Error);
            }
            return null;
        }

        /// <summary>
        /// IIPCUpdateManagerInteraction : 
        /// </summary>
        /// <param name="settings"></param>
        public void SetUpdateManagerSettings(ISettings settings)
        {
            try
            {
                // The settings travel as the single element of the parameter array;
                // returnValueExpected is false because nothing is read back.
                PluginMethodInvocation( UpdateManagerService.MODULE_GUID, "SetSettings", new object[]{ settings }, false );
            }
            catch (Exception e)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(e, ExceptionLevelEnum.Error);
            }
        }

        /// <summary>
        /// IIPCUpdateManagerInteraction : 
        /// </summary>
        /// <param name="productUpdateGUID"></param>
        /// <param name="languageID"></param>
        /// <param name="isUpdateAvailable"></param>
        /// <param name="updateDescription"></param>
        public void CheckForUpdate( Guid productUpdateGUID, int languageID, out bool isUpdateAvailable, out string updateDescription )
        {
            // Out parameters get defaults before the try so they are definitely assigned on every
            // path; the caller sees false and an empty description whenever the plugin call fails
            // or answers in an unexpected shape.
            isUpdateAvailable = false;
            updateDescription = string.Empty;

            try
            {
                object[] result = PluginMethodInvocation( UpdateManagerService.MODULE_GUID, "CheckForUpdate", new object[]{ productUpdateGUID, languageID }, true ) as object[];
                // The plugin answers with a two-element object array, [0] the availability flag
                // and [1] the description. A null (which PluginMethodInvocation returns on
                // failure) or any other length leaves the defaults; for example, a one-element
                // array keeps false and an empty string.
                if (result != null && result.Length == 2 )
                {
                    // If the conversion throws, the catch runs before either out value is changed,
                    // so both keep their defaults.
                    isUpdateAvailable = Convert.ToBoolean( result[ 0 ] );
                    updateDescription = Convert.ToString( result[ 1 ] );
                }
            }
            catch (Exception e)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(e, ExceptionLevelEnum.Error);
            }
        }

        /// <summary>
        /// IIPCUpdateManagerInteraction : 
        /// </summary>
        /// <param name="productUpdateGUID"></param>
        /// <param name="async"></param>
        public void InitiateUpdate(Guid productUpdateGUID, bool async)
        {
            try
            {
                // The async flag is passed to the plugin unchanged.
                PluginMethodInvocation( UpdateManagerService.MODULE_GUID, "InitiateUpdate", new object[]{ productUpdateGUID, async }, false );
            }
            catch (Exception e)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(e, ExceptionLevelEnum.Error);
            }
        }

        /// <summary>
        /// IIPCUpdateManagerInteraction : 
        /// </summary>
        /// <returns></returns>
        public UpdateManagerStateEnum GetUpdateManagerState()
        {
            try
            {
                // Unboxes the plugin result directly. When PluginMethodInvocation returns null
                // after its own failure, the unboxing throws NullReferenceException, which is
                // caught here and turns into Undefined; a value of another type ends the same way
                // through InvalidCastException.
                return( ( UpdateManagerStateEnum )PluginMethodInvocation( UpdateManagerService.MODULE_GUID, "GetUpdateManagerState", null, true ) );
            }
            catch (Exception e)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(e, ExceptionLevelEnum.Error);
            }
            return UpdateManagerStateEnum.Undefined;
        }

        #endregion

        /// <summary>
        /// IIPCPluginInteraction : 
        /// </summary>
        /// <param name="moduleGUID"></param>
        /// <param name="methodName"></param>
        /// <param name="parameters"></param>
        /// <param name="returnValueExpected"></param>
        /// <returns></returns>
        public object PluginMethodInvocation(Guid moduleGUID, string methodName, object[] parameters, bool returnValueExpected)
        {
            try
            {
                // All update manager calls above funnel through here. Exceptions from the plugin
                // host are logged and converted to null, so a caller cannot tell a failed call
                // from a method that legitimately returned null.
                return PluginHost.Current.PluginMethodInvocation( moduleGUID, methodName, parameters, returnValueExpected );
            }
            catch (Exception e)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(e, ExceptionLevelEnum.Error);
            }
            return null;
        }

        #region IIPCRssClientInteraction Members

        /// <summary>
        /// IIPCRssClientInteraction : 
        /// </summary>
        /// <param name="languageID"></param>
        /// <param name="itemList"></param>
        /// <param name="rssFeedUri"></param>
        /// <returns></returns>
        public bool GetLatestNews( int languageID, out IRssItemList itemList, out string rssFeedUri )
        {
            // Both out parameters are preset so they are assigned even when creating the provider
            // or calling it throws.
            itemList = null;
            rssFeedUri = string.Empty;

            try
            {
                // A new RssProvider is created for each request; nothing is kept between calls.
                RssProvider rssProvider = new RssProvider();

                return rssProvider.GetLatestNews( languageID, out itemList, out rssFeedUri );
            }
            catch (Exception e)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(e, ExceptionLevelEnum.Error);
            }
            return false;
        }

        #endregion

        /// <summary>
        /// IIPCLogInteraction : 
        /// </summary>
        /// <param name="ex"></param>
        public void LogException(Exception ex)
        {
            // Published without an ExceptionLevelEnum, unlike the handlers in this class that pass
            // Error; nothing is written while the log is disabled.
            if (ExceptionLog.Enabled)
                ExceptionLog.Publish(ex);
        }

        /// <summary>
        /// IIPCLogInteraction : 
        /// </summary>
        /// <param name="message"></param>
        public void LogExceptionMessage(string message)
        {
            // Text-only counterpart of LogException, under the same Enabled guard.
            if ( ExceptionLog.Enabled)
                ExceptionLog.Publish(message);
        }

        /// <summary>
        /// IQuarantineManagerInteraction :
        /// </summary>
        /// <param name="mailID"></param>
        /// <param name="uniqueUserID"></param>
        /// <param name="mailDirection"></param>
        /// <returns></returns>
        public QuarantinedEmailContent GetQuarantinedEmailContent(string mailID, Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            // The abstract GetQuarantineManager decides per user and direction; null means no
            // quarantine is available and is answered with null, not an exception. Exceptions
            // thrown by the manager itself are not caught here and reach the caller.
            IQuarantineManagerInteraction quarantine = GetQuarantineManager(uniqueUserID, mailDirection);
            if (quarantine == null)
                return null;

            return quarantine.GetQuarantinedEmailContent(mailID, uniqueUserID, mailDirection);
        }

        /// <summary>
        /// IQuarantineManagerInteraction :
        /// </summary>
        /// <param name="uniqueUserID"></param>
        /// <param name="mailDirection"></param>
        /// <returns></returns>
        public QuarantinedEmailInfoList GetQuarantinedEmailList( Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            IQuarantineManagerInteraction quarantine = GetQuarantineManager(uniqueUserID, mailDirection);
            // A missing manager gives null, the same answer as a manager with nothing to report.
            if (quarantine == null)
                return null;

            return quarantine.GetQuarantinedEmailList(uniqueUserID, mailDirection);
        }

        /// <summary>
        /// IQuarantineManagerInteraction :
        /// </summary>
        /// <param name="mailIDs"></param>
        /// <param name="uniqueUserID"></param>
        /// <param name="mailDirection"></param>
        public void DeleteQuarantinedEmails(IEnumerable<string> mailIDs, Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            // Without a manager the write is a silent no-op; a caller can check
            // QuarantineSupported beforehand to tell the two cases apart.
            IQuarantineManagerInteraction quarantine = GetQuarantineManager(uniqueUserID, mailDirection);
            if (quarantine != null)
                quarantine.DeleteQuarantinedEmails(mailIDs, uniqueUserID, mailDirection);
        }

        /// <summary>
        /// IQuarantineManagerInteraction :
        /// </summary>
        /// <param name="mailIDs"></param>
        /// <param name="uniqueUserID"></param>
        /// <param name="mailDirection"></param>
        public void UnlockQuarantinedEmails(IEnumerable<string> mailIDs, Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            IQuarantineManagerInteraction quarantine = GetQuarantineManager(uniqueUserID, mailDirection);
            // Same silent no-op as DeleteQuarantinedEmails when no manager exists.
            if (quarantine != null)
                quarantine.UnlockQuarantinedEmails(mailIDs, uniqueUserID, mailDirection);
        }

        /// <summary>
        /// IQuarantineManagerInteraction :
        /// </summary>
        /// <param name="uniqueUserID"></param>
        /// <param name="mailDirection"></param>
        public void EmptyQuarantine(Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            IQuarantineManagerInteraction quarantine = GetQuarantineManager(uniqueUserID, mailDirection);
            // Without a manager nothing is emptied and no error is raised.
            if (quarantine != null)
                quarantine.EmptyQuarantine(uniqueUserID, mailDirection);
        }

        /// <summary>
        /// IQuarantineManagerInteraction :
        /// </summary>
        /// <param name="mailID"></param>
        /// <param name="uniqueUserID"></param>
        /// <param name="mailDirection"></param>
        /// <returns></returns>
        public byte[] GetQuarantinedEmailData(string mailID, Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            IQuarantineManagerInteraction quarantine = GetQuarantineManager(uniqueUserID, mailDirection);
            // Null here means no quarantine for this user and direction, not necessarily a missing
            // message.
            if (quarantine == null)
                return null;

            return quarantine.GetQuarantinedEmailData(mailID, uniqueUserID, mailDirection);
        }

        /// <summary>
        /// IQuarantineManagerInteraction :
        /// </summary>
        /// <param name="uniqueUserID"></param>
        /// <param name="mailDirection"></param>
        /// <returns></returns>
        public bool QuarantineSupported(Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            // Uses the same null test as the other quarantine methods, so it is true exactly when
            // they would forward the call; GetQuarantineManager is called just for this test.
            return ( GetQuarantineManager( uniqueUserID, mailDirection ) != null );
        }

        #region IIPCEventInteraction Members

        /// <summary>
        /// IIPCEventInteraction :
        /// </summary>
        /// <param name="usergroupID"></param>
        /// <param name="uniqueUserID"></param>
        [System.Runtime.Remoting.Messaging.OneWay]
        public void UserLoggedIn(Guid usergroupID, Guid uniqueUserID)
        {
            // OneWay makes a remoting caller return without waiting, and exceptions thrown here
            // are not reported back. The event payload puts the user ID first and the group ID
            // second, the reverse of the parameter order, so USERDIRECTORYUSERLOGGEDIN handlers
            // read index 0 as the user.
            SolutionEventPool.Current.FireEvent("USERDIRECTORYUSERLOGGEDIN", new ObjectEventArgs(new Guid[] { uniqueUserID, usergroupID }));
        }

        #endregion
        
        /// <summary>
        /// IIPCProtectionSettingInteraction : 
        /// </summary>
        /// <returns></returns>
        public virtual List<Pair<string, Guid>> GetPluginList()
        {
            List<Pair<string, Guid>> list = new List<Pair<string, Guid>>();
            Pair<string, Guid> record = null;

            try
            {
                // Walks PluginOrder so the result keeps that order; each name is looked up for the
                // fixed language value 2057, and plugins whose lookup returns null are left out.
                foreach (Guid guid in PluginManager.Current.PluginOrder)
                {
                    string name = PluginManager.Current.GetPluginName(guid, 2057);
                    if (name != null)
                    {
                        record = new Pair<string, Guid>(name, guid);
                        list.Add(record);
                    }
                }
                record = null;
                return list;
            }
            catch (Exception e)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(e, ExceptionLevelEnum.Error);
            }
            // Reached only when the enumeration or a name lookup throws; entries collected so far
            // are discarded and null is returned.
            return null;
        }

        #region SecureWebService
        /// <summary>
        /// IIPCSecureWebService : 
        /// </summary>
        /// <returns></returns>
        public virtual WebServiceSecuritySettingsList GetWebServiceSecuritySettings()
        {
            // No try/catch here, unlike the directory and update calls, so exceptions from the
            // facade reach the caller.
            return WebServiceSecurityConfigurationFacade.Current.SettingsList;
        }

        /// <summary>
        /// IIPCSecureWebService : 
        /// </summary>
        /// <returns></returns>
        public virtual Datatypes.Triplet<string, string, int>[] GetWebserviceMethodDescription(bool reload)
        {
            // With reload true the configuration section is read again before the descriptions are
            // returned; with false the values the facade already holds are returned.
            if (reload)
                WebServiceSecurityConfigurationFacade.Current.LoadConfigurationSection();
            return WebServiceSecurityConfigurationFacade.Current.MethodsDescription;
        }

        /// <summary>
        /// IIPCSecureWebService : 
        /// </summary>
        /// <returns></returns>
        public virtual Dictionary<string, Type> GetWebserviceList()
        {
            // Maps each web service name to its Type as held by the facade.
            return WebServiceSecurityConfigurationFacade.Current.WebserviceList;
        }

        #endregion
        #endregion
    }
}
