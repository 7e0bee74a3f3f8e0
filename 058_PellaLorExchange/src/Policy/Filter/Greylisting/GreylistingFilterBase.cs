using System;

using PellaLor.Common;
using PellaLor.Common.Algorithms.GreyListing.Service.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Platform;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Filter;
using PellaLor.Common.Threading;
// the settings of the greylisting filter are those of the enterprise line (the enterprise bootstrapper maps this edition's older serialized type to them)
using GreylistingFilterSettings = PellaLor.Enterprise.Policy.Filter.Greylisting.GreylistingFilterSettings;

namespace PellaLor.Exchange.Policy.Filter.Greylisting
{
	/// <summary>
	///		Implements a GreyListing filter.
	/// </summary>
    public abstract class GreylistingFilterBase
        : MailFilter
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="GreylistingFilterBase"/> class.
        /// </summary>
        protected GreylistingFilterBase(IMailFilterInformationProvider informationProvider)
        {
			// A provider of another type gives null here rather than throwing.
			_informationProvider = informationProvider as GreylistingFilterInformationProvider;
        }
		#region Greylisting check

        /// <summary>
		///		Handles the event asking whether a recipient should be greylisted.
		/// </summary>
		private void OnShouldGreylist(object sender, EventArgs e)
		{
			// The request arrives through the event pool as an object array of recipient and
			// sender data. Anything else is answered with DoNotGreylist.
			FeedbackObjectEventArgs args = e as FeedbackObjectEventArgs;

			if (args != null)
			{
				object[] arguments = args.Result as object[];

				// When args is null nothing is set, and the caller then falls back to
				// DoNotGreylist.
				if (arguments != null &&
					arguments.Length == 2)
				{
					args.FeedbackResult = OnShouldGreylist(arguments[0] as string, arguments[1] as MailFilterSenderData);
					return;
				}
				else
					args.FeedbackResult = GreyListingResultEnum.DoNotGreylist;
			}
        }
		
		/// <summary>
		///		Performs the greylisting check for a recipient.
		/// </summary>
		/// <param name="mailTo">The recipient address.</param>
		/// <param name="senderData">The sender data.</param>
		/// <returns>The greylisting result.</returns>
		private GreyListingResultEnum OnShouldGreylist(string mailTo, MailFilterSenderData senderData)
		{
			IPolicy policy = PolicyManager.Current.GetPolicy(this.PolicyGUID);

			// A value of 0 minutes turns greylisting off for that user group.
			int minutes = this._settings.GetAcceptSenderMinutes(policy.UsergroupID);
			if (minutes == 0)
				return GreyListingResultEnum.DoNotGreylist;

			// The sender data is not checked for null here, while FilterMessageCallback does check
			// it first.
			return this._dataprovider.PerformLingerCheck(senderData.SenderIPAddress, senderData.MailFrom, mailTo, minutes);
		}

	
		/// <summary>
		///		Asks the filter of the given policy and module whether a recipient should be greylisted.
		/// </summary>
		/// <param name="policyGuid">The policy GUID.</param>
		/// <param name="moduleGuid">The module GUID.</param>
		/// <param name="mailTo">The recipient address.</param>
		/// <param name="senderData">The sender data.</param>
		/// <returns>The greylisting result.</returns>
		protected static GreyListingResultEnum ShouldGreylistInternal(Guid policyGuid, Guid moduleGuid, string mailTo, MailFilterSenderData senderData)
		{
			FeedbackObjectEventArgs args = new FeedbackObjectEventArgs(new object[] { mailTo, senderData });

			// If no filter is subscribed for this policy and module, FeedbackResult stays null and
			// the answer is DoNotGreylist.
			SolutionEventPool.Current.FireEvent(GetMailFilterEventTag(policyGuid, moduleGuid, EVENTTAG_SHOULD_GREYLIST), args);
			if (args.FeedbackResult != null)
				return (GreyListingResultEnum)args.FeedbackResult;

			return GreyListingResultEnum.DoNotGreylist;
		}

        #endregion 

        #region IMailFilter Members

		/// <summary>
		///		Initializes the core Mail Filter.
		/// </summary>
		protected override void InitializeMailFilterCallback()
		{
			this._dataprovider = GreyListingDataManager.Current;

            // The tag is published before subscribing, so the handler is attached to an event that
            // exists. Uninitialize unsubscribes but never unpublishes.
            SolutionEventPool.Current.Publish(GetMailFilterEventTag(EVENTTAG_SHOULD_GREYLIST));
            SolutionEventPool.Current.Subscribe(GetMailFilterEventTag(EVENTTAG_SHOULD_GREYLIST), OnShouldGreylist);

			// The event-sink check is turned on only after the data provider is set, so
			// OnShouldGreylist never sees a null provider during start-up.
			ExchangeConfiguration.EventSinkGreylistingCheckEnabled = true;

			base.InitializeMailFilterCallback();
		}

		/// <summary>
		///		Uninitializes the core Mail Filter.
		/// </summary>
		protected override void UninitializeMailFilterCallback()
		{
			// The flag is cleared first and the provider is released last, the reverse of
			// initialization.
			ExchangeConfiguration.EventSinkGreylistingCheckEnabled = false;

			SolutionEventPool.Current.Unsubscribe(GetMailFilterEventTag(EVENTTAG_SHOULD_GREYLIST), OnShouldGreylist);

			this._dataprovider = null;

			base.UninitializeMailFilterCallback();
		}


		/// <summary>
		///	 Gets the policy plugin group GUID.
		/// </summary>
		public override Guid PolicyPluginGroupGuid
		{
			get { return POLICY_PLUGIN_GROUP_GUID; }
		}

        /// <summary>
        /// Gets the information provider.
        /// </summary>
        public override MailFilterInformationProviderBase InformationProvider
        {
            get { return _informationProvider; }
        }

		
		/// <summary>
		/// Indicates whether the plugin is allowed for the current edition.
		/// </summary>
		public override bool PluginAllowed
		{
			get
			{
				// The result is static and shared by all filters. If resolving the host type
				// throws, it stays Unknown, so the check is tried again on the next read and
				// reports false until then.
				if (_pluginAllowed == TriState.Unknown)
				{
					try
					{
						switch (ObjectContainer.ResolveSingleton<ProductHostTypeResolver>().ProductHostType)
						{
							case ProductHostTypeEnum.KerioMailServer8:
							case ProductHostTypeEnum.MailEssentials:
							case ProductHostTypeEnum.MicrosoftExchange14:
							case ProductHostTypeEnum.MicrosoftExchange15:
								_pluginAllowed = TriState.True;
								break;
							default:
								_pluginAllowed = TriState.False;
								break;
						}
					}
					catch (Exception)
					{ }
				}

				return _pluginAllowed == TriState.True;
			}
		}
		/// <summary>
		/// Filters the message and updates the greylisting linger check.
		/// </summary>
		protected override void FilterMessageCallback(IMailFilterTransaction transaction)
		{
			// Greylisting state changes with time, so the result must never be cached; the filter
			// itself leaves the verdict as Unknown.
			transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.DoNotCache;
			transaction.FilterResult.Result = MailFilterResponseEnum.Unknown;

			if (transaction.MailDirection == MailDirectionEnum.IN)
			{
				// For allowed or rejected messages the linger entry is recorded as blocked, and
				// for ham it is recorded as ignored. In those cases no check is run and no header
				// is added.
				if (transaction.TransactionState == MailFilterResponseEnum.Allow ||
                    transaction.TransactionState == MailFilterResponseEnum.SuccededAndReject)
				{
					this._dataprovider.LingerCheckUpdateBlockedEmail(transaction.SenderIPAddress, transaction.MailFrom, transaction.MailTo);
				}
				else if (transaction.TransactionState == MailFilterResponseEnum.EmailHam)
				{
					this._dataprovider.LingerCheckUpdateIgnoredEmail(transaction.SenderIPAddress, transaction.MailFrom, transaction.MailTo);
				}
				else
				{
					IPolicy policy = PolicyManager.Current.GetPolicy(this.PolicyGUID);

					int minutes = this._settings.GetAcceptSenderMinutes(policy.UsergroupID);
					if (minutes != 0 && transaction.SenderData != null)
					{
						// Here the check is run with the Pending state. Only AcceptSender and
						// RejectDomain add the header; every other result adds nothing.
						GreyListingResultEnum greylistResult =
							this._dataprovider.PerformLingerCheck(transaction.SenderIPAddress, transaction.MailFrom, transaction.MailTo, minutes, GreyListingLingerCheckStateEnum.Pending);

						switch (greylistResult)
						{
							case GreyListingResultEnum.AcceptSender:
								transaction.FilterResult.MailHeaders.Add(new MailHeaderItem(@"X-PellaLor-Greylisting",
									"Sender accepted " + MailStrategy.ConvertDateTimeToMailDateTime(DateTime.Now)));
								break;
							case GreyListingResultEnum.RejectDomain:
								transaction.FilterResult.MailHeaders.Add(new MailHeaderItem(@"X-PellaLor-Greylisting",
									"Domain accepted " + MailStrategy.ConvertDateTimeToMailDateTime(DateTime.Now)));
								break;
						}
					}
				}
			}
		}

		/// <summary>
		///		Indicates whether the message should be processed by this filter.
		/// </summary>
		/// <param name="currentTransactionState">The current transaction state.</param>
		/// <returns><c>true</c> unless the message is already classified as spam.</returns>
		public override bool ShouldProcessMessage(MailFilterResponseEnum currentTransactionState)
		{
			// Messages already marked as spam skip this filter, so they never update the linger
			// data.
			return currentTransactionState != MailFilterResponseEnum.EmailSpam;
		}

        /// <summary>
        /// Loads the settings callback.
        /// </summary>
        /// <param name="settings">
        /// The settings.
        /// </param>
        protected override void LoadSettingsCallback(IMailFilterSettings settings)
        {
            LoadSettingsCallback(settings as GreylistingFilterSettings);
        }

        /// <summary>
        /// Loads the settings specified settings. 
        /// </summary>
        /// <param name="settings">
        /// The settings that is loaded into the plugin.
        /// </param>
        private void LoadSettingsCallback(GreylistingFilterSettings settings)
        {
            // Settings of another type are ignored, and the previous settings (at first the
            // defaults) stay in use.
            if (settings != null)
            {
                _settings = settings;
            }
        }

		/// <summary>
		/// Clears the cache for this plugin.
		/// </summary>
		public override void ClearCache()
		{
		}
		/// <summary>
		/// Gets the UpdateModuleGUID of this plugin.
		/// </summary>
		public override Guid UpdateModuleGUID
		{
			get { return FilterCommonConfiguration.UPDATE_MODULE_GUID; }
		}

		/// <summary>
		///		Gets the description for the filter. This may contain multiple lines.
		/// </summary>
		/// <param name="languageID">The current language ID.</param>
		/// <returns>The description for the filter.</returns>
		public override string GetModuleDescription(int languageID)
		{
			return GreylistingFilterTextResource.GetText(languageID, GreylistingFilterTextResource.TextIDModuleDescription);
		}
		/// <summary>
		///		Gets the full name of the filter.
		/// </summary>
		/// <param name="languageID">The current language ID.</param>
		/// <returns>The full name for the filter.</returns>
		public override string GetModuleFullName(int languageID)
		{
			return GreylistingFilterTextResource.GetText(languageID, GreylistingFilterTextResource.TextIDModuleFullName);
		}
		#endregion


        private static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{8FCA3505-CFCA-49B0-A04E-DC0CB41399F2}");

        internal const string EVENTTAG_SHOULD_GREYLIST = "GREYLISTING_SHOULD_GREYLIST";

        private static TriState _pluginAllowed = TriState.Unknown;

		private IGreyListingDataProvider _dataprovider;

        private GreylistingFilterSettings _settings = new GreylistingFilterSettings();

		private readonly GreylistingFilterInformationProvider _informationProvider;
	}
}
