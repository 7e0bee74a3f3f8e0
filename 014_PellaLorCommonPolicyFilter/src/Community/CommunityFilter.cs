using System;

using PellaLor.Common.Core;
using PellaLor.Common.Core.Mail;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;

namespace PellaLor.Common.Policy.Filter.Community
{
    /// <summary>
    /// Community filter.
    /// </summary>
    public sealed partial class CommunityFilter : MailFilter
    {
        #region Constants & Members

        internal const string SW_MODULE_GUID = "{71E655A3-27F8-41de-A507-3DB26344810C}";
        /// <summary>
        /// Error counter wraps back to zero each time it reaches this many failed classifications.
        /// </summary>
        private const int ERROR_COUNT_THRESHOLD = 50;
        private const byte DEFAULT_PROCESS_TYPE = 1;
        private const int LINGER_RETRY_MINUTES = 1;
        private const int RETRY_TIME_TO_LIVE = 5;
        /// <summary>
        /// Threshold presets. A lower value rejects at a lower spam score, so VERY_HIGH (10) is the
        /// strictest and DISABLED (0) turns filtering off.
        /// </summary>
        internal const int DEFAULT_DISABLED = 0;
        internal const int DEFAULT_VERY_LOW = 90;
        internal const int DEFAULT_LOW = 70;
        internal const int DEFAULT_MEDIUM = 50;
        internal const int DEFAULT_HIGH = 30;
        internal const int DEFAULT_VERY_HIGH = 10;

        internal static readonly Guid MODULE_GUID = new Guid(SW_MODULE_GUID);
        private static readonly CommunityFilterInformationProvider _informationProvider = new CommunityFilterInformationProvider();

        private CommunityCore _communityCore;
        /// <summary>
        /// A score at or above this rejects the message. Zero disables the filter entirely.
        /// </summary>
        private byte _communityScoreSetting = 50;
        /// <summary>
        /// Process type 1 applies the mail size limit. Other values scan mail of any size.
        /// </summary>
        private byte _processType = 1;
        /// <summary>
        /// Static, so all filter instances share the count.
        /// </summary>
        private static uint _errorCount = 0;
        /// <summary>
        /// Held in bytes. Settings give kilobytes and are multiplied by 1024, e.g. 500 becomes
        /// 512000.
        /// </summary>
        private uint _maxMailSize = 512000; // Default to 500kB
        /// <summary>
        /// Keyed by transaction ID. Entries are removed once a message has been classified as not
        /// inbound.
        /// </summary>
        private readonly TimeoutDictionaryCache<long, int> _retryInbondTransactionIDMap = new TimeoutDictionaryCache<long, int>(900);

        #endregion

        #region Initialization

        /// <summary>
        /// The static constructor runs once per application domain, so the block and unblock events
        /// are subscribed exactly once, whatever the number of instances.
        /// </summary>
        static CommunityFilter()
        {
            _errorCount = 0;

            SolutionEventPool.Current.SubscribeStatic("BLOCKEMAIL",
                UserBlockEmail, typeof(CommunityFilter));
            SolutionEventPool.Current.SubscribeStatic("UNBLOCKEMAIL",
                UserUnblockEmail, typeof(CommunityFilter));
        }

        /// <summary>
        /// Initializes new instance of the <see cref="CommunityFilter"/> class.
        /// </summary>
        public CommunityFilter()
        {
            _communityCore = CommunityCore.Current;
        }

        #endregion

        #region Public Properties

        public override Guid UpdateModuleGUID
        {
            get { return FilterCommonConfiguration.UPDATE_MODULE_GUID; }
        }

        /// <summary>
        /// The <see cref="IMailFilterInformationProvider"/> interface that should be
        /// used to access informational properties of the filter.
        /// </summary>
        public override IMailFilterInformationProvider InformationProvider
        {
            get { return _informationProvider; }
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Filters a message.
        /// </summary>
        /// <param name="transaction">
        /// MailFilter transaction associated with the message.
        /// </param>
        /// <exception cref="MailFilterException">
        /// An error has occured while filtering data.
        /// </exception>
        protected override void FilterMessageCallback(IMailFilterTransaction transaction)
        {
            transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.CacheAllResult;
            transaction.FilterResult.Result = MailFilterResponseEnum.Continue;

            // Threshold 0 means disabled. Size and core checks are skipped too.
            if (_communityScoreSetting == 0)
            {
                return;
            }

            if (_processType == 1)
            {
                // Mail larger than the limit passes unscored with Continue.
                if (transaction.Mail.Length > _maxMailSize)
                {
                    return;
                }
            }

            if (_communityCore == null)
            {
                throw new MailFilterException(ModuleGUID, "Community Core not initialized");
            }

            ICoreMail mail = transaction.Mail as ICoreMail;
            
            if (mail.ScanningEngineHandleValid == false)
            {
                Exception exc = new Exception("Handle is invalid");
                throw new MailFilterException(ModuleGUID, exc.Message);
            }

            // Classification happens only when the scanning engine's credentials are accepted.
            // Otherwise the result stays Continue.
            if (_communityCore.SetCommunityCredentials(mail.ScanningEngineHandle, mail.ScanningEngineAccountID,
                mail.ScanningEngineSecretPassword))
            {
                uint score;
                bool isInbond;
                bool ret = _communityCore.Classify(mail.ScanningEngineHandle, mail.MessageID, out score, out isInbond);
                if (ret)
                {
                    // An inbound result is left at Continue with no header and no score.
                    if (!isInbond)
                    {
                        transaction.FilterResult.MailHeaders.Add(new MailHeaderItem(
                            "X-PellaLor-Community-Score", Convert.ToString(score)));
                        transaction.FilterResult.Score = score;
                        // The comparison is inclusive: with threshold 50, a score of 50 is
                        // rejected.
                        if (score >= _communityScoreSetting)
                        {
                            transaction.FilterResult.Result = MailFilterResponseEnum.Rejected;
                            transaction.FilterResult.Reason = "Spam score=" + score;
                        }
                        _retryInbondTransactionIDMap.Remove(transaction.TransactionID);
                        return;
                    }
                }
                else
                {
                    // Each failed classification adds one. Reaching 50 resets the count to zero,
                    // and the message still continues.
                    if ((++_errorCount % ERROR_COUNT_THRESHOLD) == 0)
                    {
                        _errorCount = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the description of the filter.
        /// </summary>
        public override string GetModuleDescription(int languageID)
        {
            return CommunityFilterTextResource.GetText(languageID, 1);
        }

        /// <summary>
        /// Gets the name of the filter.
        /// </summary>
        public override string GetModuleFullName(int languageID)
        {
            return CommunityFilterTextResource.GetText(languageID, 0);
        }

        /// <summary>
        /// Gets the unique Id of the filter.
        /// </summary>
        /// <remarks>
        /// <para>The <see cref="ModuleGUID"/> property gets
        /// the unique Id of the filter (module).</para>
        /// </remarks>
        public override Guid ModuleGUID
        {
            get { return MODULE_GUID; }
        }

        /// <summary>
        /// Override this method if the class uses some of the settings
        /// stored in the configuration file.
        /// </summary>
        /// <param name="settings">
        /// Settings loaded form the configuration file.
        /// </param>
        protected override void LoadSettingsCallback(ISettings settings)
        {
            LoadSettingsCallback(settings as CommunityFilterSettings);
        }

        /// <summary>
        /// Override this method if the class uses some of the settings
        /// stored in the configuration file.
        /// </summary>
        /// <param name="settings">
        /// Settings loaded form the configuration file.
        /// </param>
        private void LoadSettingsCallback(CommunityFilterSettings settings)
        {
            if (settings != null)
            {
                _communityScoreSetting = settings.FilterThreshold;
                _processType = settings.MailSizeSetting;
                // Kilobytes to bytes, as uint arithmetic.
                _maxMailSize = settings.MaxMailSize * 1024;
            }
        }

        /// <summary>
        /// Clears cache.
        /// </summary>
        public override void ClearCache()
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Callback for PellaLor block notification to our "USER". This event is raised when
        /// the PellaLor user interface is indicating to that we should block the email sender
        /// and content.
        /// </summary>
        /// <param name="sender">
        /// The event sender.
        /// </param>
        /// <param name="args">
        /// The <see cref="System.EventArgs"/> object containing additional event arguments.
        /// </param>
        private static void UserBlockEmail(object sender, EventArgs args)
        {
            // A block report: the flags mean report, do not revoke.
            ReportOrRevokeEmail(args, true, false);
        }

        /// <summary>
        /// Callback for PellaLor unblock notification to our "USER". This event is raised when
        /// the PellaLor user interface is indicating to that we should unblock the email sender
        /// and content.
        /// </summary>
        /// <param name="sender">
        /// The event sender.
        /// </param>
        /// <param name="args">
        /// The <see cref="System.EventArgs"/> object containing additional event arguments.
        /// </param>
        private static void UserUnblockEmail(object sender, EventArgs args)
        {
            // An unblock report: the flags mean revoke, do not report.
            ReportOrRevokeEmail(args, false, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (_communityCore != null)
            {
                // Disposes the core this instance took from CommunityCore.Current and clears the
                // field, so a later FilterMessageCallback throws "not initialized".
                _communityCore.Dispose();
                _communityCore = null;
            }
            
            base.Dispose(disposing);
        }

        #endregion
    }
}
