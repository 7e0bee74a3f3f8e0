/*
 * Blocks a message when its To or Cc field holds more addresses than the configured threshold. The
 * constructor stores the information provider, takes its default global settings as the starting
 * settings, and calls Publish with the same event name that ExpandDistributionGroups later fires.
 * LoadSettingsCallback later swaps in host-supplied settings, but only when they have the right
 * type. FilterMessageCallback starts every message as allowed and cacheable. It checks To first,
 * optionally counting expanded distribution groups through that event, and stops at the first
 * block. It then checks the raw Cc count.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Policy.Filter.AddressCount
{
    public abstract class AddressCountFilterBase : MailFilter
    {
        // ReSharper disable InconsistentNaming
        private static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{16EEBFBB-70D9-4D60-B988-A482E2A30DB8}");
        // ReSharper restore InconsistentNaming
        private readonly AddressCountFilterInformationProvider _informationProvider;
        /// <summary>
        /// Not readonly because LoadSettingsCallback replaces it; until then it holds the
        /// provider's defaults from the constructor.
        /// </summary>
        private AddressCountFilterSettings _settings;

        //-------------------------------------------------------------------------
        protected AddressCountFilterBase(AddressCountFilterInformationProvider informationProvider)
        {
            _informationProvider = informationProvider;
            // The as cast yields null if the provider's default settings object is not an
            // AddressCountFilterSettings.
            _settings = _informationProvider.CreateDefaultGlobalSettings()
                        as AddressCountFilterSettings;

            // Uses the same event name that ExpandDistributionGroups fires during filtering.
            SolutionEventPool.Current.Publish("EXPANDDISTRIBUTIONGROUPLIST");
        }

        //-------------------------------------------------------------------------
        public override MailFilterInformationProviderBase InformationProvider
        {
            get { return _informationProvider; }
        }

        //-------------------------------------------------------------------------
        public override string GetModuleDescription(int languageID)
        {
            return AddressCountFilterTextResource.GetText(languageID, AddressCountFilterTextResource.TextIDModuleDescription);
        }

        //-------------------------------------------------------------------------
        public override string GetModuleFullName(int languageID)
        {
            return AddressCountFilterTextResource.GetText(languageID, AddressCountFilterTextResource.TextIDModuleFullName);
        }

        //-------------------------------------------------------------------------
        protected override void LoadSettingsCallback(IMailFilterSettings settings)
        {
            // A null argument or settings of another type cast to null here, and the private
            // overload then keeps the current settings.
            LoadSettingsCallback(settings as AddressCountFilterSettings);
        }

        //-------------------------------------------------------------------------
        private void LoadSettingsCallback(AddressCountFilterSettings settings)
        {
            if (settings != null)
                _settings = settings;
        }

        //-------------------------------------------------------------------------
        protected override void FilterMessageCallback(IMailFilterTransaction transaction)
        {
            // Allow and cacheable are set before any check, so every path that does not block ends
            // as an allowed, cacheable result.
            transaction.FilterResult.Result = MailFilterResponseEnum.Allow;
            transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.ResultIsCacheable;

            var mail = transaction.Mail;

            // With ExpandDistributionGroups set, the To count includes the members of any
            // distribution groups that a handler expands; otherwise the raw count is compared.
            int totalAddressCount = _settings.ExpandDistributionGroups ? ExpandDistributionGroups(mail.To) : mail.To.Count;

            // First check If To exceeds the max threshold limit
            if (totalAddressCount > _settings.MailToThresholdCount)
            {
                // Example: 12 To addresses against a threshold of 10 gives 12 > 10, reason "TO
                // field address count of 12 exceed threshold of 10"; exactly 10 passes because the
                // test is strictly greater.
                transaction.FilterResult.Reason = Functions.StringJoin(" ", "TO field address count of",
                    Conversion.ToStringLookup(totalAddressCount), "exceed threshold of",
                    Conversion.ToStringLookup(_settings.MailToThresholdCount));

                transaction.FilterResult.Score = 100;
                transaction.FilterResult.Result = MailFilterResponseEnum.Block;
                // Returning here skips the Cc check, so a blocked message's reason only ever names
                // one field, To taking precedence.
                return;
            }

            // Second check If Cc exceeds the max threshold limmit
            totalAddressCount = mail.Cc.Count;

            // Cc is never expanded, even with ExpandDistributionGroups set; only its raw count is
            // compared.
            if (totalAddressCount > _settings.CcThresholdCound)
            {
                transaction.FilterResult.Reason = Functions.StringJoin(" ", "CC field address count of",
                    Conversion.ToStringLookup(totalAddressCount), "exceed threshold of",
                    Conversion.ToStringLookup(_settings.CcThresholdCound));

                // Same score and block as the To branch, but no return is needed because this is
                // the last check.
                transaction.FilterResult.Score = 100;
                transaction.FilterResult.Result = MailFilterResponseEnum.Block;
            }
        }

        //-------------------------------------------------------------------------
        private static int ExpandDistributionGroups(List<MailStrategy.MailboxData> mailboxList)
        {
            // The raw count is both the early result for an empty list and the fallback when no
            // handler returns a usable set.
            var totalAddressCount = mailboxList.Count;

            // There is nothing to expand as we don't have any data available.
            if (totalAddressCount == 0)
                return totalAddressCount;

            var addressListToExpand = new List<string>(totalAddressCount);

            for (var i = 0; i != totalAddressCount; ++i)
            {
                // Each mailbox is turned into a plain address string so the event handler receives
                // a list of strings.
                addressListToExpand.Add(MailStrategy.ConvertToEmailAddress(mailboxList[i].EmailAddress));
            }

            var eventArgs = new FeedbackObjectEventArgs(addressListToExpand);

            // A handler of this event may set FeedbackResult on the same args object, which is
            // read back right after the call.
            SolutionEventPool.Current.FireEvent("EXPANDDISTRIBUTIONGROUPLIST", eventArgs);

            // Only a HashSet<string> result is used; any other type or null falls through to the
            // raw count.
            if (eventArgs.FeedbackResult != null
                && eventArgs.FeedbackResult is HashSet<string>)
            {
                // The set's Count replaces the raw count whatever its size, so addresses the set
                // treats as equal are counted once.
                return (eventArgs.FeedbackResult as HashSet<string>).Count;
            }

            // If we can't expand, return the actual count
            return totalAddressCount;
        }

        //-------------------------------------------------------------------------
        public override void ClearCache()
        {
            // This filter doesn't cache anything
        }

        public override Guid UpdateModuleGUID
        {
            // Shares FilterCommonConfiguration's update module GUID rather than defining its own.
            get { return FilterCommonConfiguration.UPDATE_MODULE_GUID; }
        }

        public override Guid PolicyPluginGroupGuid
        {
            get { return POLICY_PLUGIN_GROUP_GUID; }
        }
    }
}
