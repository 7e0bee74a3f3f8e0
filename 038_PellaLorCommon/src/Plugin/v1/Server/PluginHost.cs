#region Imports

using System;
using System.IO;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.PolicyAction;

#endregion

namespace PellaLor.Common.Plugin.v1.Server
{
    /// <summary>
    /// Base of the plug-in hosts of the products: what every host offers its plug-ins the same way
    /// (the plug-in paths, the per-user filter settings, the log overloads, disposal); the user
    /// directory, mail sending, licence and key checks and cross-plug-in calls are the product's
    /// own. A host registers itself in the ObjectContainer as IPluginHost; PluginHost.Current finds it.
    /// </summary>
    public abstract class PluginHost : IPluginHost
    {
        #region Constants

        /// <summary>
        /// The configuration key under which the per-user filter settings are kept, one value per user.
        /// </summary>
        private const string MAILFILTER_USERSETTINGS_KEY = @"Plugin\MailFilterUserSettings";

        #endregion

        #region Private member variables

        private bool _isDisposed;

        #endregion

        #region Construction

        protected PluginHost()
        {
        }

        /// <summary>
        /// The plug-in host of the process (registered as IPluginHost), or null.
        /// </summary>
        public static PluginHost Current
        {
            get { return ObjectContainer.ResolveSingleton<IPluginHost>(true) as PluginHost; }
        }

        #endregion

        #region Licence and paths

        public abstract Boolean HasValidLicense { get; }

        /// <summary>
        /// The folders the plug-ins are found in: Configuration.PluginPaths.
        /// </summary>
        public virtual String[] PluginPath
        {
            get { return Configuration.PluginPaths; }
        }

        public abstract Boolean ValidateProductKey(String productKey, Int32 languageID, out String processResult);

        #endregion

        #region User directory

        public abstract IPluginUsergroupList UsergroupList { get; }

        public abstract PluginUserList GetUserList();

        public abstract PluginUserList GetUserList(Guid usergroupID);

        public abstract IPluginUser GetUser(Guid uniqueUserID);

        public abstract IPluginUser GetUser(String smtpAddress);

        #endregion

        #region Per-user filter settings

        /// <summary>
        /// The filter settings of the users, in the order of the IDs; a user without stored settings
        /// gets an empty map (whose filters answer with their defaults).
        /// </summary>
        public virtual MailFilterUserSettingsMap[] GetMailFilterUsersSettings(Guid[] uniqueUserIDList)
        {
            MailFilterUserSettingsMap[] result = new MailFilterUserSettingsMap[uniqueUserIDList == null ? 0 : uniqueUserIDList.Length];
            for (int i = 0; i != result.Length; i++)
            {
                result[i] = GetMailFilterUserSettings(uniqueUserIDList[i]);
            }
            return result;
        }

        public virtual MailFilterUserSettingsMap GetMailFilterUserSettings(Guid uniqueUserID)
        {
            DataManager dataManager = DataManager.Current;
            MailFilterUserSettingsMap map = null;
            if (dataManager != null)
            {
                map = dataManager.GetConfigurationValue(MAILFILTER_USERSETTINGS_KEY, uniqueUserID.ToString("D")) as MailFilterUserSettingsMap;
            }
            return map ?? new MailFilterUserSettingsMap();
        }

        public virtual void SetMailFilterUserSettings(Guid uniqueUserID, MailFilterUserSettingsMap userSettingsMap)
        {
            DataManager dataManager = DataManager.Current;
            if (dataManager == null)
            {
                throw new InvalidOperationException("No data manager to store the user settings in.");
            }
            dataManager.SetConfigurationValue(MAILFILTER_USERSETTINGS_KEY, uniqueUserID.ToString("D"), userSettingsMap);
        }

        public virtual void DeleteMailFilterUserSettings(Guid uniqueUserID)
        {
            DataManager dataManager = DataManager.Current;
            if (dataManager != null)
            {
                dataManager.DeleteConfigurationValue(MAILFILTER_USERSETTINGS_KEY, uniqueUserID.ToString("D"));
            }
        }

        #endregion

        #region Mail

        public abstract Boolean SendMail(PluginHostCallbackProcessingTypeEnum processType, String fromEmailAddress, String toEmailAddress, IPluginMail mail,
                                         IPolicyActionPostProcessingEmailManipulationHandler sender);

        public abstract Boolean SendMail(PluginHostCallbackProcessingTypeEnum processType, String fromEmailAddress, String[] toEmailAddresses, IPluginMail mail,
                                         IPolicyActionPostProcessingEmailManipulationHandler sender);

        public abstract Boolean SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, String fromEmailAddress, String toEmailAddress,
                                                    Stream mailStream, IPlugin<TSETTINGS> sender) where TSETTINGS : ISettings;

        public abstract Boolean SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, String fromEmailAddress, String toEmailAddress,
                                                    IPluginMail mail, IPlugin<TSETTINGS> sender) where TSETTINGS : ISettings;

        public abstract Boolean SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, String fromEmailAddress, String[] toEmailAddresses,
                                                    Stream mailStream, IPlugin<TSETTINGS> sender) where TSETTINGS : ISettings;

        public abstract Boolean SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, String fromEmailAddress, String[] toEmailAddresses,
                                                    IPluginMail mail, IPlugin<TSETTINGS> sender) where TSETTINGS : ISettings;

        public abstract Boolean ValidateMailboxCredentials<TSETTINGS>(String login, String password, IPlugin<TSETTINGS> sender) where TSETTINGS : ISettings;

        #endregion

        #region Logs

        /// <summary>
        /// Writes an activity of a plug-in; the base writes it to the exception log at the lowest level.
        /// </summary>
        public virtual void PublishToActivityLog<TSETTINGS>(IPlugin<TSETTINGS> sender, String message) where TSETTINGS : ISettings
        {
            try
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(GetSenderName(sender) + message, ExceptionLevelEnum.Verbose);
            }
            catch (Exception)
            {
                // Logging never throws back into a plug-in.
            }
        }

        public void PublishToErrorLog<TSETTINGS>(IPlugin<TSETTINGS> sender, String message) where TSETTINGS : ISettings
        {
            PublishToErrorLog(sender, message, false);
        }

        public virtual void PublishToErrorLog<TSETTINGS>(IPlugin<TSETTINGS> sender, String message, Boolean includeExtendedCallstack) where TSETTINGS : ISettings
        {
            try
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(GetSenderName(sender) + message, ExceptionLevelEnum.Medium, includeExtendedCallstack);
            }
            catch (Exception)
            {
                // Logging never throws back into a plug-in.
            }
        }

        public void PublishToErrorLog<TSETTINGS>(IPlugin<TSETTINGS> sender, Exception exception) where TSETTINGS : ISettings
        {
            PublishToErrorLog(sender, exception, false);
        }

        public virtual void PublishToErrorLog<TSETTINGS>(IPlugin<TSETTINGS> sender, Exception exception, Boolean includeExtendedCallstack) where TSETTINGS : ISettings
        {
            try
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(exception, ExceptionLevelEnum.Medium, includeExtendedCallstack);
            }
            catch (Exception)
            {
                // Logging never throws back into a plug-in.
            }
        }

        private static string GetSenderName<TSETTINGS>(IPlugin<TSETTINGS> sender) where TSETTINGS : ISettings
        {
            return sender == null ? String.Empty : "[" + sender.GetType().Name + "] :: ";
        }

        #endregion

        #region Plug-in calls

        public abstract Object PluginMethodInvocation(Guid moduleGUID, String methodName, Object[] parameters, Boolean returnValueExpected);

        /// <summary>
        /// The same call with its three parameters given one by one, as the Mail Gateway's licence management makes it.
        /// </summary>
        public Object PluginMethodInvocation(Guid moduleGUID, String methodName, Object firstParameter, Object secondParameter, Object thirdParameter, Boolean returnValueExpected)
        {
            return PluginMethodInvocation(moduleGUID, methodName, new Object[] { firstParameter, secondParameter, thirdParameter }, returnValueExpected);
        }

        /// <summary>
        /// The filter settings of a user who has none of his own: every filter takes its defaults.
        /// </summary>
        public static readonly PellaLor.Common.Plugin.v1.Client.Filter.MailFilterUserSettingsMap EMPTY_MAILFILTERUSERSETTINGSMAP = new PellaLor.Common.Plugin.v1.Client.Filter.MailFilterUserSettingsMap();

        #endregion

        #region ISingleton and IDisposable members

        public virtual SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.Normal; }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        public void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        protected virtual void Dispose(Boolean disposing)
        {
        }

        #endregion
    }
}
