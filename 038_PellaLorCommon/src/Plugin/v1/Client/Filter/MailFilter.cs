#region Imports

using System;
using PellaLor.Common.Policy;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Filter
{
    /// <summary>
    /// Base of every mail filter. A filter instance belongs to one policy: the policy initializes it
    /// with its GUID (InitializeMailFilter) before the first mail and uninitializes it when the filter
    /// leaves the policy. FilterMessage runs the filter's FilterMessageCallback under the reader
    /// lock, so settings are not replaced while a mail is being filtered.
    /// </summary>
    public abstract class MailFilter : DistributedPlugin<IMailFilterSettings>, IMailFilter
    {
        #region Private member variables

        private Guid _policyGUID = Guid.Empty;

        private bool _initialized;

        private byte[] _processingResultCacheKey;

        private IMailFilterSettings _processingResultCacheKeySettings;

        #endregion

        #region Constructors

        protected MailFilter()
        {
        }

        #endregion

        #region Policy membership

        /// <summary>
        /// The GUID of the policy this filter instance belongs to (Guid.Empty until initialized).
        /// </summary>
        public Guid PolicyGUID
        {
            get { return _policyGUID; }
        }

        /// <summary>
        /// True between InitializeMailFilter and UninitializeMailFilter.
        /// </summary>
        public bool IsInitialized
        {
            get { return _initialized; }
        }

        /// <summary>
        /// Binds the filter to its policy and lets it subscribe to the events of that policy.
        /// </summary>
        public void InitializeMailFilter(Guid policyGUID)
        {
            if (_initialized)
            {
                if (_policyGUID == policyGUID)
                {
                    return;
                }
                UninitializeMailFilter();
            }

            _policyGUID = policyGUID;
            InitializeMailFilterCallback();
            _initialized = true;
        }

        /// <summary>
        /// Releases what InitializeMailFilter set up; nothing happens when the filter is not
        /// initialized.
        /// </summary>
        public void UninitializeMailFilter()
        {
            if (_initialized)
            {
                _initialized = false;
                UninitializeMailFilterCallback();
            }
        }

        protected virtual void InitializeMailFilterCallback()
        {
        }

        protected virtual void UninitializeMailFilterCallback()
        {
        }

        /// <summary>
        /// Clears the settings this filter shares with the other policies of its policy plug-in
        /// group (used when the shared filter is removed), and loads the cleared settings.
        /// </summary>
        public void DeleteSharedMailFilter()
        {
            IMailFilterSettings settings = GetSettings();
            DeleteSharedMailFilterCallback(settings);
            SetSettings(settings);
        }

        protected virtual void DeleteSharedMailFilterCallback(IMailFilterSettings settings)
        {
        }

        /// <summary>
        /// The event tag of this filter in its policy, so filters of one module in different
        /// policies do not answer each other's events.
        /// </summary>
        protected string GetMailFilterEventTag(string eventTag)
        {
            return GetMailFilterEventTag(_policyGUID, ModuleGUID, eventTag);
        }

        protected internal static string GetMailFilterEventTag(Guid policyGuid, Guid moduleGuid, string eventTag)
        {
            return eventTag + "_" + policyGuid.ToString("N") + "_" + moduleGuid.ToString("N");
        }

        #endregion

        #region IMailFilter members

        /// <summary>
        /// Filters one mail. A filter whose PluginAllowed is false leaves the transaction as it is.
        /// </summary>
        public void FilterMessage(IMailFilterTransaction transaction)
        {
            if (!PluginAllowed)
            {
                transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.NoCaching;
                return;
            }

            SyncObject.AcquireReaderLock();
            try
            {
                FilterMessageCallback(transaction);
            }
            finally
            {
                SyncObject.ReleaseReaderLock();
            }
        }

        protected abstract void FilterMessageCallback(IMailFilterTransaction transaction);

        /// <summary>
        /// Whether the filter takes part for a mail in the given state: not for a mail that an
        /// earlier filter already whitelisted, deleted or held back.
        /// </summary>
        public virtual bool ShouldProcessMessage(MailFilterResponseEnum currentTransactionState)
        {
            switch (currentTransactionState)
            {
                case MailFilterResponseEnum.Whitelist:
                case MailFilterResponseEnum.IsFromTrusted:
                case MailFilterResponseEnum.Delete:
                case MailFilterResponseEnum.Retry:
                    return false;
            }
            return true;
        }

        public abstract MailFilterInformationProviderBase InformationProvider { get; }

        public string GetMailDirectionModuleFullName(int languageID, MailDirectionEnum mailDirection)
        {
            return GetModuleFullName(languageID) + " (" + mailDirection.ToString() + ")";
        }

        /// <summary>
        /// The key under which results of this filter with its current settings are cached.
        /// </summary>
        public byte[] ProcessingResultCacheKey
        {
            get
            {
                IMailFilterSettings settings = GetSettings();
                byte[] key = _processingResultCacheKey;
                // The key is built again whenever other settings have been loaded.
                if (key == null || !ReferenceEquals(settings, _processingResultCacheKeySettings))
                {
                    using (MailFilterProcessingResultCacheKeyBuilder builder = new MailFilterProcessingResultCacheKeyBuilder())
                    {
                        builder.Append(ModuleGUID);
                        if (settings != null)
                        {
                            settings.AddProcessingResultCacheKeyMemberVariables(builder);
                        }
                        key = builder.ToArray();
                    }
                    _processingResultCacheKeySettings = settings;
                    _processingResultCacheKey = key;
                }
                return key;
            }
        }

        public override int PluginOrder
        {
            get
            {
                MailFilterInformationProviderBase informationProvider = InformationProvider;
                return informationProvider == null ? 0 : informationProvider.DefaultFilterOrder;
            }
        }

        public override bool PluginAdmin
        {
            get { return true; }
        }

        #endregion

        #region DistributedPlugin members

        protected override IMailFilterSettings CreateDefaultPluginSettings()
        {
            MailFilterInformationProviderBase informationProvider = InformationProvider;
            return informationProvider == null ? null : informationProvider.CreateDefaultGlobalSettings();
        }

        #endregion

        #region ICachingObject members

        public abstract void ClearCache();

        #endregion

        #region IPluginSupportsUpdate members

        public abstract Guid UpdateModuleGUID { get; }

        #endregion

        #region IPolicyPlugin members

        public abstract Guid PolicyPluginGroupGuid { get; }

        public virtual bool SharesSettingsAcrossPolicyPluginGroup
        {
            get { return false; }
        }

        #endregion

        #region ExDisposable members

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                UninitializeMailFilter();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
