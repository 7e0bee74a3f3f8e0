/*
 * Runs the quarantine side of a mail policy action as a plugin service. It stores quarantined
 * mails handed in through distributed events and keeps quarantine settings for each policy GUID
 * and action type. Through its data provider it lists, reads, releases and deletes quarantined
 * mails. StartPluginServiceCallback must run before the other members, since it creates the
 * settings dictionary and data provider, wires up event subscriptions and schedules the daily
 * retention task; StopPluginServiceCallback undoes this. Each settings or usergroup change
 * reschedules a single notification task, which on the cluster master mails each member of the due
 * policies a list of their quarantined mails with per-mail links. Shared state is guarded by the
 * base SyncObject reader/writer lock, and a reference-counted monitor per user keeps a listing and
 * a notification run for the same user from overlapping.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Compression;
using PellaLor.Common.IO.Compression.LZ4;
using PellaLor.Common.IO.Compression.Zip.Compression.Streams;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.PolicyAction.Quarantine.Data;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls;

#endregion

namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Service
{
    #region QuarantinePolicyActionService

    /// <summary>
    /// Provides the policy action plugin service for Quarantine
    /// </summary>
    public sealed class QuarantinePolicyActionService: Plugin.v1.Client.Service.PluginService, IQuarantineManagerInteraction
    {
        #region GuidPolicyActionTypeEnumPair

        /// <summary>
        /// Dictionary key for _policyActionSettings that combines a policy GUID with a policy
        /// action type, so one policy can hold separate Block and Recommend settings. Equality and
        /// ordering both compare the GUID first and the action type second.
        /// </summary>
        private sealed class GuidPolicyActionTypeEnumPair: IComparable<GuidPolicyActionTypeEnumPair>
        {
            /// <summary>
            /// First holds the policy GUID and Second the action type; the pair is set once in the
            /// constructor and never changed.
            /// </summary>
            private readonly Pair<Guid, PolicyActionTypeEnum> _pair;
            public GuidPolicyActionTypeEnumPair(Guid policyGuid, PolicyActionTypeEnum type)
            {
                _pair = new Pair<Guid, PolicyActionTypeEnum>(policyGuid, type);
            }

            public Guid PolicyGUID
            {
                get
                {
                    return _pair.First;
                }
            }

            /// <summary>
            /// Private, yet CompareTo and Equals read it on the other instance, which C# allows
            /// because access is checked per type, not per object.
            /// </summary>
            private PolicyActionTypeEnum PolicyActionType
            {
                get
                {
                    return _pair.Second;
                }
            }

            /// <summary>
            /// Keys for the same policy are ordered by action type, so the ordering agrees with
            /// Equals: two keys compare as 0 only when both GUID and type match.
            /// </summary>
            public int CompareTo(GuidPolicyActionTypeEnumPair other)
            {
                int result = _pair.First.CompareTo(other.PolicyGUID);
                if (result == 0)
                {
                    result = _pair.Second.CompareTo(other.PolicyActionType);
                }
                return result;
            }

            /// <summary>
            /// Returns false for null or any other type; otherwise both the GUID and the action
            /// type must match. The Block-then-Recommend lookups throughout the service depend on
            /// this to find the right entry.
            /// </summary>
            public override bool Equals(object obj)
            {
                GuidPolicyActionTypeEnumPair otherPair = obj as GuidPolicyActionTypeEnumPair;
                if (otherPair != null)
                {
                    if (_pair.First.Equals(otherPair.PolicyGUID))
                    {
                        return _pair.Second == otherPair.PolicyActionType;
                    }
                }

                return false;
            }

            public override int GetHashCode()
            {
                return _pair.GetHashCode();
            }
        }

        #endregion
        #region Members

        /// <summary>
        /// GUID for the module.
        /// </summary>
        internal static Guid MODULE_GUID = new Guid("{6D349EEB-3C6D-4700-AB92-54F59B219D2E}");

        /// <summary>
        /// The name the quarantine's page control gives <see cref="MODULE_GUID"/>.
        /// </summary>
        internal static Guid _moduleGuid
        {
            get { return MODULE_GUID; }
        }

        /// <summary>
        /// Settings for each policy and action type, filled by QuarantinePolicyActionLoadSettings.
        /// The field is null before StartPluginServiceCallback and after StopPluginServiceCallback,
        /// and the readers in this class do not check for null.
        /// </summary>
        private Dictionary<GuidPolicyActionTypeEnumPair, QuarantinePolicyActionSettings> _policyActionSettings;

        /// <summary>
        /// Storage back end for quarantined mails. It is created in StartPluginServiceCallback from
        /// the Plugins folder and disposed on stop or on dispose.
        /// </summary>
        private IQuarantineServerDataProvider _dataProvider;

        /// <summary>
        /// The one pending notification task. CalculateNotificationTimeout removes and rebuilds it
        /// on every settings or usergroup change and after each notification run.
        /// </summary>
        private TaskItem _notificationTaskTimerItem;

        /// <summary>
        /// The pending retention task. Each run removes it and schedules a new one.
        /// </summary>
        private TaskItem _deleteTaskItem;

        private readonly StringFormatter _stringFormatter = StringFormatter.SharedInstance;

        /// <summary>
        /// Lock entries for each user: a monitor object and the number of callers currently using
        /// it. Entries are added and counted under the class writer lock, and the caller that
        /// brings the count back to zero removes the entry again.
        /// </summary>
        private readonly Dictionary<Guid, Pair<object, int>> _getQuarantineLockManager = new Dictionary<Guid, Pair<object, int>>();

        /// <summary>
        /// Result of the last schedule calculation: each policy action paired with its next
        /// notification time. The notification callback reads the leading entries to find which
        /// policies are due.
        /// </summary>
        private List<Pair<GuidPolicyActionTypeEnumPair, DateTime>> _notificationDateTimeList;

        /// <summary>
        /// GUID passed to the service information provider.
        /// </summary>
        private const string SW_MODULE_GUID = "{6D349EEB-3C6D-4700-AB92-54F59B219D2E}";
        #endregion

        #region Constants

        /// <summary>
        /// Tag under which service settings are distributed to the server. It is handled by
        /// QuarantinePolicyActionServiceLoadSettings.
        /// </summary>
        internal const string EVENTTAG_QUARANTINE_POLICYACTION_SERVICE_LOAD_SETTINGS = "QUARANTINEPOLICYACTIONSERVICELOADSETTINGS";

        /// <summary>
        /// Tag that asks each instance to read its own settings again through GetSettings.
        /// </summary>
        internal const string EVENTTAG_QUARANTINE_POLICYACTION_SERVICE_RELOAD_SETTINGS = "QUARANTINEPOLICYACTIONSERVICERELOADSETTINGS";

        /// <summary>
        /// Slots of the array returned by GetMailContent. GetQuarantinedEmailContent reads the
        /// array through the same indexes.
        /// </summary>
        internal const int MAILCONTENT_HTMLBODY_INDEX = 0;

        internal const int MAILCONTENT_PLAINBODY_INDEX = 1;

        internal const int MAILCONTENT_HEADER_INDEX = 2;

        /// <summary>
        /// Length of that array; it must stay one more than the highest index above.
        /// </summary>
        private const int MAILCONTENT_RESULT_SIZE = 3;

        /// <summary>
        /// Page size for reading a user's quarantine list. A page shorter than this marks the last
        /// page.
        /// </summary>
        private const int DEFAULT_PAGING_SIZE = 500;

        /// <summary>
        /// 1,465 minutes, that is 24 hours plus 25 minutes. Added to DateTime.Today it gives 00:25
        /// on the next day: a service started at 15:00 first purges at 00:25 the following morning,
        /// and each run schedules the next one the same way.
        /// </summary>
        private const int RETENTIONDELETEQUARANTINEDEMAILS_INTERVAL_MINUTES = 24 * 60 + 25;
        #endregion

        #region Construction

        /// <summary>
		/// Constructs a <see cref="QuarantinePolicyActionService"/> instance.
		/// </summary>
        public QuarantinePolicyActionService()
            : base(new QuarantinePolicyActionServiceInformationProvider(SW_MODULE_GUID))
        {
            // Unlike the subscriptions made in StartPluginServiceCallback, this reload
            // subscription lasts across start and stop and is removed only in Dispose.
            DistributedEventPool.Current.Publish(EVENTTAG_QUARANTINE_POLICYACTION_SERVICE_LOAD_SETTINGS);
            DistributedEventPool.Current.Subscribe(EVENTTAG_QUARANTINE_POLICYACTION_SERVICE_RELOAD_SETTINGS, QuarantinePolicyActionServiceReloadSettings, false);
        }

        #endregion

        #region PluginService override

        /// <summary>
        /// Get the GUID of the module for which the plugin update service is synchronizing updates.
        /// </summary>
        /// <value>
        /// The GUID of the module for which the plugin update service is synchronizing updates.
        /// </value>
        public override Guid UpdateModuleGUID
        {
            get { return PolicyActionCommonConfiguration.UPDATE_MODULE_GUID; }
        }

        /// <summary>
        /// Determines if the plugin service implements an UsersMergeCallback method.
        /// </summary>
        /// <value>
        /// True if the plugin service implements UsersMergeCallback.
        /// </value>
        public override bool NotifyOnMergedUsers
        {
            // True makes the host call UserMergeCallback, which folds the quarantine lists of
            // merged users into the target user.
            get { return true; }
        }

        /// <summary>
        /// Determines if the plugin service implements an UserDeleteCallback method.
        /// </summary>
        /// <value>
        /// True if the plugin service implements UserDeleteCallback.
        /// </value>
        public override bool NotifyOnDeletedUsers
        {
            // True makes the host call UsersDeleteCallback, which empties the quarantine of each
            // deleted user.
            get { return true; }
        }

        /// <summary>
        /// Tells the module to start any processing.
        /// </summary>
        protected override void StartPluginServiceCallback()
        {
            // The whole start runs under the exclusive class lock, so callers that take SyncObject
            // wait until both the settings dictionary and the data provider exist.
            using (ReaderWriterLockManager classLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.ExclusiveWriterLock))
            {
                _policyActionSettings = new Dictionary<GuidPolicyActionTypeEnumPair, QuarantinePolicyActionSettings>();
                _dataProvider = CreateQuarantineServerDataProvider();
                // The reload tags are published locally here and also distributed to server and
                // clients below, so settings for this service and for the policy actions are
                // pushed again once the data provider exists.
                DistributedEventPool.Current.Publish(EVENTTAG_QUARANTINE_POLICYACTION_SERVICE_RELOAD_SETTINGS);
                DistributedEventPool.Current.Publish("QUARANTINEPOLICYACTIONRELOADSETTINGS");

                // Each subscription here has a matching Unsubscribe in StopPluginServiceCallback;
                // a subscription added here needs a matching removal there.
                DistributedEventPool.Current.Subscribe("QUARANTINEPOLICYACTIONSTOREEMAIL", QuarantinePolicyActionStoreEmail, false);
                DistributedEventPool.Current.Subscribe(EVENTTAG_QUARANTINE_POLICYACTION_SERVICE_LOAD_SETTINGS, QuarantinePolicyActionServiceLoadSettings, false);
                DistributedEventPool.Current.Subscribe("QUARANTINEPOLICYACTIONSENDQUARANTINEMESSAGE", QuarantinePolicyActionSendQuarantineMessage, false);
                DistributedEventPool.Current.Subscribe("QUARANTINEPOLICYACTIONLOADSETTINGS", QuarantinePolicyActionLoadSettings, false);

                // A usergroup change can change its time zone, and UsergroupUpdated reschedules
                // the notifications in response.
                SolutionEventPool.Current.Subscribe("USERGROUPDIRECTORYUPDATEINTERNAL", UsergroupUpdated);

                DistributedEventPool.Current.DistributeCommand(new DistributedEventCommand(EVENTTAG_QUARANTINE_POLICYACTION_SERVICE_RELOAD_SETTINGS, CommandTypeEnum.ServerAndClients));
                DistributedEventPool.Current.DistributeCommand(new DistributedEventCommand("QUARANTINEPOLICYACTIONRELOADSETTINGS", CommandTypeEnum.ServerAndClients));
                // The first retention run is at 00:25 on the following day; see
                // RETENTIONDELETEQUARANTINEDEMAILS_INTERVAL_MINUTES.
                _deleteTaskItem = new TaskItem(DateTime.Today.AddMinutes(RETENTIONDELETEQUARANTINEDEMAILS_INTERVAL_MINUTES), RetentionDeleteQuarantinedEmailsCallback);
                TaskTimer.Current.AddTaskItem(_deleteTaskItem);

                SolutionEventPool.Current.Subscribe("QUARANTINEDEMAILACOUNT", GetQuarantinedEmailCount);
            }
        }

        /// <summary>
        /// Creates the Quarantine Server Data Provider that is located in the (plugins subdirectory) of the current assembly
        /// </summary>
        /// <returns>The newly create Quarantine server dataprovider</returns>
        private static IQuarantineServerDataProvider CreateQuarantineServerDataProvider()
        {
            // The provider is loaded from the Plugins folder next to the running assembly; the
            // false argument is passed through as it stands.
            return DataProviderInfo.GetDatabaseProvider<IQuarantineServerDataProvider>(Path.Combine(Configuration.AssemblyPath, "Plugins"), false);
        }

        /// <summary>
        /// Tells the module to stop any processing.
        /// </summary>
        protected override void StopPluginServiceCallback()
        {
            // The event pool's writer lock is taken before the class lock and released after it.
            // This keeps distributed events from reaching a handler while subscriptions and state
            // are being torn down. The pool may already be gone during shutdown, hence the null
            // checks here and below.
            IReaderWriterLock earlyLock = DistributedEventPool.Current == null? null: DistributedEventPool.Current.SyncObject;
            if (earlyLock != null)
            {
                earlyLock.AcquireWriterLock();
            }

            using (ReaderWriterLockManager classLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.ExclusiveWriterLock))
            {
                if(DistributedEventPool.Current != null)
                {
                    DistributedEventPool.Current.Unsubscribe("QUARANTINEPOLICYACTIONSTOREEMAIL", QuarantinePolicyActionStoreEmail);
                    DistributedEventPool.Current.Unsubscribe(EVENTTAG_QUARANTINE_POLICYACTION_SERVICE_LOAD_SETTINGS, QuarantinePolicyActionServiceLoadSettings);
                    DistributedEventPool.Current.Unsubscribe("QUARANTINEPOLICYACTIONSENDQUARANTINEMESSAGE", QuarantinePolicyActionSendQuarantineMessage);
                    DistributedEventPool.Current.Unsubscribe("QUARANTINEPOLICYACTIONLOADSETTINGS", QuarantinePolicyActionLoadSettings);
                }

                if (SolutionEventPool.Current != null)
                {
                    SolutionEventPool.Current.Unsubscribe("USERGROUPDIRECTORYUPDATEINTERNAL", UsergroupUpdated);
                    SolutionEventPool.Current.Unsubscribe("QUARANTINEDEMAILACOUNT", GetQuarantinedEmailCount);

                }

                // Timer items are removed only when the process is not shutting down; during
                // shutdown the TaskTimer is left alone.
                if (_notificationTaskTimerItem != null && !Configuration.ShutdownFlag)
                {
                    TaskTimer.Current.RemoveTaskItem(ref _notificationTaskTimerItem, true);
                }

                if (_deleteTaskItem != null && !Configuration.ShutdownFlag)
                {
                    TaskTimer.Current.RemoveTaskItem(ref _deleteTaskItem, true);
                }

                // (a service stopped before it started, as the engine stops them when its licence login fails, has neither:
                // an exception here would leave the event pool's lock taken above held for good)
                _policyActionSettings?.Clear();
                _policyActionSettings = null;
                _dataProvider?.Dispose();
                _dataProvider = null;
            }

            if (earlyLock != null)
            {
                earlyLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Informs the module about the users that have has been deleted.
        /// </summary>
        /// <param name="uniqueUserIDs">The unique user ids of the deleted users.</param>
        protected override void UsersDeleteCallback(Guid[] uniqueUserIDs)
        {
            // The array is copied into a list for the provider's list overload. A failure is only
            // logged, so the host never sees it.
            try
            {
                List<Guid> uniqueUserIDList = new List<Guid>(uniqueUserIDs);
                _dataProvider.EmptyQuarantineEmailList(uniqueUserIDList);
            }
            catch (Exception e)
            {
                // The data provider's error goes to the plugin error log and the callback returns
                // normally.
                PluginHost.PublishToErrorLog(this, e);
            }
        }

        #endregion

        #region PluginService overrides

        /// <summary>
        /// Determines whether this module can only be installed by a plugin administrator.
        /// </summary>
        /// <value>
        /// True if only a plugin administrator can install this module.
        /// </value>
        public override bool PluginAdmin
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the description of the module.
        /// </summary>
        /// <param name="languageID">The language ID.</param>
        /// <returns>A description of the module</returns>
        public override string GetModuleDescription(int languageID)
        {
            return QuarantinePolicyActionTextResource.GetText(languageID, (int) QuarantinePolicyActionTextIDEnum.MODULE_DESCRIPTION);
        }

        /// <summary>
        /// Gets the full name of the module.
        /// </summary>
        /// <param name="languageID">The language ID.</param>
        /// <returns>The full name</returns>
        public override string GetModuleFullName(int languageID)
        {
            return QuarantinePolicyActionTextResource.GetText(languageID, (int) QuarantinePolicyActionTextIDEnum.MODULE_FULLNAME);
        }

        /// <summary>
        /// Gets the module GUID.
        /// </summary>
        /// <value>The module GUID.</value>
        public override Guid ModuleGUID
        {
            get { return MODULE_GUID; }
        }

        /// <summary>
        /// Loads module settings.
        /// </summary>
        /// <param name="settings">The settings to load.</param>
        protected override void LoadSettingsCallback(IPluginServiceSettings settings)
        {
            // Settings from the host are cast and distributed. A settings object of any other type
            // becomes null and is ignored.
            LoadSettingsCallback(settings as QuarantinePolicyActionServiceSettings, true);
        }

        /// <summary>
        /// Loads module settings.
        /// </summary>
        /// <param name="settings">The settings to load.</param>
        /// <param name="distribute">Determines if the modules settings should be distributed between the cluster</param>
        private static void LoadSettingsCallback(QuarantinePolicyActionServiceSettings settings, bool distribute)
        {
            // Only a non-null settings object with distribute set sends a ServerOnly command under
            // the load-settings tag. The handler for that tag passes false, so a command that
            // arrives is not sent on again.
            if (settings != null)
            {
                if (distribute)
                {
                    DistributedEventPool.Current.DistributeCommand(new DistributedEventCommand(EVENTTAG_QUARANTINE_POLICYACTION_SERVICE_LOAD_SETTINGS, settings, CommandTypeEnum.ServerOnly));
                }
            }
        }

        #endregion

        #region IPlugin implementation

        /// <summary>
        /// Creates a default version of the settings object for the given plugin.
        /// </summary>
        /// <returns>The default settings object</returns>
        public override IPluginServiceSettings CreateDefaultSettings()
        {
            return new QuarantinePolicyActionServiceSettings();
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Event that triggers the reloading of the modules configuration files
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event argument</param>
        private void QuarantinePolicyActionServiceReloadSettings(object sender, EventArgs e)
        {
            // GetSettings comes from the base service; the result goes through the override that
            // distributes it.
            LoadSettingsCallback(GetSettings());
        }

        /// <summary>
        /// Event used to store a email in the quarantine storage
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event argument</param>
        private void QuarantinePolicyActionStoreEmail(object sender, EventArgs e)
        {
            // Storing runs at the lowest thread priority while the write lasts. A single
            // QuarantinedEmail or an array of them is accepted; any other payload is ignored.
            using (ThreadPriorityChanger priorityChanger = new ThreadPriorityChanger(ThreadPriority.Lowest, true))
            {
                if (e as ObjectEventArgs != null && ((ObjectEventArgs) e).Result is QuarantinedEmail)
                {
                    _dataProvider.QuarantineEmail(((ObjectEventArgs) e).Result as QuarantinedEmail);
                }
                else if (e as ObjectEventArgs != null && ((ObjectEventArgs)e).Result is QuarantinedEmail[])
                {
                    _dataProvider.QuarantineEmail(((ObjectEventArgs)e).Result as QuarantinedEmail[]);
                }
            }
        }

        /// <summary>
        /// Event used to load the settings of the service
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event argument</param>
        private void QuarantinePolicyActionServiceLoadSettings(object sender, EventArgs e)
        {
            // The direct cast expects FeedbackObjectEventArgs and throws on any other argument
            // type. A result that is not service settings becomes null, which LoadSettingsCallback
            // ignores.
            QuarantinePolicyActionServiceSettings policyActionServiceSettings = ((FeedbackObjectEventArgs) e).Result as QuarantinePolicyActionServiceSettings;
            LoadSettingsCallback(policyActionServiceSettings, false);
        }

        /// <summary>
        /// Event used to load the settings of a policy action
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event argument</param>
        private void QuarantinePolicyActionLoadSettings(object sender, EventArgs e)
        {
            // The payload is an object array: the policy GUID as 16 bytes, the action type and the
            // settings. A payload that is not an object array is ignored, and so are null
            // settings.
            var resultEvent = ((FeedbackObjectEventArgs) e).Result as object[];

            if (resultEvent != null)
            {
                var policyGuid = new Guid(resultEvent[0] as byte[]);
                var actionType = (PolicyActionTypeEnum) resultEvent[1];
                var settings = resultEvent[2] as QuarantinePolicyActionSettings;
                if (settings != null)
                {
                    // Waits a bounded 5*1000 for the writer lock; if the lock cannot be had in
                    // that time, this update is dropped.
                    if (SyncObject.TryAcquireWriterLock(5*1000))
                    {
                        try
                        {
                            // No change is made once shutdown has started.
                            if (!Configuration.ShutdownFlag)
                            {
                                var policyActionTypeEnumPair = new GuidPolicyActionTypeEnumPair(policyGuid, actionType);

                                // Remove followed by Add replaces any existing entry for the same
                                // policy and type; Add alone would throw on a duplicate key.
                                _policyActionSettings.Remove(policyActionTypeEnumPair);
                                _policyActionSettings.Add(policyActionTypeEnumPair, settings);
                                // Any settings change can move notification times, so the schedule
                                // is rebuilt.
                                CalculateNotificationTimeout();
                            }
                        }
                        finally
                        {
                            SyncObject.ReleaseWriterLock();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Event used to send out an email to all members of the policy
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event argument</param>
        private void QuarantinePolicyActionSendQuarantineMessage(object sender, EventArgs e)
        {
            // The payload is the policy GUID as 16 bytes, and Guid.Empty is skipped. The members
            // are notified at once, outside the timed schedule.
            var policyUniqueId = new Guid(((ObjectEventArgs) e).Result as byte[]);
            if (policyUniqueId != Guid.Empty)
            {
                SendQuarantineMessageToPolicyMembers(policyUniqueId);
            }
        }

        /// <summary>
        /// Merges the quarantined email list for multiple users into one.
        /// </summary>
        /// <param name="targetUniqueUserID">The unique user id of the user the others are merged into.</param>
        /// <param name="sourceUniqueUserIDs">The unique user ids of the users to merge into it.</param>
        protected override void UserMergeCallback(Guid targetUniqueUserID, Guid[] sourceUniqueUserIDs)
        {
            // The data provider takes the target user first, then the users merged into it.
            List<Guid> uniqueUserIDs = new List<Guid>(sourceUniqueUserIDs.Length + 1);
            uniqueUserIDs.Add(targetUniqueUserID);
            uniqueUserIDs.AddRange(sourceUniqueUserIDs);
            _dataProvider.MergeQuarantineEmailList(uniqueUserIDs);
        }

        /// <summary>
        /// Gets the mail content for the quarantined e-mail the provided mailID belongs to
        /// </summary>
        /// <param name="mailID">The unique mailID of the mail</param>
        /// <returns>An array with the mail content of the quarantined mail</returns>
        [PluginMethodInvokeType(PluginInvokeTypeEnum.LocalOnly)]
        public string[] GetMailContent(Guid mailID)
        {
            // The reader lock is taken inside the try, so the finally always releases it. A mail
            // that is not found leaves mailData null, and the method then falls through to return
            // null; logged errors also give null.
            IMail mail = null;
            try
            {
                SyncObject.AcquireReaderLock();
                byte[] mailData;
                Guid policyUniqueId;
                CompressionTypeEnum compressionType;
                int originalLength;
                _dataProvider.GetQuarantinedEmail(mailID, out policyUniqueId, out mailData, out compressionType,
                                                  out originalLength);

                if (mailData != null)
                {
                    // Decompression can return null; the array is then returned with all three
                    // slots null.
                    mail = DecompressQuarantinedEmail(mailData, compressionType, originalLength);
                    mailData = null;

                    string[] mailContent = new string[MAILCONTENT_RESULT_SIZE];
                    mailContent[MAILCONTENT_HTMLBODY_INDEX] = null;
                    mailContent[MAILCONTENT_PLAINBODY_INDEX] = null;
                    mailContent[MAILCONTENT_HEADER_INDEX] = null;

                    if (mail != null)
                    {
                        mailContent[MAILCONTENT_HTMLBODY_INDEX] = mail.HtmlBody;
                        mailContent[MAILCONTENT_PLAINBODY_INDEX] = mail.TextBody;
                        mailContent[MAILCONTENT_HEADER_INDEX] = mail.AllHeaders.GetAsText();
                    }

                    // Each part is trimmed, and an empty result is then set to null, so callers
                    // only need to test for null. A body made only of whitespace therefore comes
                    // back as null.
                    if (mailContent[MAILCONTENT_HTMLBODY_INDEX] != null)
                    {
                        mailContent[MAILCONTENT_HTMLBODY_INDEX] = mailContent[MAILCONTENT_HTMLBODY_INDEX].Trim();
                    }

                    if (mailContent[MAILCONTENT_PLAINBODY_INDEX] != null)
                    {
                        mailContent[MAILCONTENT_PLAINBODY_INDEX] = mailContent[MAILCONTENT_PLAINBODY_INDEX].Trim();
                    }

                    if (mailContent[MAILCONTENT_HEADER_INDEX] != null)
                    {
                        mailContent[MAILCONTENT_HEADER_INDEX] = mailContent[MAILCONTENT_HEADER_INDEX].Trim();
                    }

                    if (string.IsNullOrEmpty(mailContent[MAILCONTENT_HTMLBODY_INDEX]))
                    {
                        mailContent[MAILCONTENT_HTMLBODY_INDEX] = null;
                    }

                    if (string.IsNullOrEmpty(mailContent[MAILCONTENT_PLAINBODY_INDEX]))
                    {
                        mailContent[MAILCONTENT_PLAINBODY_INDEX] = null;
                    }

                    if (string.IsNullOrEmpty(mailContent[MAILCONTENT_HEADER_INDEX]))
                    {
                        mailContent[MAILCONTENT_HEADER_INDEX] = null;
                    }

                    return mailContent;
                }
            }
            catch (Exception e)
            {
                PluginHost.PublishToErrorLog(this, e);
            }
            finally
            {
                SyncObject.ReleaseReaderLock();

                // The decompressed mail is disposed on the success path as well, after its strings
                // have been copied out.
                if (mail != null)
                {
                    mail.Dispose();
                    mail = null;
                }
            }

            return null;
        }

        /// <summary>
        /// Deletes all quarantined emails on the quarantine server for a Plugin user
        /// </summary>
        /// <param name="uniqueUserID">The unique user ID of the plugin user</param>
        [PluginMethodInvokeType(PluginInvokeTypeEnum.LocalOnly)]
        public void EmptyQuarantine(Guid uniqueUserID)
        {
            try
            {
                // Errors are logged and swallowed, so the caller cannot tell whether the
                // quarantine was emptied.
                _dataProvider.EmptyQuarantineEmailList(uniqueUserID);
            }
            catch (Exception e)
            {
                PluginHost.PublishToErrorLog(this, e);
            }
        }

        /// <summary>
        /// Delete specific quarantined mails.
        /// </summary>
        /// <param name="mailIDs">The mail ids of the mails to be deleted</param>
        [PluginMethodInvokeType(PluginInvokeTypeEnum.LocalOnly)]
        public void DeleteMails(Guid[] mailIDs)
        {
            try
            {
                // UnlockMails also calls this for the mails it delivered. Failures are only
                // logged.
                _dataProvider.DeleteQuarantineEmailList(mailIDs);
            }
            catch (Exception e)
            {
                PluginHost.PublishToErrorLog(this, e);
            }
        }

        /// <summary>
        /// Decompresses a quarantined e-mail in-memory
        /// </summary>
        /// <param name="mailData">The quarantined e-mail bytes</param>
        /// <param name="compressionType">The compression type used to compress the e-mail</param>
        /// <param name="originalLength">The original length of the mail</param>
        /// <returns>A <see cref="IPluginMail"/> instance containing the e-mail</returns>
        private IPluginMail DecompressQuarantinedEmail(byte[] mailData, CompressionTypeEnum compressionType, int originalLength)
        {
            // Handles Deflate and LZ4. Any other compression type leaves the buffer null and
            // returns null, and errors are logged and also return null.
            IASCIIStringBuffer uncompressedMail = null;
            Stream compressStream = null;
            Stream decompressStream = null;
            try
            {
                if (compressionType == CompressionTypeEnum.DeflateCompression)
                {
                    decompressStream = new MemoryStream(mailData);
                    // When the stored original length is unknown (zero or negative), the buffer
                    // starts at twice the compressed size: 5,000 compressed bytes give an initial
                    // size of 10,000.
                    if (originalLength <= 0)
                    {
                        originalLength = Convert.ToInt32(decompressStream.Length) * 2;
                    }
                    uncompressedMail = new ASCIIStringBuffer(originalLength);
                    compressStream = new InflaterInputStream(decompressStream);

                    byte[] uncompressedBlock = new byte[16384];
                    int uncompressedBlockLength;

                    // Inflates in blocks of 16,384 bytes until Read returns 0, adding each block
                    // to the buffer.
                    while ((uncompressedBlockLength = compressStream.Read(uncompressedBlock, 0, 16384)) != 0)
                    {
                        uncompressedMail.Append(uncompressedBlock, 0, uncompressedBlockLength);
                    }

                    compressStream.Close();
                    compressStream.Dispose();
                    compressStream = null;
                    uncompressedBlock = null;
                    decompressStream.Dispose();
                    decompressStream = null;
                }
                else if (compressionType == CompressionTypeEnum.LZ4)
                {
                    // The LZ4 branch mirrors the Deflate branch: the same buffer sizing and the
                    // same 16,384-byte read loop, with the decoder built from the arguments shown.
                    decompressStream = new MemoryStream(mailData);
                    if (originalLength <= 0)
                    {
                        originalLength = Convert.ToInt32(decompressStream.Length) * 2;
                    }
                    uncompressedMail = new ASCIIStringBuffer(originalLength);
                    compressStream = new LZ4Stream(decompressStream, System.IO.Compression.CompressionMode.Decompress, true, true, 1048576);

                    byte[] uncompressedBlock = new byte[16384];
                    int uncompressedBlockLength;

                    while ((uncompressedBlockLength = compressStream.Read(uncompressedBlock, 0, 16384)) != 0)
                    {
                        uncompressedMail.Append(uncompressedBlock, 0, uncompressedBlockLength);
                    }

                    compressStream.Close();
                    compressStream.Dispose();
                    compressStream = null;
                    uncompressedBlock = null;
                    decompressStream.Dispose();
                    decompressStream = null;
                }

                if (uncompressedMail != null)
                {
                    return new PluginMail(uncompressedMail);
                }
            }
            catch (Exception e)
            {
                PluginHost.PublishToErrorLog(this, e);
            }
            finally
            {
                if (compressStream != null)
                {
                    compressStream.Dispose();
                    compressStream = null;
                }
                if (uncompressedMail != null)
                {
                    uncompressedMail.Dispose();
                    uncompressedMail = null;
                }
                if (decompressStream != null)
                {
                    decompressStream.Dispose();
                    decompressStream = null;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlock mails.
        /// Unlocked mails will be send to the end user.
        /// </summary>
        /// <param name="mailIDs">The mail ids of the mails to be unlocked</param>
        [PluginMethodInvokeType(PluginInvokeTypeEnum.LocalOnly)]
        public void UnlockMails(Guid[] mailIDs)
        {
            // Releases a batch of mails to a single recipient. The user is resolved once, from the
            // first mail that is found, and every later mail in the batch goes to that same user.
            IPluginMail mail = null;
            try
            {
                SyncObject.AcquireReaderLock();
                byte[] mailData;
                Guid policyUniqueId;
                CompressionTypeEnum compressionType;
                int originalLength;
                IPluginUser user = null;
                List<Guid> deliveredMailIDs = new List<Guid>();

                foreach (Guid mailId in mailIDs)
                {
                    _dataProvider.GetQuarantinedEmail(mailId, out policyUniqueId, out mailData, out compressionType,
                                                      out originalLength);
                    if (mailData != null)
                    {
                        if (user == null)
                        {
                            // The ID the provider returns in policyUniqueId is looked up as a user
                            // in the global user list. If that ID is empty or unknown, the lookup
                            // is tried again with the next mail that is found.
                            if (policyUniqueId != Guid.Empty)
                            {
                                user =
                                    PluginHost.GetUserList(PluginUsergroupConstants.GLOBAL_USERGROUPID).GetUser(
                                        policyUniqueId);
                            }
                        }

                        if (user != null)
                        {
                            string smtpAddressUserMailbox = user.PrimarySMTPAddress;
                            IPluginUsergroup usergroup = PluginHost.UsergroupList.GetUsergroup(user.UsergroupID);

                            mail = DecompressQuarantinedEmail(mailData, compressionType, originalLength);
                            mailData = null;

                            if (mail != null)
                            {
                                // The released mail is marked with a header, announced through
                                // UNBLOCKEMAIL with the user, the mail and true, and then sent
                                // synchronously from the usergroup's system address to the user's
                                // primary SMTP address.
                                mail.AllHeaders.Add(new MailHeaderItem("X-PellaLor-Quarantine", "Released from quarantine"));
                                SolutionEventPool.Current.FireEvent("UNBLOCKEMAIL", new ObjectEventArgs(new object[] { user, mail, true}));
                                if (PluginHost.SendMail(PluginHostCallbackProcessingTypeEnum.Synchronous, MailStrategy.ConvertToSMTPAddress(usergroup.SystemFromAddress), smtpAddressUserMailbox, mail, this))
                                {
                                    // Only mails whose send reports success are collected for
                                    // deletion, so mails that fail to send or have no user stay in
                                    // quarantine.
                                    deliveredMailIDs.Add(mailId);
                                }
                                mail.Dispose();
                                mail = null;
                            }
                        }
                    }
                }
                // Delivered mails are deleted in one batch at the end. If an exception breaks off
                // the loop, this call is skipped and those mails stay stored.
                DeleteMails(deliveredMailIDs.ToArray());
            }
            catch (Exception e)
            {
                PluginHost.PublishToErrorLog(this, e);
            }
            finally
            {
                SyncObject.ReleaseReaderLock();
                if (mail != null)
                {
                    mail.Dispose();
                    mail = null;
                }
            }
        }

        /// <summary>
        /// Determines if the specified plugin user is allowed to unblock quarantined emails in his/her own quarantine box
        /// </summary>
        /// <param name="uniqueUserID">Unique user ID of the plugin user</param>
        /// <returns>True if the user is allowed to unblock quarantined e-mails</returns>
        [PluginMethodInvokeType(PluginInvokeTypeEnum.LocalOnly)]
        public bool IsUserAllowedToUnblock(Guid uniqueUserID)
        {
            // Block settings are checked first and take precedence over Recommend. An unknown
            // user, or a policy with neither entry, is allowed to unblock by default.
            IPluginUser user = PluginHost.GetUserList(PluginUsergroupConstants.GLOBAL_USERGROUPID).GetUser(uniqueUserID);
            if (user != null)
            {
                using (var rwSyncObject = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.SharedReaderLock))
                {
                    QuarantinePolicyActionSettings settings;
                    if (_policyActionSettings.TryGetValue(new GuidPolicyActionTypeEnumPair(user.PolicyGUID, PolicyActionTypeEnum.Block), out settings)
                        || _policyActionSettings.TryGetValue(new GuidPolicyActionTypeEnumPair(user.PolicyGUID, PolicyActionTypeEnum.Recommend), out settings))
                    {
                        return settings.AllowUserUnlockEmails;
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Determines if the specified plugin user is allowed to delete quarantined emails in his/her own quarantine box
        /// </summary>
        /// <param name="uniqueUserID">Unique user ID of the plugin user</param>
        /// <returns>True if the user is allowed to delete quarantined e-mails</returns>
        [PluginMethodInvokeType(PluginInvokeTypeEnum.LocalOnly)]
        public bool IsUserAllowedToDelete(Guid uniqueUserID)
        {
            // Uses the same lookup order and default as IsUserAllowedToUnblock, but reads
            // AllowUsersDeleteEmails.
            IPluginUser user = PluginHost.GetUserList(PluginUsergroupConstants.GLOBAL_USERGROUPID).GetUser(uniqueUserID);
            if (user != null)
            {
                using (var rwSyncObject = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.SharedReaderLock))
                {
                    QuarantinePolicyActionSettings settings;
                    if (_policyActionSettings.TryGetValue(new GuidPolicyActionTypeEnumPair(user.PolicyGUID, PolicyActionTypeEnum.Block), out settings)
                        || _policyActionSettings.TryGetValue(new GuidPolicyActionTypeEnumPair(user.PolicyGUID, PolicyActionTypeEnum.Recommend), out settings))
                    {
                        return settings.AllowUsersDeleteEmails;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Gets a list of quarantined emails for a specific user
        /// </summary>
        /// <param name="uniqueUserID">Unique user ID of the plugin user</param>
        /// <returns>A list where each entry is a quarantined e-mail in the specified users quarantine box</returns>
        [PluginMethodInvokeType(PluginInvokeTypeEnum.LocalOnly)]
        public QuarantinedEmailList GetQuarantinedEmailList_Legacy(Guid uniqueUserID)
        {
            // The lock entry for this user is fetched or created, and its count raised, under the
            // class writer lock. The monitor itself is entered outside that lock, so a slow
            // listing for one user does not hold up other users.
            Pair<object, int> lockObject = null;
            IQuarantineDatabaseConnection databaseConnection;

            using (ReaderWriterLockManager classLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.ExclusiveWriterLock))
            {
                if (!_getQuarantineLockManager.TryGetValue(uniqueUserID, out lockObject))
                {
                    lockObject = new Pair<object, int>(new object(), 0);
                    _getQuarantineLockManager.Add(uniqueUserID, lockObject);
                }

                lockObject.Second++;
            }


            databaseConnection = null;
            try
            {
                // The monitor serialises listings and notification runs for the same user, both of
                // which run the provider's prepare, read and finish sequence.
                Monitor.Enter(lockObject.First);

                databaseConnection = _dataProvider.GetQuarantineDatabaseConnection();
                // Pages are read only after Prepare succeeds, and the inner finally calls Finish
                // whenever it did. A null connection or a failed Prepare returns an empty list.
                if (databaseConnection != null && _dataProvider.PrepareGetQuarantinedEmailList(uniqueUserID, false, databaseConnection))
                {
                    try
                    {
                        // Paging starts from long.MinValue and each request asks for
                        // DEFAULT_PAGING_SIZE entries after the last EntryID. With 1,200 mails the
                        // pages hold 500, 500 and 200, and the short page ends the loop; with
                        // exactly 1,000 mails a third, empty page ends it.
                        long lastMailID = long.MinValue;

                        QuarantinedEmailList returnList = new QuarantinedEmailList();
                        // Shutdown stops the loop and returns whatever has been read so far.
                        while (!Configuration.ShutdownFlag)
                        {
                            QuarantinedEmailList list = _dataProvider.GetQuarantinedEmailList(uniqueUserID, lastMailID, DEFAULT_PAGING_SIZE, databaseConnection);
                            int listCounter = list.Count;
                            if (listCounter == 0)
                            {
                                break;
                            }
                            
                            returnList.AddRange(list);
                            if (listCounter != DEFAULT_PAGING_SIZE)
                            {
                                break;
                            }
                            lastMailID = list[listCounter - 1].EntryID;
                        }
                        return returnList;
                    }
                    finally
                    {
                        _dataProvider.FinishGetQuarantinedEmailList(uniqueUserID, databaseConnection);
                    }
                }
            }
            finally
            {
                // The connection is released first. The count is then lowered under the writer
                // lock and the entry removed when it reaches zero, and only after that is the
                // monitor exited.
                if (databaseConnection != null)
                {
                    _dataProvider.ReleaseQuarantineDatabaseConnection(databaseConnection);
                    databaseConnection = null;
                }
                if (lockObject != null)
                {
                    using (ReaderWriterLockManager classLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.ExclusiveWriterLock))
                    {
                        if (--lockObject.Second == 0)
                        {
                            _getQuarantineLockManager.Remove(uniqueUserID);
                        }
                    }
                    Monitor.Exit(lockObject.First);
                }
            }
            return new QuarantinedEmailList(0);
        }

        /// <summary>
        /// Sends the quarantine message to a specific user
        /// </summary>
        /// <param name="uniqueUserID">Unique user ID of the plugin user</param>
        [PluginMethodInvokeType(PluginInvokeTypeEnum.LocalOnly)]
        public void SendQuarantineMessageToUser(Guid uniqueUserID)
        {
            // Unknown users get no message.
            IPluginUser user = PluginHost.GetUserList(PluginUsergroupConstants.GLOBAL_USERGROUPID).GetUser(uniqueUserID);
            if (user != null)
            {
                SendQuarantineMessageToUserInternal(user);
            }
        }

        /// <summary>
        /// Calculates when a time is suited for sending out a notification e-mail
        /// </summary>
        private void CalculateNotificationTimeout()
        {
            // Passes a starting time one hour from now: a settings change at 14:10 passes 15:10.
            CalculateNotificationTimeout(DateTime.Now.AddHours(1));
        }

        /// <summary>
        /// Calculates when a time is suited for sending out a notification e-mail
        /// </summary>
        /// <param name="dt">The starting time</param>
        private void CalculateNotificationTimeout(DateTime dt)
        {
            // Rebuilds the single pending notification task under the class writer lock. The old
            // task is removed, and each policy action's notification times are shifted into its
            // usergroup's time zone. The first entry of the sorted result then supplies the new
            // task's time.
            using (ReaderWriterLockManager classLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.ExclusiveWriterLock))
            {
                if (_notificationTaskTimerItem != null && TaskTimer.Current != null)
                {
                    TaskTimer.Current.RemoveTaskItem(ref _notificationTaskTimerItem, true);
                }

                Dictionary<GuidPolicyActionTypeEnumPair, bool[,]> notificationTimeoutMap = new Dictionary<GuidPolicyActionTypeEnumPair, bool[,]>();
                foreach (GuidPolicyActionTypeEnumPair policyAction in _policyActionSettings.Keys)
                {
                    QuarantinePolicyActionSettings settings = _policyActionSettings[policyAction];
                    IPolicy policy = PolicyManager.Current.GetPolicy(policyAction.PolicyGUID);
                    // Policies of the global usergroup, and policies whose usergroup cannot be
                    // found, get no scheduled notification.
                    if (policy != null && policy.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
                    {
                        TimeZoneTypeEnum timeZoneType;
                        bool[,] shiftedTimes;

                        IUsergroup usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(policy.UsergroupID);
                        if (usergroup != null)
                        {
                            timeZoneType = usergroup.TimeZoneType;

                            shiftedTimes = settings.ShiftedNotificationTime(timeZoneType);
                            notificationTimeoutMap.Add(policyAction, shiftedTimes);
                        }
                    }
                }

                // The sorted list is kept for the callback. An empty list leaves no task scheduled
                // until the next recalculation.
                _notificationDateTimeList = TimeSelectionControl.SortTimeSelections(notificationTimeoutMap, TimeSelectionControl.ViewTypeEnum.SystemTime, dt);
                if (_notificationDateTimeList.Count != 0)
                {
                    _notificationTaskTimerItem = new TaskItem(_notificationDateTimeList[0].Second, SendQuarantineMessageToPolicyMembersTaskItemCallback);
                    TaskTimer.Current.AddTaskItem(_notificationTaskTimerItem);
                }
            }
        }

        /// <summary>
        /// Callback method that is invoked when the quarantine task item should process
        /// </summary>
        private void SendQuarantineMessageToPolicyMembersTaskItemCallback()
        {
            // The next starting time is taken before any mail is sent, so the time spent sending
            // does not push it later. Only the cluster master sends, but every node reschedules at
            // the end.
            DateTime dt = DateTime.Now.AddHours(1);
            if (IsClusterMaster)
            {
                List<Guid> policyGuids = new List<Guid>();
                using (ReaderWriterLockManager classLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.SharedReaderLock))
                {
                    if (_notificationTaskTimerItem != null)
                    {
                        TaskTimer.Current.RemoveTaskItem(_notificationTaskTimerItem);
                        _notificationTaskTimerItem.Dispose();
                        _notificationTaskTimerItem = null;
                    }

                    // Collects the policies due now: the leading entries whose time equals the
                    // first entry's time, stopping at the first later one. Two policies both due
                    // at 08:00 are handled in the same run.
                    if (_notificationDateTimeList.Count != 0)
                    {
                        DateTime processTime = _notificationDateTimeList[0].Second;

                        foreach (Pair<GuidPolicyActionTypeEnumPair, DateTime> notificationPair in _notificationDateTimeList)
                        {
                            if (notificationPair.Second != processTime)
                            {
                                break;
                            }

                            policyGuids.Add(notificationPair.First.PolicyGUID);
                        }
                    }
                }

                // Sending happens after the lock is released, because each user involves the data
                // provider and the mail host.
                foreach (Guid policyGuid in policyGuids)
                {
                    SendQuarantineMessageToPolicyMembers(policyGuid);
                }
            }

            CalculateNotificationTimeout(dt);
        }

        /// <summary>
        /// Sends out a quarantine message to all users in a policyAction
        /// </summary>
        /// <param name="policyGUID">Unique policy guid</param>
        private void SendQuarantineMessageToPolicyMembers(Guid policyGUID)
        {
            PluginUserList pluginUsers = null;
            // Only the user list lookup runs under the shared lock. Each user is then handled
            // separately, and errors in the sending part are logged inside
            // SendQuarantineMessageToUserInternal without stopping the remaining users.
            using (ReaderWriterLockManager classLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.SharedReaderLock))
            {
                pluginUsers = PluginHost.GetUserList(PluginUsergroupConstants.GLOBAL_USERGROUPID).GetPolicyUsers(policyGUID);
            }

            foreach (IPluginUser currentUser in pluginUsers)
            {
                SendQuarantineMessageToUserInternal(currentUser);
            }
        }

        /// <summary>
        /// Internal method used to send a quarantine message to a specific user
        /// </summary>
        /// <param name="user">The plugin user to send the message to</param>
        private void SendQuarantineMessageToUserInternal(IPluginUser user)
        {
            // Builds and sends one list of the user's quarantined mails; anonymous and non-login
            // users are skipped. Under the writer lock it takes the user's lock entry and reads
            // the link settings: Block before Recommend, with both links shown when neither entry
            // exists. It then purges mails past retention, pages through what remains to build one
            // HTML line per mail, marks the mails as notified and sends the result.
            if (user.SecurityType != SecurityTypeEnum.Anonymous && user.SecurityType != SecurityTypeEnum.NonLoginUser)
            {
                IPluginMail mail = null;
                bool displayAdminLink = true;
                bool displayUnlockLink = true;
                Pair<object, int> lockObject = null;

                using (var rwSyncObject = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.ExclusiveWriterLock))
                {
                    if (!_getQuarantineLockManager.TryGetValue(user.UniqueID, out lockObject))
                    {
                        lockObject = new Pair<object, int>(new object(), 0);
                        _getQuarantineLockManager.Add(user.UniqueID, lockObject);
                    }

                    lockObject.Second++;
                    QuarantinePolicyActionSettings settings;
                    if (_policyActionSettings.TryGetValue(new GuidPolicyActionTypeEnumPair(user.PolicyGUID, PolicyActionTypeEnum.Block), out settings) 
                        || _policyActionSettings.TryGetValue(new GuidPolicyActionTypeEnumPair(user.PolicyGUID, PolicyActionTypeEnum.Recommend), out settings))
                    {
                        displayAdminLink = settings.ShowAdminLinkInNotificationEmails;
                        displayUnlockLink = settings.AllowUserUnlockEmails;
                    }
                }

                bool processingDone = false;
                IQuarantineDatabaseConnection databaseConnection = null;
                try
                {
                    IPluginUsergroup usergroup = PluginHost.UsergroupList.GetUsergroup(user.UsergroupID);
                    string smtpAddressUserMailbox = user.PrimarySMTPAddress;

                    StringBuilder mailContent = new StringBuilder(4096);
                    bool addedMail = false;

                    // When the admin link must be hidden, the marker |AS| is passed as the first
                    // and last format arguments so that it wraps the login link in the intro.
                    // Later, everything from the first marker through the last one is cut out.
                    // When the link is shown, empty strings are passed and nothing is cut.
                    var adminLink = !displayAdminLink ? "|AS|" : string.Empty;

                    // The intro login link always includes the port, unlike the per-mail links
                    // below.
                    mailContent.Append(_stringFormatter.Format(QuarantinePolicyActionTextResource.GetText(user.LanguageID, (int)QuarantinePolicyActionTextIDEnum.QUARANTINE_INTRO), 
                        adminLink,
                        "<a href=\"" + usergroup.AdministrationModuleAddress + ":" + usergroup.AdministrationModulePort + "/" + PellaLor.Common.Plugin.v1.Client.Web.Controls.LoginAssistant.AssistLoginOfUser(user.UniqueID) + "\">",
                        "</a>",
                        adminLink));
                    mailContent.Append("<br/><br/>");
                    
                    // Picks the longest retention among the enabled Recommend and Block settings,
                    // with int.MinValue meaning none. With Recommend at 14 days and Block at 30
                    // days, both enabled, the result is 30; with retention off in both, nothing is
                    // purged here.
                    int retentionDays = int.MinValue;
                    foreach (var policyAction in new [] { new GuidPolicyActionTypeEnumPair(user.PolicyGUID, PolicyActionTypeEnum.Recommend), new GuidPolicyActionTypeEnumPair(user.PolicyGUID, PolicyActionTypeEnum.Block)})
                    {
                        QuarantinePolicyActionSettings settings;
                        if (_policyActionSettings.TryGetValue(policyAction, out settings) && settings.RetentionEnabled)
                        {
                            if (settings.RetentionDays > retentionDays)
                            {
                                retentionDays = settings.RetentionDays;
                            }
                        }
                    }

                    if (retentionDays != int.MinValue)
                    {
                        _dataProvider.DeleteQuarantineEmailList(user.UniqueID, retentionDays); 
                    }

                    long lastMailID = long.MinValue;
                    databaseConnection = _dataProvider.GetQuarantineDatabaseConnection();

                    if(databaseConnection != null)
                    {
                        // The monitor is entered only once a connection is available. Prepare is
                        // called with true here, where the listing passes false.
                        Monitor.Enter(lockObject.First);
                        processingDone = _dataProvider.PrepareGetQuarantinedEmailList(user.UniqueID, true, databaseConnection);

                        if (processingDone)
                        {
                            while (true)
                            {
                                QuarantinedEmailList list = _dataProvider.GetQuarantinedEmailList(user.UniqueID, lastMailID, DEFAULT_PAGING_SIZE, databaseConnection);
                                int listCounter = list.Count;
                                QuarantinedEmailListEntry metaInfo;

                                // Each mail becomes one link line. As in
                                // GetQuarantinedEmailList_Legacy, a page shorter than
                                // DEFAULT_PAGING_SIZE ends the loop, and an empty page does too
                                // because its count of 0 differs from the page size.
                                for (int index = 0; index != listCounter; index++)
                                {
                                    metaInfo = list[index];

                                    string subject = metaInfo.Subject.Trim();
                                    string senderEmail = string.Empty;
                                    // The sender shown is the first mailbox parsed from the From
                                    // header; if none parses, the grey sender tag is left out.
                                    List<MailStrategy.MailboxData> listMailbox = MailStrategy.ExtractMailboxListFromHeader(metaInfo.From.Trim());
                                    if (listMailbox.Count != 0)
                                    {
                                        senderEmail = MailStrategy.ConvertToEmailAddress(listMailbox[0].EmailAddress);
                                    }

                                    // The 64-byte unlock code is the mail ID in bytes 0 to 15, the
                                    // user ID in bytes 16 to 31, and the SHA-256 of those 32 bytes
                                    // in bytes 32 to 63. It is Base64-encoded to 88 characters and
                                    // then URL-encoded into the d parameter.
                                    byte[] unlockCode = new byte[16 + 16 + 32];

                                    Buffer.BlockCopy(metaInfo.MailID.ToByteArray(), 0, unlockCode, 0, 16);
                                    Buffer.BlockCopy(metaInfo.UniqueUserID.ToByteArray(), 0, unlockCode, 16, 16);

                                    using (var sha256 = new SHA256Managed())
                                    {
                                        var hash = sha256.ComputeHash(unlockCode, 0, 32);
                                        Buffer.BlockCopy(hash, 0, unlockCode, 32, 32);
                                    }

                                    // Internet address
                                    var addressManagement = usergroup.AdministrationModuleAddress;

                                    // Port 80 is left out of the link, and any other port is
                                    // appended: port 8080 gives host:8080.
                                    if (usergroup.AdministrationModulePort != 80)
                                    {
                                        addressManagement += ":" + usergroup.AdministrationModulePort.ToString(CultureInfo.InvariantCulture);
                                    }

                                    // The link text uses the unblock wording when users may
                                    // unblock and the plain entry wording otherwise. Subject and
                                    // sender are HTML-encoded before they go into the body.
                                    mailContent.Append("<a href=\"" + addressManagement + "/QU/?d=" + HttpUtility.UrlEncode(Convert.ToBase64String(unlockCode)) + "\">" + 
                                        QuarantinePolicyActionTextResource.GetText(user.LanguageID, displayUnlockLink ? (int)QuarantinePolicyActionTextIDEnum.QUARANTINE_UNBLOCK_TEXT : (int)QuarantinePolicyActionTextIDEnum.QUARANTINE_ENTRY_TEXT) + 
                                        "</a>" + " :: " + HttpUtility.HtmlEncode(subject));

                                    if (!string.IsNullOrEmpty(senderEmail))
                                    {
                                        mailContent.Append(" <span style=\"color:#a0a0a0;font-size:9px;font-style:italic;\">[" + HttpUtility.HtmlEncode(senderEmail) + "]</span>");
                                    }

                                    mailContent.Append("<br/><br/>");
                                    mailContent.Append("\r\n");

                                    addedMail = true;
                                }

                                if (listCounter != DEFAULT_PAGING_SIZE)
                                {
                                    break;
                                }
                                // The next page continues after the last entry of this full page.
                                lastMailID = list[listCounter - 1].EntryID;
                            }

                            // The notification state is set only when the list holds at least one
                            // mail.
                            if (addedMail)
                            {
                                _dataProvider.SetQuarantinedEmailNotificationState(user.UniqueID, QuarantinedEmailNotificationStateEnum.NotificationSent, databaseConnection);
                            }

                            // processingDone stays true only if Finish reported false, and in that
                            // case the finally block calls Finish once more. An exception inside
                            // the loop also leaves it true, so Finish still runs.
                            processingDone = !_dataProvider.FinishGetQuarantinedEmailList(user.UniqueID, databaseConnection);
                        }
                        // On the normal path the count is lowered and the monitor exited here.
                        // lockObject is cleared next so that the finally block does not repeat
                        // this.
                        lockObject.Second--;
                        Monitor.Exit(lockObject.First);
                    }

                    lockObject = null;

                    if (addedMail)
                    {
                        string message = mailContent.ToString();

                        // Strip out the section marked for the admin link
                        if (!string.IsNullOrEmpty(adminLink))
                        {
                            // With the marker, an intro such as 'Hello |AS|<a ...>admin</a>|AS|
                            // there' becomes 'Hello  there'. If only one marker is found, the
                            // first and last index coincide and just that marker is removed.
                            var firstIndex = message.IndexOf(adminLink, StringComparison.InvariantCulture);
                            if (firstIndex != -1)
                            {
                                var lastIndex = message.LastIndexOf(adminLink, StringComparison.InvariantCulture);
                                if (lastIndex != -1)
                                {
                                    message = message.Substring(0, firstIndex) + message.Substring(lastIndex + adminLink.Length);
                                }
                            }
                        }
                        // The body is wrapped by the solution email formatter and then addressed
                        // from the usergroup's system address to the user's primary SMTP address.
                        var formatter = ObjectContainer.ResolveSingleton<ISolutionEmailFormatter>();
                        mail = formatter.CreateSolutionEmail(message, true);

                        mail.Subject = QuarantinePolicyActionTextResource.GetText(user.LanguageID, (int)QuarantinePolicyActionTextIDEnum.QUARANTINE_SUBJECT);
                        mail.From = new MailStrategy.MailboxData(MailStrategy.ConvertToEmailAddress(usergroup.SystemFromAddress));

                        List<MailStrategy.MailboxData> listTo = new List<MailStrategy.MailboxData>(1);
                        listTo.Add(new MailStrategy.MailboxData(MailStrategy.ConvertToEmailAddress(smtpAddressUserMailbox)));
                        mail.To = listTo;
                        // X-Auto-Response-Suppress asks receiving servers not to send
                        // out-of-office, delivery or read reports back for this message.
                        // Return-Path points at the system address.
                        mail.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
                        mail.AllHeaders.Add(new MailHeaderItem("Return-Path", MailStrategy.ConvertToSMTPAddress(usergroup.SystemFromAddress)));

                        // The mails listed stay in quarantine; only their notification state was
                        // changed above.
                        PluginHost.SendMail(PluginHostCallbackProcessingTypeEnum.Synchronous, MailStrategy.ConvertToSMTPAddress(usergroup.SystemFromAddress), smtpAddressUserMailbox, mail, this);
                    }
                }
                catch (Exception e)
                {
                    PluginHost.PublishToErrorLog(this, e);
                }
                finally
                {
                    if (processingDone)
                    {
                        _dataProvider.FinishGetQuarantinedEmailList(user.UniqueID, databaseConnection);
                    }
                    if (databaseConnection != null)
                    {
                        _dataProvider.ReleaseQuarantineDatabaseConnection(databaseConnection);
                        databaseConnection = null;
                    }
                    if (lockObject != null)
                    {
                        using (ReaderWriterLockManager classLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.ExclusiveWriterLock))
                        {
                            if (--lockObject.Second == 0)
                            {
                                _getQuarantineLockManager.Remove(user.UniqueID);
                            }
                        }
                        Monitor.Exit(lockObject.First);
                    }

                    if (mail != null)
                    {
                        mail.Dispose();
                        mail = null;
                    }
                }
            }
        }

        /// <summary>
        /// Callback method that is invoked when the delete task item should process
        /// </summary>
        private void RetentionDeleteQuarantinedEmailsCallback()
        {
            // The shared lock is held for the whole run, including purging and compaction, and
            // released in the outer finally.
            var processArea = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.SharedReaderLock);
            
            try
            {
                // The task that just fired is removed first. A new one is scheduled at the end on
                // every node, for 00:25 on the following day.
                if (_deleteTaskItem != null)
                {
                    TaskTimer.Current.RemoveTaskItem(ref _deleteTaskItem, true);
                }

                if (IsClusterMaster)
                {
                    PluginHost.PublishToActivityLog(this, "Quarantine e-mail rentention check :: Start");
                    using (ThreadPriorityChanger priorityChanger = new ThreadPriorityChanger(ThreadPriority.Lowest, true))
                    {
                        try
                        {
                            var allUsers = PluginHost.GetUserList(PluginUsergroupConstants.GLOBAL_USERGROUPID);
                            var processedUsers = new List<Guid>(allUsers.Count);
                            // Process all users in a policy first
                            foreach (var policyActionType in _policyActionSettings.Keys)
                            {
                                var settings = _policyActionSettings[policyActionType];

                                var usersInPolicyAction = allUsers.GetPolicyUsers(policyActionType.PolicyGUID);
                                foreach (var user in usersInPolicyAction)
                                {
                                    processedUsers.Add(user.UniqueID);
                                    if (settings.RetentionEnabled)
                                    {
                                        _dataProvider.DeleteQuarantineEmailList(user.UniqueID, settings.RetentionDays);
                                    }
                                }
                            }

                            // Remove quarantine emails for users that are not in a valid policy
                            foreach (var user in allUsers)
                            {
                                // Users in no configured policy get the same call with a fixed 10
                                // in the retention argument.
                                if (!processedUsers.Contains(user.UniqueID))
                                {
                                    _dataProvider.DeleteQuarantineEmailList(user.UniqueID, 10);
                                }
                            }

                            // Reclaim disk space used after deletion
                            PluginHost.PublishToActivityLog(this, "Quarantine e-mail rentention check :: Compacting database");
                            // Compaction runs after the deletions and inside the same try, so a
                            // failure there is logged like any other.
                            _dataProvider.Compact();
                        }
                        catch (Exception e)
                        {
                            PluginHost.PublishToErrorLog(this, e);
                        }
                        finally
                        {
                            PluginHost.PublishToActivityLog(this, "Quarantine e-mail rentention check :: Finished");
                        }
                    }
                }

                // The task is rescheduled even on nodes that are not the master and after a failed
                // purge, so the daily cycle continues.
                _deleteTaskItem = new TaskItem(DateTime.Today.AddMinutes(RETENTIONDELETEQUARANTINEDEMAILS_INTERVAL_MINUTES), RetentionDeleteQuarantinedEmailsCallback);
                TaskTimer.Current.AddTaskItem(_deleteTaskItem);

            }
            finally
            {
                processArea.Dispose();
            }
        }

        /// <summary>
        /// Event used when a usergroup has been updated
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event argument</param>
        private void UsergroupUpdated(object sender, EventArgs e)
        {
            // Any usergroup other than the global one triggers a reschedule, because a group's
            // time zone feeds into the notification times.
            IUsergroup updatedUsergroup = ((e as ObjectEventArgs)?.Result as IUsergroup);
            if (updatedUsergroup != null && updatedUsergroup.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
            {
                CalculateNotificationTimeout();
            }
        }

        /// <summary>
        /// Answers a count request for one user. Several handlers may answer the same event: the
        /// first sets FeedbackResult, later ones add to it when it holds a uint, and a value of any
        /// other type is left unchanged.
        /// </summary>
        private void GetQuarantinedEmailCount(object sender, EventArgs e)
        {
            var feedbackObjectEvent = e as FeedbackObjectEventArgs;

            if (feedbackObjectEvent != null)
            {
                var pluginUser = feedbackObjectEvent.Result as IPluginUser;
                if (pluginUser != null)
                {
                    var counter = _dataProvider.GetQuarantineEmailCount(pluginUser.UniqueID);

                    if (feedbackObjectEvent.FeedbackResult == null)
                    {
                        feedbackObjectEvent.FeedbackResult = counter;
                    }
                    else
                    {
                        if (feedbackObjectEvent.FeedbackResult is uint)
                        {
                            feedbackObjectEvent.FeedbackResult = (uint)feedbackObjectEvent.FeedbackResult + counter;
                        }
                    }
                }
            }
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Cleans up the used resources.
        /// </summary>
        /// <param name="disposing">True if it should called from object instead of from the garbage collector.</param>
        protected override void Dispose(bool disposing)
        {
            // The reload subscription from the constructor is removed only on an explicit dispose.
            // The timer items and the data provider are released in either case.
            if (disposing)
            {
                DistributedEventPool.Current.Unsubscribe(EVENTTAG_QUARANTINE_POLICYACTION_SERVICE_RELOAD_SETTINGS, QuarantinePolicyActionServiceReloadSettings);
            }

            if (_deleteTaskItem != null && TaskTimer.Current != null)
            {
                TaskTimer.Current.RemoveTaskItem(ref _deleteTaskItem, true);
            }

            if (_notificationTaskTimerItem != null && TaskTimer.Current != null)
            {
                TaskTimer.Current.RemoveTaskItem(ref _notificationTaskTimerItem, true);
            }

            if (_dataProvider != null)
            {
                _dataProvider.Dispose();
                _dataProvider = null;
            }

            base.Dispose(disposing);
        }
        #endregion
        /// <summary>
        /// Returns the full raw mail bytes after decompression, or null when the mail is not found
        /// or an error is logged. The string ID is parsed outside the try, so a malformed ID throws
        /// to the caller.
        /// </summary>
        [PluginMethodInvokeType(PluginInvokeTypeEnum.LocalOnly)]
        public byte[] GetQuarantinedEmailData(string mailID, Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            var mid = new Guid(mailID);
            IPluginMail mail = null;
            try
            {
                SyncObject.AcquireReaderLock();
                byte[] mailData;
                Guid policyUniqueId;
                CompressionTypeEnum compressionType;
                int originalLength;
                _dataProvider.GetQuarantinedEmail(mid, out policyUniqueId, out mailData, out compressionType,
                                                  out originalLength);

                if (mailData != null)
                {
                    mail = DecompressQuarantinedEmail(mailData, compressionType, originalLength);
                    if (mail != null)
                    {
                        return mail.GetMailBytes();
                    }
                }
            }
            catch (Exception e)
            {
                PluginHost.PublishToErrorLog(this, e);
            }
            finally
            {
                SyncObject.ReleaseReaderLock();

                if (mail != null)
                {
                    mail.Dispose();
                    mail = null;
                }
            }
            return null;
        }

        [PluginMethodInvokeType(PluginInvokeTypeEnum.LocalOnly)]
        public QuarantinedEmailContent GetQuarantinedEmailContent(string mailID, Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            // The same Guid parsing applies here. The ID is returned in the N format, 32 hex
            // digits without hyphens, together with the three parts from GetMailContent.
            var mid = new Guid(mailID);
            var contents = GetMailContent(mid);
            if (contents == null)
            {
                return null;
            }
            return new QuarantinedEmailContent(mid.ToString("N"), contents[MAILCONTENT_HTMLBODY_INDEX], contents[MAILCONTENT_PLAINBODY_INDEX], contents[MAILCONTENT_HEADER_INDEX]);
        }

        [PluginMethodInvokeType(PluginInvokeTypeEnum.LocalOnly)]
        public QuarantinedEmailInfoList GetQuarantinedEmailList(Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            // Adapts the legacy list: each entry keeps its subject, sender and UTC creation time,
            // takes its ID in the N format, and gets TriState.Unknown for the last field.
            var legacyList = GetQuarantinedEmailList_Legacy(uniqueUserID);
            var result = new QuarantinedEmailInfoList(legacyList.Count);

            foreach (var entry in legacyList)
            {
                result.Add(new QuarantinedEmailInfo(entry.MailID.ToString("N"), entry.Subject, entry.From, entry.CreatetimeUTC, TriState.Unknown));
            }
            return result;
        }

        [PluginMethodInvokeType(PluginInvokeTypeEnum.LocalOnly)]
        public void DeleteQuarantinedEmails(IEnumerable<string> mailIDs, Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            // A null list does nothing. All IDs are parsed first, so one malformed string throws
            // before any mail is deleted.
            if (mailIDs != null)
            {
                var mails = new List<Guid>();
                foreach(var mailID in mailIDs)
                {
                    mails.Add(new Guid(mailID));
                }
                DeleteMails(mails.ToArray());
            }
        }

        [PluginMethodInvokeType(PluginInvokeTypeEnum.LocalOnly)]
        public void UnlockQuarantinedEmails(IEnumerable<string> mailIDs, Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            // Uses the same parsing as DeleteQuarantinedEmails, then hands the batch to
            // UnlockMails, which sends it to the single user it resolves there.
            if (mailIDs != null)
            {
                var mails = new List<Guid>();
                foreach (var mailID in mailIDs)
                {
                    mails.Add(new Guid(mailID));
                }
                UnlockMails(mails.ToArray());
            }
        }

        [PluginMethodInvokeType(PluginInvokeTypeEnum.LocalOnly)]
        public void EmptyQuarantine(Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            EmptyQuarantine(uniqueUserID);
        }
    }

    #endregion
}
