/*
 * Base of the stock Bayesian filter. It uses the "Stock.bin" classifier database with spam and ham
 * multipliers 1 and 4. It blocks only when the probability exceeds 0.999999999999999, and then
 * adds an X-PellaLor-Stock header carrying the value. Every read of ContentParser creates a new
 * StockEmailContentParser, which BayesianFilterBase disposes after each message. Module names and
 * descriptions come from StockFilterTextResource.
 */
using System;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.Bayesian.Stock
{
	//=========================================================================
    public abstract class StockFilterBase : BayesianFilterBase<StockFilterSettings>
	{
        // ReSharper disable InconsistentNaming
        private static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{22F78940-8F74-4670-A382-3A116712CD25}");
        // ReSharper restore InconsistentNaming
        internal const string CLASSIFICATION_IDENTIFIER = "Stock.bin";
        /// <summary>
        /// Returned by the SpamMultiplier and HamMultiplier overrides and so passed to
        /// BayesianClassifierManager at initialization, in place of the base values 1 and 2.
        /// </summary>
        internal const int DEFAULT_SPAM_MULTIPLIER = 1;
        internal const int DEFAULT_HAM_MULTIPLIER = 4;

		private readonly StockFilterInformationProvider	_informationProvider;

		protected StockFilterBase(StockFilterInformationProvider informationProvider)
            : base(CLASSIFICATION_IDENTIFIER) 
		{
			_informationProvider = informationProvider;
		}

        protected override void HandlePropability(double propability, IMailFilterTransaction transaction)
        {
            // Strictly greater: 1.0 blocks, while exactly 0.999999999999999 does not; below the
            // threshold the result stays Allow with no header.
            if (propability > 0.999999999999999)
            {
                // The header records the probability that triggered the block; the score is left
                // unchanged.
                transaction.FilterResult.MailHeaders.Add(new MailHeaderItem("X-PellaLor-Stock", "Propability=" + propability));
                transaction.FilterResult.Result = MailFilterResponseEnum.Block;
                transaction.FilterResult.Reason = "Stock spam";
            }
        }

        protected override int SpamMultiplier
        {
            get { return DEFAULT_SPAM_MULTIPLIER; }
        }

        protected override int HamMultiplier
        {
            get { return DEFAULT_HAM_MULTIPLIER; }
        }

        public override Guid PolicyPluginGroupGuid
        {
            get { return POLICY_PLUGIN_GROUP_GUID; }
        }
        
        public override MailFilterInformationProviderBase InformationProvider
        {
            get { return _informationProvider; }
        }

        public override Guid UpdateModuleGUID
        {
            get { return FilterCommonConfiguration.UPDATE_MODULE_GUID; }
        }

        public override string GetModuleDescription(int languageID)
        {
            return StockFilterTextResource.GetText(languageID, StockFilterTextResource.TextIDModuleDescription);
        }
                  
        //-------------------------------------------------------------------------
        public override string GetModuleFullName(int languageID)
        {
            return StockFilterTextResource.GetText(languageID, StockFilterTextResource.TextIDModuleFullName);
        }

        protected override BayesianEmailContentParser ContentParser
        {
            // A new parser on every read, so the using block in BayesianFilterBase disposes only
            // the instance made for that message.
            get { return new StockEmailContentParser(); }
        }
    }
}
