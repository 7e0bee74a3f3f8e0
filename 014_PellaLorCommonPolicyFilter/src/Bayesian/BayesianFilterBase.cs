/*
 * Base for Bayesian mail filters with a typed settings class. The constructor records the
 * classifier database name. InitializeMailFilterCallback fetches the classifier for that name with
 * the subclass's spam and ham multipliers. FilterMessageCallback starts each message as allowed
 * and cacheable, parses it with a fresh subclass parser, classifies it and hands the probability
 * to the subclass's HandlePropability. Without initialization, or after uninitialization, the
 * classifier is null and every message is allowed unclassified. Loaded settings of the right type
 * replace the defaults and trigger OnSettingsLoad.
 */
using PellaLor.Common.Algorithms.Bayesian;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.Bayesian
{
    public abstract class BayesianFilterBase<TSETTINGSTYPE> : MailFilter where TSETTINGSTYPE : BayesianFilterSettingsBase, new()
    {
        private readonly string _dbName;
        private BayesianClassifier _classifier;
        /// <summary>
        /// The new() constraint allows default settings to exist before any load.
        /// </summary>
        private TSETTINGSTYPE _settings = new TSETTINGSTYPE();

        private BayesianFilterBase() {}
        protected BayesianFilterBase(string dbName)
        {
            _dbName = dbName;
        }

        /// <summary>
        /// Multipliers are read only in InitializeMailFilterCallback, so an override takes effect
        /// on the classifier fetched there.
        /// </summary>
        protected virtual int SpamMultiplier
        {
            get { return 1; }
        }

        protected virtual int HamMultiplier
        {
            get { return 2; }
        }

        protected override void InitializeMailFilterCallback()
        {
            _classifier = BayesianClassifierManager.GetClassifier(_dbName, SpamMultiplier, HamMultiplier);
        }

        protected override void UninitializeMailFilterCallback()
        {
            _classifier = null;
        }

        protected override void FilterMessageCallback(IMailFilterTransaction transaction)
        {
            transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.ResultIsCacheable;
            transaction.FilterResult.Result = MailFilterResponseEnum.Allow;
            
            if (_classifier != null)
            {
                IPluginMail pluginMail = transaction.Mail;
                
                // A null mail, or one whose Length is at or above MaxMessageByteSize, is left
                // allowed without classification.
                if (pluginMail != null && pluginMail.Length < _classifier.MaxMessageByteSize)
                {
                    // The using disposes the parser after each message; a getter returning a new
                    // instance per call, as StockFilterBase's does, gives each message its own
                    // parser.
                    using (var emailContentParser = ContentParser)
                    {
                        // When Parse returns false no classification runs and the result stays
                        // Allow.
                        if(emailContentParser.Parse(pluginMail))
                        {
                            double propability;
                            _classifier.Classify(emailContentParser, out propability);
                            // The result stays Allow unless the subclass changes it.
                            HandlePropability(propability, transaction);
                        }
                    }
                }
            }
        }

        protected override void LoadSettingsCallback(IMailFilterSettings settings)
        {
            // Null or settings of another type cast to null and are ignored by the private
            // overload.
            LoadSettingsCallback(settings as TSETTINGSTYPE);
        }

        private void LoadSettingsCallback(TSETTINGSTYPE settings)
        {
            if (settings != null)
            {
                _settings = settings;
                OnSettingsLoad(_settings);
            }
        }

        /// <summary>
        /// Called only after a non-null settings object of the right type has been stored.
        /// </summary>
        protected virtual void OnSettingsLoad(TSETTINGSTYPE settings)
        {
        }

        public override void ClearCache()
        {
            // Nothing to clear since we don't cache
        }

        protected abstract void HandlePropability(double propability, IMailFilterTransaction transaction);

        protected abstract BayesianEmailContentParser ContentParser { get; }
    }
}
