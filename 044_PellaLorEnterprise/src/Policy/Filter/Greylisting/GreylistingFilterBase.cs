/*
 * Greylists incoming mail by asking a shared data provider whether a sender IP address, envelope
 * sender and recipient have been seen within a configured number of minutes.
 * InitializeMailFilterCallback fetches the provider, publishes and subscribes a per-filter event,
 * and takes an SPF parser reference. UninitializeMailFilterCallback reverses each of these, so the
 * two calls must stay paired. While filtering, the class records blocked or discarded mail with
 * the provider and adds a header to accepted mail. Other code asks for a decision through
 * ShouldGreylistInternal, which fires the event that OnShouldGreylist answers, using settings
 * delivered by LoadSettingsCallback.
 */
using System;
using System.Collections.Generic;
using System.Net;
using PellaLor.Common;
using PellaLor.Common.Algorithms.GreyListing.Service.Data;
using PellaLor.Common.Algorithms.SenderPolicyFramework;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net;
using PellaLor.Common.Net.DNS;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Platform;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Filter;
using PellaLor.Common.Threading;
using PellaLor.Enterprise.Platform;

namespace PellaLor.Enterprise.Policy.Filter.Greylisting
{
    public abstract class GreylistingFilterBase : MailFilter
    {
        /// <summary>
        /// Returned by PolicyPluginGroupGuid and shared by every instance of every derived filter.
        /// </summary>
        private static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{8FCA3505-CFCA-49B0-A04E-DC0CB41399F2}");

        /// <summary>
        /// GetMailFilterEventTag turns this suffix into a per-filter event name. The same tag must
        /// be used to publish, subscribe, fire and unsubscribe, or requests never reach
        /// OnShouldGreylist.
        /// </summary>
        private const string EVENTTAG_SHOULD_GREYLIST = "GREYLISTING_SHOULD_GREYLIST";

        protected GreylistingFilterBase(MailFilterInformationProviderBase informationProvider)
        {
            // The as cast yields null for any other provider type, and InformationProvider then
            // returns null.
            _informationProvider = informationProvider as GreylistingFilterInformationProvider;
        }

        protected override void InitializeMailFilterCallback()
        {
            // Must be set before FilterMessageCallback or OnShouldGreylist runs, because both
            // dereference it without a null check.
            _dataprovider = PellaLor.Common.Algorithms.GreyListing.Service.Data.GreyListingDataManager.Current;
            // Publishing and then subscribing under the same tag means that firing the event with
            // this filter's policy and module GUIDs calls OnShouldGreylist.
            SolutionEventPool.Current.Publish(GetMailFilterEventTag(EVENTTAG_SHOULD_GREYLIST));
            SolutionEventPool.Current.Subscribe(GetMailFilterEventTag(EVENTTAG_SHOULD_GREYLIST), OnShouldGreylist);
            // Balanced by ReleaseReference in UninitializeMailFilterCallback.
            SenderPolicyFrameworkRecordParser.AddReference();

            base.InitializeMailFilterCallback();
        }

        protected override void UninitializeMailFilterCallback()
        {
            // Unsubscribing happens before the provider is cleared, so event requests stop before
            // the handler would meet a null provider.
            SolutionEventPool.Current.Unsubscribe(GetMailFilterEventTag(EVENTTAG_SHOULD_GREYLIST), OnShouldGreylist);
            _dataprovider = null;
            SenderPolicyFrameworkRecordParser.ReleaseReference();

            base.UninitializeMailFilterCallback();
        }

        public override Guid PolicyPluginGroupGuid
        {
            get { return POLICY_PLUGIN_GROUP_GUID; }
        }

        public override MailFilterInformationProviderBase InformationProvider
        {
            get { return _informationProvider; }
        }

        public override bool PluginAllowed
        {
            get
            {
                // The host type is resolved once and cached in a static field. If resolving
                // throws, the value stays Undefined, this read returns false, and the next read
                // tries again.
                if (_pluginAllowed == TriState.Undefined) {
                    try {
                        // Only the listed host types enable the filter; any other host type caches
                        // False for good.
                        switch (ObjectContainer.ResolveSingleton<ProductHostTypeResolver>(true).ProductHostType) {
                            case ProductHostTypeEnum.Enterprise:
                            case ProductHostTypeEnum.Crucial:
                            case ProductHostTypeEnum.ExchangeGatewayEnterprise:
                            case ProductHostTypeEnum.ExchangeGatewayProfessional:
                            case ProductHostTypeEnum.MailServerGatewayEnterprise:
                            case ProductHostTypeEnum.MailServerGatewayProfessional:
                            case ProductHostTypeEnum.ProxyGatewayEnterprise:
                            case ProductHostTypeEnum.ProxyGatewayProfessional:
                                _pluginAllowed = TriState.True;
                                break;
                            default:
                                _pluginAllowed = TriState.False;
                                break;
                        }
                    }
                    catch (Exception) {}
                }
                return _pluginAllowed == TriState.True;
            }
        }

        protected override void FilterMessageCallback(IMailFilterTransaction transaction)
        {
              // Every path through this method leaves the result Accepted and uncached. It only
              // updates the provider and may add a header.
              transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.NotCached;
            transaction.FilterResult.Result = MailFilterResponseEnum.Accepted;

            // Outgoing mail gets no provider update and no header.
            if (transaction.MailDirection == MailDirectionEnum.Incoming) {
                switch (transaction.TransactionState) {
                    // When an earlier filter has already rejected the mail, the triplet of IP,
                    // sender and recipient is recorded as blocked instead of being checked.
                    case MailFilterResponseEnum.RejectedPermanently:
                    case MailFilterResponseEnum.RejectedTemporary:
                        _dataprovider.LingerCheckUpdateBlockedEmail(transaction.SenderIPAddress, transaction.MailFrom, transaction.MailTo);
                        break;
                    // Mail discarded while reporting successful delivery is recorded as ignored.
                    case MailFilterResponseEnum.DiscardWithSuccessfulDelivery:
                        _dataprovider.LingerCheckUpdateIgnoredEmail(transaction.SenderIPAddress, transaction.MailFrom, transaction.MailTo);
                        break;

                    default:
                        // Transactions without sender data get no check and no header.
                        if (transaction.SenderData != null) {
                            IPolicy policy = PolicyManager.Current.GetPolicy(PolicyGUID);
                            // Minutes are looked up for the policy's user group. A value of 0
                            // disables greylisting for that group, so no check runs and no header
                            // is added.
                            int acceptSenderMinutes = _settings.GetAcceptSenderMinutes(policy.UsergroupID);
                            if (acceptSenderMinutes != 0) {
                                // Passes the Send state, unlike the four-argument call in
                                // OnShouldGreylist.
                                GreyListingResultEnum result = _dataprovider.PerformLingerCheck(transaction.SenderIPAddress, transaction.MailFrom, transaction.MailTo, acceptSenderMinutes, GreyListingLingerCheckStateEnum.Send);
                                // Only a mailbox or domain match adds the header, stamped with the
                                // current local time in mail date format. Any other result adds
                                // nothing.
                                switch (result) {
                                    case GreyListingResultEnum.MailBoxInGreylistingTable:
                                        transaction.FilterResult.MailHeaders.Add(new MailHeaderItem("X-PellaLor-Greylisting", "Sender accepted " + MailStrategy.ConvertDateTimeToMailDateTime(DateTime.Now)));
                                        break;

                                    case GreyListingResultEnum.DomainInGreylistingTable:
                                        transaction.FilterResult.MailHeaders.Add(new MailHeaderItem("X-PellaLor-Greylisting", "Domain accepted " + MailStrategy.ConvertDateTimeToMailDateTime(DateTime.Now)));
                                        break;
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The recipient and sender data travel as a two-element array inside the event args, and
        /// the subscribed handler writes its answer to FeedbackResult. If no handler answers, the
        /// result is NotApplicable.
        /// </summary>
        protected static GreyListingResultEnum ShouldGreylistInternal(Guid policyGuid, Guid moduleGuid, string mailTo, MailFilterSenderData senderData)
        {
            FeedbackObjectEventArgs args = new FeedbackObjectEventArgs(new object[] {mailTo, senderData});
            SolutionEventPool.Current.FireEvent(GetMailFilterEventTag(policyGuid, moduleGuid, EVENTTAG_SHOULD_GREYLIST), args);
            if (args.FeedbackResult != null) {
                // The cast relies on the handler storing a GreyListingResultEnum, which
                // OnShouldGreylist always does when it answers.
                return (GreyListingResultEnum)args.FeedbackResult;
            }
            return GreyListingResultEnum.NotApplicable;
        }

        /// <summary>
        /// Unpacks the array built by ShouldGreylistInternal: element 0 is the recipient and
        /// element 1 is the sender data.
        /// </summary>
        private void OnShouldGreylist(object sender, EventArgs e)
        {
            FeedbackObjectEventArgs args = e as FeedbackObjectEventArgs;

            if (args != null) {
                object[] param = args.Result as object[];
                // Any other shape, such as a null or three-element array, answers NotApplicable.
                // Args of another type leave FeedbackResult unset, so the caller also gets
                // NotApplicable.
                if (param != null && param.Length == 2) {
                    args.FeedbackResult = OnShouldGreylist(param[0] as string, param[1] as MailFilterSenderData);
                } else {
                    args.FeedbackResult = GreyListingResultEnum.NotApplicable;
                }
            }
        }
        
        /// <summary>
        /// Runs the linger check for the sender's own IP. If the result is MailDelayed and SPF
        /// lookup is enabled, the check is repeated once with the address of the sender domain's
        /// most preferred resolvable MX host, and that result replaces the first.
        /// </summary>
        protected GreyListingResultEnum OnShouldGreylist(string mailTo, MailFilterSenderData senderData)
        {
            IPolicy policy = PolicyManager.Current.GetPolicy(PolicyGUID);
            // The zero-minute rule from FilterMessageCallback applies here as well: 0 returns
            // NotApplicable without consulting the provider.
            int acceptSenderMinutes = _settings.GetAcceptSenderMinutes(policy.UsergroupID);
            if (acceptSenderMinutes != 0) {
                GreyListingResultEnum result = _dataprovider.PerformLingerCheck(senderData.SenderIPAddress, senderData.MailFrom, mailTo, acceptSenderMinutes);
                if (result == GreyListingResultEnum.MailDelayed && _settings.PerformSPFLookup) {
                    // Falls back to the HELO name when no sender domain is known. The name is
                    // lower-cased before the SPF record is fetched.
                    string domainOfSender = senderData.DomainOfSender ?? senderData.HeloName;
                    if (!string.IsNullOrEmpty(domainOfSender)) {
                        // Any exception from DNS or SPF processing is swallowed, leaving the first
                        // MailDelayed result.
                        try {
                            domainOfSender = domainOfSender.ToLowerInvariant();

                            SenderPolicyFrameworkRecordParser spfParser = new SenderPolicyFrameworkRecordParser();
                            string spfRecord;
                            // The MX retry happens only when a domain record is found and SPF
                            // evaluates to Pass for this sender. Any other outcome keeps
                            // MailDelayed.
                            if (spfParser.RetrieveDomainRecord(domainOfSender, out spfRecord) == TriState.True && spfParser.ParseSpfRecord(domainOfSender, spfRecord, senderData) == SenderPolicyFrameworkRecordParser.QualifierResultEnum.Pass) {
                                AnswerRR[] mxRecords;
                                if (spfParser.PerformDnsLookup(QType.MX, senderData.DomainOfSender, out mxRecords)) {
                                    int numSpfRecords = mxRecords.Length;
                                    List<Pair<string, int>> exchanges = new List<Pair<string, int>>(numSpfRecords);
                                    for (int i = 0; i != numSpfRecords; ++i) {
                                        // Answers that are not MX records are skipped, so the list
                                        // can end up shorter than the answer array.
                                        RecordMX mxRecord = mxRecords[i].RECORD as RecordMX;
                                        if (mxRecord != null) {
                                            string exchange = mxRecord.EXCHANGE;
                                            // A fully qualified name ending in a root dot has that
                                            // dot removed before name resolution.
                                            if (exchange.EndsWith(".", StringComparison.InvariantCulture)) {
                                                exchange = exchange.Remove(exchange.Length - 1);
                                            }
                                            exchanges.Add(new Pair<string, int>(exchange, mxRecord.PREFERENCE, null));
                                        }
                                    }
                                    numSpfRecords = exchanges.Count;
                                    if (numSpfRecords != 0) {
                                        // Sorts by ascending MX preference so the most preferred
                                        // exchanger is tried first. For example, preferences 20,
                                        // 10 and 30 are tried in the order 10, 20, 30.
                                        exchanges.Sort(delegate(Pair<string, int> exchange1, Pair<string, int> exchange2)
                                                       {
                                                           return exchange1.Second.CompareTo(exchange2.Second);
                                                       });
                                        // The first exchanger that resolves to any address
                                        // decides, and only its first address is checked. If none
                                        // resolve, the original MailDelayed stands.
                                        for (int i = 0; i != numSpfRecords; ++i) {
                                            IPAddress[] ips = IPConfig.GetIPAddressesFromDomainName(exchanges[i].First);
                                            if (ips.Length != 0) {
                                                result = _dataprovider.PerformLingerCheck(ips[0], senderData.MailFrom, mailTo, acceptSenderMinutes);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        } catch (Exception) {}
                    }
                }
                return result;
            }
            return GreyListingResultEnum.NotApplicable;
        }
        
        public override bool ShouldProcessMessage(MailFilterResponseEnum currentTransactionState)
        {
            // Whitelisted transactions skip the filter. Every other state, including rejected
            // ones, reaches FilterMessageCallback so the provider can record it.
            return currentTransactionState != MailFilterResponseEnum.Whitelisted;
        }
        
        protected override void LoadSettingsCallback(IMailFilterSettings settings)
        {
            // Settings of another type become null and are ignored, so the previous settings stay
            // in force.
            LoadSettingsCallback(settings as GreylistingFilterSettings);
        }
        
        private void LoadSettingsCallback(GreylistingFilterSettings settings)
        {
            if (settings != null) {
                _settings = settings;
            }
        }
        
        public override void ClearCache()
        {
        }

        public override Guid UpdateModuleGUID
        {
            get { return FilterCommonConfiguration.UPDATE_MODULE_GUID; }
        }

        public override string GetModuleDescription(int languageID)
        {
            return GreylistingFilterTextResource.GetText(languageID, GreylistingFilterTextResource.TextIDModuleDescription);
        }

        public override string GetModuleFullName(int languageID)
        {
            return GreylistingFilterTextResource.GetText(languageID, GreylistingFilterTextResource.TextIDModuleFullName);
        }

        protected override void Dispose(bool disposing)
        {
            // Releases any held mutex manager reference before base disposal and clears the field,
            // so a repeated Dispose does nothing here.
            if (_mutexManager != null) {
                _mutexManager.Dispose();
                _mutexManager = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Static, so one host-type result is shared by all instances and all derived filter types.
        /// </summary>
        private static TriState _pluginAllowed = TriState.Undefined;
        private readonly GreylistingFilterInformationProvider _informationProvider;
        /// <summary>
        /// Starts with defaults so the filter can run before LoadSettingsCallback delivers policy
        /// settings.
        /// </summary>
        private GreylistingFilterSettings _settings = new GreylistingFilterSettings();
        /// <summary>
        /// Null before initialization and after uninitialization.
        /// </summary>
        private Common.Algorithms.GreyListing.Service.Data.IGreyListingDataProvider _dataprovider;
        private GreylistingFilterMutexManager _mutexManager;

        #region GreylistingFilterMutexManager
        /// <summary>
        /// Reference-counted holder of a named inter-process mutex. The first read of Current
        /// creates the instance, each later read adds a reference, and DisposeReference releases
        /// the mutex.
        /// </summary>
        private sealed class GreylistingFilterMutexManager : ReferenceCounter
        {
            internal static GreylistingFilterMutexManager Current
            {
                get
                {
                    // The lock stops concurrent reads from creating two instances or losing a
                    // reference increment.
                    lock (SyncObject) {
                        if (_instance == null) {
                            _instance = new GreylistingFilterMutexManager();
                        } else {
                            _instance.AddReference();
                        }
                        return _instance;
                    }
                }
            }

            protected override void DisposeReference(bool disposing)
            {
                // The mutex is disposed only on explicit disposal. Clearing the field makes a
                // second call a no-op.
                if (disposing && _ipcMutex != null) {
                    _ipcMutex.Dispose();
                    _ipcMutex = null;
                }
            }

            // ReSharper disable UnusedMember.Local
            
            private static readonly object SyncObject = new object();
            private static GreylistingFilterMutexManager _instance;
            /// <summary>
            /// Created together with each instance. Other holders must use the same name to share
            /// the mutex.
            /// </summary>
            private EngineIPCMutex _ipcMutex = new EngineIPCMutex("SFSEMIISSMTPGREYLISTING");

            // ReSharper restore UnusedMember.Local
        }
        #endregion
    }
}
