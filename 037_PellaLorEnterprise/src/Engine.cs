using System;
using System.Collections.Specialized;
using System.Data;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;

using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Filters;
using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.Tools.Service;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise
{
    /// <summary>
    /// The engine of the PellaLor service (Server): the data manager over the data provider of its settings, the licence
    /// (its sign-in and statistics every few hours against the licence server, the product keys stored in the registry),
    /// the mail-server connector, directories and user groups that the service hands in, and the filters of the Filters
    /// folder, through which it runs each message of a user in the order of the filter manager.
    /// </summary>
    public class Engine : EngineBase, IDisposable
    {
        private IMailServer _mailServer;
        private IUserDirectory _userDirectory;
        private IGroupDirectory _groupDirectory;
        private IDomainDirectory _domainDirectory;
        private IExchangeDirectory _exchangeDirectory;
        private IUserGroup _userGroupDirectory;

        private readonly ISecurity _security;
        private readonly MessageInfoCache _messageInfoCache;
        private readonly MailProcessor _smtpProcessor;
        private License _license;
        private TcpChannel _administrationChannel;
        private bool _stopping;
        private bool _disposed;

        /// <summary>int.MinValue while the engine has no community account.</summary>
        private int _pellalorCommunityCoreAccountID = int.MinValue;

        public Engine()
        {
            EngineBase.Current = this;
            new DataManager();
            _security = new Security();
            _messageInfoCache = new MessageInfoCache();
            _smtpProcessor = new MailProcessor(this);

            // The licence as the installation holds it: the product keys stored in the registry; the sign-in
            // timers of the licence run from now on.
            _license = License.Current;
            ProductKeyCollection productKeys = License.GetProductKeys();
            if (productKeys != null)
            {
                productKeys.LoadKeys(Configuration.Identity, Configuration.MachineKey);
            }
        }

        /// <summary>
        /// Hands the engine its mail-server connector, directories and user groups, as the service loads them.
        /// </summary>
        public void Intitialize(ref IMailServer mailServer, ref IUserDirectory userDirectory, ref IGroupDirectory groupDirectory, ref IDomainDirectory domainDirectory, ref IExchangeDirectory exchangeDirectory, ref IUserGroup userGroup)
        {
            _mailServer = mailServer;
            _userDirectory = userDirectory;
            _groupDirectory = groupDirectory;
            _domainDirectory = domainDirectory;
            _exchangeDirectory = exchangeDirectory;
            _userGroupDirectory = userGroup;
        }

        #region State

        /// <summary>
        /// The engine waits in limbo, filtering nothing, while the licence server has blocked the installation.
        /// </summary>
        public override bool InLimbo
        {
            get { return Configuration.InstallationBlocked; }
        }

        public override int PellaLorCommunityCoreAccountID
        {
            get { return _pellalorCommunityCoreAccountID; }
        }

        public override DataSet GetActiveProductKeys()
        {
            ProductKeyCollection productKeys = License.GetProductKeys();
            return productKeys == null ? null : productKeys.ActiveProductKeysAsDataSet();
        }

        public override DataSet GetProductKeys()
        {
            ProductKeyCollection productKeys = License.GetProductKeys();
            return productKeys == null ? null : productKeys.ProductKeysAsDataSet();
        }

        #endregion

        #region Start and stop

        /// <summary>
        /// Signs in at the licence server (on a thread of its own, then every three hours), takes the engine's community
        /// account (stored, or made by the licence server) and starts the filters and the mail-server connector.
        /// </summary>
        public override void Start()
        {
            ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adInformation, "PellaLor engine starting");
            License.Start();

            DateTime lastUseTime;
            if (!IDataManager.Current.GetToolbarUserCredentials(Configuration.Identity, ToolbarTypeEnum.SEMEngine, out _pellalorCommunityCoreAccountID, out lastUseTime))
            {
                _pellalorCommunityCoreAccountID = _license.CreateToolbarAccountID(Configuration.Identity, Configuration.MachineKey, ToolbarTypeEnum.SEMEngine);
                if (_pellalorCommunityCoreAccountID > 0)
                {
                    IDataManager.Current.SetToolbarUserCredentials(Configuration.Identity, ToolbarTypeEnum.SEMEngine, _pellalorCommunityCoreAccountID);
                }
                else
                {
                    _pellalorCommunityCoreAccountID = int.MinValue;
                }
            }

            FilterManagerFactory.GetFilterManager(FilterManagerType.EMAIL);
            PublishAdministration();
            UpdateEngine.Start();
            if (_mailServer != null)
            {
                _mailServer.Start();
            }
            ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adStartup, STATUS_TYPE.adOK, "PellaLor engine started");
        }

        public override void Stop()
        {
            _stopping = true;
            if (_mailServer != null)
            {
                _mailServer.Stop();
            }
            UpdateEngine.Stop();
            if (_administrationChannel != null)
            {
                ChannelServices.UnregisterChannel(_administrationChannel);
                _administrationChannel = null;
            }
            License.Stop();
            ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adShutdown, STATUS_TYPE.adOK, "PellaLor engine stopped");
        }

        /// <summary>
        /// Publishes the engine's administration (Administration.Administration) for the administration site at
        /// tcp://&lt;machine&gt;:&lt;engine port&gt;/PellaLor/Administration, the engine port of the settings (2412 when none is
        /// set), on a plain TCP channel, as the mail-server connector publishes PellaLorExServer.
        /// </summary>
        private void PublishAdministration()
        {
            try
            {
                int port;
                using (Configuration.ConfigurationSection section = Configuration.GetSection(SETTINGS_PATH, true, false))
                {
                    port = section.GetInt32("engineport", 2412);
                }
                System.Collections.Hashtable properties = new System.Collections.Hashtable();
                properties.Add("name", "PellaLorAdministration");
                properties.Add("port", port);
                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                serverProvider.TypeFilterLevel = TypeFilterLevel.Full;
                _administrationChannel = new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), serverProvider);
                ChannelServices.RegisterChannel(_administrationChannel, false);
                RemotingServices.Marshal(new Administration.Administration(), "PellaLor/Administration", typeof(Administration.Exchange.IAdminInteraction));
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new Exception("The administration interface was not published.", ex), EXCEPTION_LOG_LEVEL.FATAL);
            }
        }

        public override void RestartService()
        {
            ServiceHelper.RestartPellaLorService();
        }

        #endregion

        #region Plug-ins

        public override IMailServer MailServer
        {
            get { return _mailServer; }
            set { _mailServer = value; }
        }

        public override IUserDirectory UserDirectory
        {
            get { return _userDirectory; }
            set { _userDirectory = value; }
        }

        public override IGroupDirectory GroupDirectory
        {
            get { return _groupDirectory; }
        }

        public override IDomainDirectory DomainDirectory
        {
            get { return _domainDirectory; }
        }

        public override IExchangeDirectory ExchangeDirectory
        {
            get { return _exchangeDirectory; }
        }

        public override IUserGroup UserGroupDirectory
        {
            get { return _userGroupDirectory; }
        }

        public override IMailProcessor SMTPProcessor
        {
            get { return _smtpProcessor; }
        }

        public override IMessageInfoCache MessageInfoCache
        {
            get { return _messageInfoCache; }
        }

        public override ISecurity Security
        {
            get { return _security; }
        }

        public override IUpdater UpdateEngine
        {
            get { return UpdaterFactory.GetUpdater(); }
        }

        #endregion

        #region Filtering

        private static IFilterManager Filters
        {
            get { return FilterManagerFactory.GetFilterManager(FilterManagerType.EMAIL); }
        }

        // The verdicts (flags) that block or delete a message, and those that let it through.
        private const FILTER_RESPONSE BLOCKING = FILTER_RESPONSE.adBlock | FILTER_RESPONSE.adDelete | FILTER_RESPONSE.adUserBlock | FILTER_RESPONSE.adUserDelete | FILTER_RESPONSE.SPAM_BY_BLACKLIST;
        private const FILTER_RESPONSE PASSING = FILTER_RESPONSE.adIgnore | FILTER_RESPONSE.adUserIgnore | FILTER_RESPONSE.TRUSTED;

        /// <summary>Whether a filter's verdict ends the run and blocks (or deletes) the message.</summary>
        internal static bool IsBlocking(FILTER_RESPONSE response)
        {
            return response > 0 && (response & BLOCKING) != 0;
        }

        /// <summary>Whether a filter's verdict ends the run and lets the message through (a sender that is trusted).</summary>
        internal static bool IsPassing(FILTER_RESPONSE response)
        {
            return response > 0 && (response & PASSING) != 0 && !IsBlocking(response);
        }

        /// <summary>
        /// Runs the message through the filters of its owner's user group, in the filter manager's order, until one blocks
        /// it or lets it through; each filter's result is kept with the message, its headers written, the run counted in
        /// the statistics. The filters that asked for it see the verdict afterwards (PostFilterMessage).
        /// </summary>
        public override FILTER_RESPONSE ProcessMessage(ref IMailMessage pMessage)
        {
            FILTER_RESPONSE verdict = FILTER_RESPONSE.adUnspecified;
            IUser owner = pMessage.Owner;
            IFilterManager manager = Filters;
            System.Collections.ArrayList postFilterRuns = new System.Collections.ArrayList();

            foreach (Guid filterGuid in manager.FilterProcessingOrder)
            {
                if (_stopping)
                {
                    break;
                }
                IFilter filter = manager.NewInstanceOf(filterGuid);
                ISPAMfilter spamFilter = filter as ISPAMfilter;
                bool keep = false;
                try
                {
                    if (spamFilter == null || !spamFilter.ShouldProcess(ref pMessage))
                    {
                        continue;
                    }
                    IFilterConfiguration configuration = spamFilter.GetFilterConfiguration(owner.UserGroupID);
                    if (configuration == null || !configuration.DoFilterMessage)
                    {
                        continue;
                    }
                    string filterID = filterGuid.ToString("D");
                    StringDictionary properties = IDataManager.Current.GetUserSettings(owner.UniqueID, filterID) ?? new StringDictionary();
                    IFilterResult result = new FilterResult(FILTER_RESPONSE.adUnspecified, FILTER_RESPONSE.adUnspecified);
                    spamFilter.FilterMessage(ref pMessage, ref properties, ref configuration, ref result);

                    if (pMessage.MessageInfo != null)
                    {
                        pMessage.MessageInfo.SetFilterResult(filterID, result);
                    }
                    pMessage.SetHeaders(result.GetHeaders());
                    IDataManager.Current.IncrementStatistics(STATISTICS_TYPE.adProcessed, owner.UniqueID, pMessage.SenderEmail, filterID, owner.UserGroupID);
                    if (configuration.DoPostFilterMessage)
                    {
                        postFilterRuns.Add(new object[] { filterGuid, spamFilter, properties, configuration, result });
                        keep = true;
                    }

                    if (IsBlocking(result.Result))
                    {
                        verdict = result.Result;
                        pMessage.BlockedByFilterGUID = filterID;
                        pMessage.BlockedByFilterName = filter.ModuleFullName;
                        IDataManager.Current.IncrementStatistics(STATISTICS_TYPE.adBlocked, owner.UniqueID, pMessage.SenderEmail, filterID, owner.UserGroupID);
                        break;
                    }
                    if (IsPassing(result.Result))
                    {
                        verdict = result.Result;
                        IDataManager.Current.IncrementStatistics(STATISTICS_TYPE.adIgnored, owner.UniqueID, pMessage.SenderEmail, filterID, owner.UserGroupID);
                        break;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(new Exception("The filter " + filterGuid.ToString("D") + " failed on message " + pMessage.MessageID, ex), EXCEPTION_LOG_LEVEL.Important);
                }
                finally
                {
                    if (!keep)
                    {
                        manager.ReleaseInstanceOf(filterGuid, filter);
                    }
                }
            }

            foreach (object[] entry in postFilterRuns)
            {
                ISPAMfilter spamFilter = (ISPAMfilter)entry[1];
                StringDictionary properties = (StringDictionary)entry[2];
                IFilterConfiguration configuration = (IFilterConfiguration)entry[3];
                IFilterResult result = (IFilterResult)entry[4];
                try
                {
                    result.PostResult = verdict;
                    spamFilter.PostFilterMessage(ref pMessage, ref properties, ref configuration, ref result);
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Important);
                }
                finally
                {
                    manager.ReleaseInstanceOf((Guid)entry[0], spamFilter);
                }
            }
            return verdict;
        }

        /// <summary>
        /// Filters the message and acts on the verdict: a deleting filter's message is deleted, a blocking filter's is
        /// blocked (moved as its user group's post-processing says), the headers written. In async mode on a thread of
        /// the pool.
        /// </summary>
        public override void FilterMessage(ref IMailMessage pMessage, bool pFilterSync)
        {
            if (pFilterSync)
            {
                IMailMessage message = pMessage;
                ThreadPool.QueueUserWorkItem(delegate { IMailMessage m = message; FilterAndAct(ref m); });
            }
            else
            {
                FilterAndAct(ref pMessage);
            }
        }

        private void FilterAndAct(ref IMailMessage message)
        {
            try
            {
                FILTER_RESPONSE verdict = ProcessMessage(ref message);
                if (verdict == FILTER_RESPONSE.adDelete || verdict == FILTER_RESPONSE.adUserDelete)
                {
                    message.DeleteMessage();
                }
                else if (IsBlocking(verdict))
                {
                    message.BlockMessage();
                }
                else
                {
                    message.WriteHeaders();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Important);
            }
        }

        /// <summary>A user's message to the filter (from the toolbar): the filter acts on it and may change the user's settings.</summary>
        public override void ProcessClientMessages(string pFilterGUID, string pMessage, ref IMailMessage pMessageData)
        {
            Guid filterGuid = new Guid(pFilterGUID);
            IFilter filter = Filters.NewInstanceOf(filterGuid);
            try
            {
                ISPAMfilter spamFilter = filter as ISPAMfilter;
                if (spamFilter != null)
                {
                    string uniqueID = pMessageData.Owner.UniqueID;
                    StringDictionary properties = IDataManager.Current.GetUserSettings(uniqueID, filterGuid.ToString("D")) ?? new StringDictionary();
                    bool save;
                    spamFilter.ProcessClientMessages(pMessage, ref pMessageData, ref properties, out save);
                    if (save)
                    {
                        IDataManager.Current.SetUserSettings(uniqueID, filterGuid.ToString("D"), properties);
                    }
                }
            }
            finally
            {
                Filters.ReleaseInstanceOf(filterGuid, filter);
            }
        }

        /// <summary>The filters that are loaded: GUID, names, description and order.</summary>
        public override DataSet GetLoadedFilterModuleInformation
        {
            get
            {
                DataSet result = new DataSet("FilterModules");
                DataTable table = result.Tables.Add("Filters");
                table.Columns.Add("GUID", typeof(string));
                table.Columns.Add("ShortName", typeof(string));
                table.Columns.Add("FullName", typeof(string));
                table.Columns.Add("Description", typeof(string));
                table.Columns.Add("Order", typeof(int));
                int order = 0;
                foreach (Guid filterGuid in Filters.FilterProcessingOrder)
                {
                    IFilter filter = Filters.NewInstanceOf(filterGuid);
                    try
                    {
                        table.Rows.Add(filterGuid.ToString("D"), filter.ModuleShortName, filter.ModuleFullName, filter.ModuleDescription, order++);
                    }
                    finally
                    {
                        Filters.ReleaseInstanceOf(filterGuid, filter);
                    }
                }
                result.AcceptChanges();
                return result;
            }
        }

        public override string GetFilterAdminFullname(string pFilterGuid)
        {
            Guid filterGuid = new Guid(pFilterGuid);
            IFilter filter = Filters.NewInstanceOf(filterGuid);
            try
            {
                return filter == null ? null : filter.FilterAdmin;
            }
            finally
            {
                Filters.ReleaseInstanceOf(filterGuid, filter);
            }
        }

        public override DataSet GetFilterSettings(string pFilterGuid, int userGroupID)
        {
            IFilterConfiguration configuration = GetFilterConfiguration(pFilterGuid, userGroupID);
            return configuration == null ? null : configuration.GetSettings();
        }

        public override void SetFilterSettings(string pFilterGuid, int userGroupID, DataSet pFilterSettings)
        {
            IFilterConfiguration configuration = GetFilterConfiguration(pFilterGuid, userGroupID);
            if (configuration != null)
            {
                configuration.SetSettings(pFilterSettings);
            }
        }

        private IFilterConfiguration GetFilterConfiguration(string pFilterGuid, int userGroupID)
        {
            Guid filterGuid = new Guid(pFilterGuid);
            IFilter filter = Filters.NewInstanceOf(filterGuid);
            try
            {
                ISPAMfilter spamFilter = filter as ISPAMfilter;
                return spamFilter == null ? null : spamFilter.GetFilterConfiguration(userGroupID);
            }
            finally
            {
                Filters.ReleaseInstanceOf(filterGuid, filter);
            }
        }

        public override void SetFilterOrdering(string[] filterGUIDs)
        {
            Guid[] order = new Guid[filterGUIDs.Length];
            for (int i = 0; i != order.Length; i++)
            {
                order[i] = new Guid(filterGUIDs[i]);
            }
            Filters.FilterProcessingOrder = order;
        }

        public override void ReloadFilterConfiguration()
        {
            Filters.Reload();
        }

        #endregion

        #region Settings and caches

        private const string SETTINGS_PATH = "Software\\PellaLor\\Enterprise\\Settings";

        public override DataSet GetSettings()
        {
            using (Configuration.ConfigurationSection section = Configuration.GetSection(SETTINGS_PATH, true, false))
            {
                return section.BuildDataSet(false);
            }
        }

        public override void SetSettings(DataSet pSettings)
        {
            using (Configuration.ConfigurationSection section = Configuration.GetSection(SETTINGS_PATH, false, false))
            {
                section.UpdateFromDataSet(ref pSettings, false);
            }
        }

        public override void ClearCache()
        {
            _messageInfoCache.ClearCache();
            if (_userDirectory != null)
            {
                _userDirectory.ClearCache();
            }
        }

        /// <summary>Outlook Web Access is not integrated here: OWA needs Exchange's web server.</summary>
        public override bool CheckOWAIntegration()
        {
            return Configuration.OWAPluginInstalled;
        }

        public override void RemoveOWA()
        {
        }

        #endregion

        public override void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _messageInfoCache.Dispose();
            IDataManager dataManager = IDataManager.Current;
            if (dataManager != null)
            {
                dataManager.Dispose();
            }
            if (EngineBase.Current == this)
            {
                EngineBase.Current = null;
            }
        }
    }
}
