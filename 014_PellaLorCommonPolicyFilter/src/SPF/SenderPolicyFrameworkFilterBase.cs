using System;
using System.Net;
using PellaLor.Common.Algorithms.SenderPolicyFramework;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Platform;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Update;

namespace PellaLor.Common.Policy.Filter.SPF
{
    /// <summary>
    /// Checks sender policy of the domain used in MAIL FROM/HELO. If the request fails the weight of the message will increase.
    /// </summary>
    public abstract class SenderPolicyFrameworkFilterBase : MailFilter
    {
        #region Variables

        /// <summary>
        /// The plugin group's unique identifier.
        /// </summary> 
        private static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{575CF5F3-7F0C-4FF1-B662-EE4A56012E2B}");

        /// <summary>
        /// The header name that is added to the sent mails.
        /// </summary>
        /// <remarks>
        /// Respects the X-* convention
        /// </remarks>
        private const string DEFAULT_HEADER_NAME = "X-PellaLor-SPF";

        /// <summary>
        /// The incremental spam score to add to the overall when the
        /// SPF policy evaluation yields <see cref="SenderPolicyFrameworkRecordParser.QualifierResultEnum.SoftFail" />.
        /// </summary>
        private const uint SOFTFAIL_SPAM_SCORE = 35;

        /// <summary>
        /// The incremental spam score to add to the overall when the
        /// SPF policy evaluation yields <see cref="SenderPolicyFrameworkRecordParser.QualifierResultEnum.SoftFail" />.
        /// </summary>
        /// <remarks>
        /// This is used in the X-PellaLor-SPF header.
        /// </remarks>
        private const string SOFTFAIL_SPAM_SCORE_STR = "35";

        /// <summary>
        /// The object providing module information for the mail filter.
        /// </summary>
        private readonly SenderPolicyFrameworkFilterInformationProvider _informationProvider;

        #endregion Variables

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="informationProvider">The <see cref="MailFilterInformationProviderBase" /> object providing module information for the mail filter.</param>
        protected SenderPolicyFrameworkFilterBase(MailFilterInformationProviderBase informationProvider)
        {
            // The as-cast yields null when a different provider type is passed, and
            // InformationProvider then returns null.
            _informationProvider = informationProvider as SenderPolicyFrameworkFilterInformationProvider;
        }

        #region Methods

        /// <summary>
        /// <para>Gets a globally unique identifier (GUID) that identifies the policy plugin group.</para>
        /// <para><see langword="null" /> means that the plugin does not belong to any group.</para>
        /// <para>Accepted policies are collocated in groups based on their type.</para>
        /// </summary>
        public override Guid PolicyPluginGroupGuid
        {
            get
            {
                return POLICY_PLUGIN_GROUP_GUID;
            }
        }

        /// <summary>
        /// Initializes the filter.
        /// </summary>
        protected override void InitializeMailFilterCallback()
        {
            // Registers this filter as a user of the shared record parser; every call here must be
            // matched by the ReleaseReference in UninitializeMailFilterCallback.
            DNSTxtRecordParserBase<SenderPolicyFrameworkRecordParser.QualifierResultEnum>.AddReference();
            base.InitializeMailFilterCallback();
        }

        /// <summary>
        /// Cleans up non-managed resources.
        /// </summary>
        protected override void UninitializeMailFilterCallback()
        {
            // Releases the reference taken in InitializeMailFilterCallback, so the two callbacks
            // must stay paired.
            DNSTxtRecordParserBase<SenderPolicyFrameworkRecordParser.QualifierResultEnum>.ReleaseReference();
            base.UninitializeMailFilterCallback();
        }

        /// <summary>
        /// Filters a given message.
        /// </summary>
        /// <param name="transaction">The mail being filtered.</param>
        protected override void FilterMessageCallback(IMailFilterTransaction transaction)
        {
            // Defaults to clean so every early return below leaves the message unpenalised.
            transaction.FilterResult.Result = MailFilterResponseEnum.CleanMail;

            MailFilterSenderData senderData = transaction.SenderData;

            // Without sender data or a usable sender IP there is nothing to check; the result is
            // not cached so a later pass can try again.
            if (senderData == null ||
              senderData.SenderIPAddress.Equals(System.Net.IPAddress.None))
            {
                transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.DoNotCacheResult;
                return;
            }

            // Cached by default; only the temporary-error paths and the exception path below turn
            // caching back off.
            transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.CacheResult;

            // MAIL FROM domain takes precedence; the HELO name is used only when no sender domain
            // is present. If both are empty, no header is added and the mail stays clean.
            string domainOfSender = senderData.DomainOfSender ?? senderData.HeloName;

            if (!string.IsNullOrEmpty(domainOfSender))
            {
                try
                {
                    // Lower-cased so lookups and any cached results do not differ by letter case.
                    domainOfSender = domainOfSender.ToLowerInvariant();
                    SenderPolicyFrameworkRecordParser recordParser = new SenderPolicyFrameworkRecordParser();
                    string recordValue;
                    SenderPolicyFrameworkRecordParser.QualifierResultEnum qualifierResult;

                    switch (recordParser.RetrieveDomainRecord(domainOfSender, out recordValue))
                    {
                        // NA means the lookup could not complete; treated as a temporary error and
                        // not cached so a retry may succeed.
                        case TriState.NA:
                            if (SPFLog.Enabled) SPFLog.LogMessage(senderData, "TempError");
                            transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.DoNotCacheResult;
                            transaction.FilterResult.MailHeaders.Add(new MailHeaderItem(DEFAULT_HEADER_NAME, "TempError"));
                            return;
                        // False means the domain publishes no record, reported as None with no
                        // score change.
                        case TriState.False:
                            if (SPFLog.Enabled) SPFLog.LogMessage(senderData, "None");
                            transaction.FilterResult.MailHeaders.Add(new MailHeaderItem(DEFAULT_HEADER_NAME, "None"));
                            return;
                    }

                    qualifierResult = recordParser.ParseSpfRecord(domainOfSender, recordValue, senderData);

                    // Results not listed here add no header and leave the message clean.
                    switch (qualifierResult)
                    {
                        case SenderPolicyFrameworkRecordParser.QualifierResultEnum.Fail:
                            if (SPFLog.Enabled) SPFLog.LogMessage(senderData, "Fail");
                            transaction.FilterResult.MailHeaders.Add(new MailHeaderItem(DEFAULT_HEADER_NAME, "Fail"));
                            transaction.FilterResult.Reason = "SPF check failed";
                            // A hard fail marks the message as spam outright with the full score
                            // of 100.
                            transaction.FilterResult.Result = MailFilterResponseEnum.SpamMail;
                            transaction.FilterResult.Score = 100;
                            break;
                        case SenderPolicyFrameworkRecordParser.QualifierResultEnum.SoftFail:
                            if (SPFLog.Enabled) SPFLog.LogMessage(senderData, "SoftFail");
                            // The header text must match SOFTFAIL_SPAM_SCORE; for example both
                            // give 35, producing "SoftFail (incremental spam score: 35)".
                            transaction.FilterResult.MailHeaders.Add(new MailHeaderItem(DEFAULT_HEADER_NAME, "SoftFail (incremental spam score: " + SOFTFAIL_SPAM_SCORE_STR + ')'));
                            // Only raises the score; the result stays clean, unlike Fail.
                            transaction.FilterResult.Score = SOFTFAIL_SPAM_SCORE;
                            break;
                        case SenderPolicyFrameworkRecordParser.QualifierResultEnum.Neutral:
                            if (SPFLog.Enabled) SPFLog.LogMessage(senderData, "Neutral");
                            transaction.FilterResult.MailHeaders.Add(new MailHeaderItem(DEFAULT_HEADER_NAME, "Neutral"));
                            break;
                        case SenderPolicyFrameworkRecordParser.QualifierResultEnum.Pass:
                            if (SPFLog.Enabled) SPFLog.LogMessage(senderData, "Pass");
                            transaction.FilterResult.MailHeaders.Add(new MailHeaderItem(DEFAULT_HEADER_NAME, "Pass"));
                            break;
                        case SenderPolicyFrameworkRecordParser.QualifierResultEnum.TempError:
                            if (SPFLog.Enabled) SPFLog.LogMessage(senderData, "TempError");
                            transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.DoNotCacheResult;
                            transaction.FilterResult.MailHeaders.Add(new MailHeaderItem(DEFAULT_HEADER_NAME, "TempError"));
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Caching is turned off before rethrowing so a failed evaluation is not reused
                    // for later messages.
                    transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.DoNotCacheResult;
                    // senderData.MailFrom is dereferenced here, so a null MailFrom would raise a
                    // new exception while building this one.
                    throw new SenderPolicyFrameworkFilterException("Failed to retrieve SPF record ; IP=\"" + senderData.SenderIPAddress.ToString() + "\" ; Helo=\"" + senderData.HeloName + "\" ; MailFrom=\"" + senderData.MailFrom.ToString() + '\"', ex);
                }
            }
        }

        /// <summary>
        /// Loads the filter's settings.
        /// </summary>
        /// <param name="settings">The settings to load.</param>
        protected override void LoadSettingsCallback(IMailFilterSettings settings)
        {
            // The cast yields null for other settings types; the typed overload does nothing with
            // it either way.
            LoadSettingsCallback(settings as SenderPolicyFrameworkFilterSettings);
        }

        private void LoadSettingsCallback(SenderPolicyFrameworkFilterSettings settings)
        {

        }

        /// <summary>
        /// Clears the filter's cache.
        /// </summary>
        public override void ClearCache()
        {
        }

        /// <summary>
        /// Gets the <see cref="MailFilterInformationProviderBase" /> object providing module information for the mail filter.
        /// </summary>
        public override MailFilterInformationProviderBase InformationProvider
        {
            get
            {
                return _informationProvider;
            }
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Gets the globally unique identifier (GUID) for the associated update module.
        /// </summary>
        /// <remarks>
        /// Although there are multiple filters there can only be one uber
        /// policy plugin being registered with the update service.
        /// </remarks>
        public override Guid UpdateModuleGUID
        {
            get
            {
                return FilterCommonConfiguration.UPDATE_MODULE_GUID;
            }
        }

        /// <summary>
        /// Gets a brief description of the module in the given language, if the display language is supported.
        /// </summary>
        /// <param name="languageID">The language ID.</param>
        /// <returns>The description.</returns>
        public override string GetModuleDescription(Int32 languageID)
        {
            return SenderPolicyFrameworkFilterTextResource.GetText(languageID, SenderPolicyFrameworkFilterTextResource.TextIDModuleDescription);
        }

        /// <summary>
        /// Gets the full name of the module in the given language, if the display language is supported.
        /// </summary>
        /// <param name="languageID">The language ID.</param>
        /// <returns>The full name.</returns>
        public override string GetModuleFullName(Int32 languageID)
        {
            return SenderPolicyFrameworkFilterTextResource.GetText(languageID, SenderPolicyFrameworkFilterTextResource.TextIDModuleFullName);
        }

        /// <summary>
        /// Gets a value indicating whether this plug-in is allowed to execute on the current product host type.
        /// </summary>
        public override bool PluginAllowed
        {
            get
            {
                // The host type is resolved once and kept in a static field shared by all filter
                // instances.
                if (_pluginAllowed == TriState.NA)
                {
                    try
                    {
                        // If resolving throws, the state stays NA, the plugin reports not allowed,
                        // and resolution is tried again on the next read.
                        switch (ObjectContainer.ResolveSingleton<ProductHostTypeResolver>(true).ProductHostType)
                        {
                            case ProductHostTypeEnum.Mailman:
                            case ProductHostTypeEnum.MailmanUnsupported:
                            case ProductHostTypeEnum.NATIVE:
                            case ProductHostTypeEnum.IIS:
                            case ProductHostTypeEnum.IISPROXY:
                            case ProductHostTypeEnum.CXPAPROXY:
                            case ProductHostTypeEnum.EXCHANGE_EDGE:
                            case ProductHostTypeEnum.EXCHANGEPROXY:
                                _pluginAllowed = TriState.True;
                                break;
                            // Plain mail and relay hosts, and any host type not listed, are
                            // refused.
                            case ProductHostTypeEnum.MAIL:
                            case ProductHostTypeEnum.MAILRELAY:
                            default:
                                _pluginAllowed = TriState.False;
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        // SKIP IT
                    }
                }

                // NA counts as not allowed.
                return (_pluginAllowed == TriState.True);
            }
        }

        /// <summary>
        /// Variable to hold general plugin allowed state.
        /// </summary>
        private static TriState _pluginAllowed = TriState.NA;

        #endregion Properties
    }
}
