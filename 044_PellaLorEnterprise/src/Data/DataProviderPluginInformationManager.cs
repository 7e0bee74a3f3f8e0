using System;
using System.Collections.Generic;

using PellaLor.Common;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Server;

namespace PellaLor.Enterprise.Data
{
    /// <summary>
    /// Manages plugin information used by data providers.
    /// </summary>
    public static class DataProviderPluginInformationManager
    {
        /// <summary>
        /// Set of the plugin Guids of all antivirus filters.
        /// </summary>
        public static readonly HashSet<Guid> AntivirusFilterGuids = InitializeAntivirusFilterGuids();

        /// <summary>
        /// Map between the plugin Guids of all antivirus filters and the singleton dictionary with their processing result types.
        /// </summary>
        public static readonly Dictionary<Guid, MailFilterProcessingResultTypeEnum> FilterProcessingResultTypeMap = InitializeFilterProcessingResultTypeMap();

        /// <summary>
        /// Initializes the singleton set of plugin Guids for antivirus filters.
        /// </summary>
        /// <returns>A set, containing the plugin Guids of all plugins requiring an antivirus license.</returns>
        static HashSet<Guid> InitializeAntivirusFilterGuids()
        {
            // Built once by the static initializer from whatever PluginManager.Current reports at
            // that moment; plugins registered later are never added to this set.
            return new HashSet<Guid>(PluginManager.Current.GetPluginGuidsByLicenseTypeRequired(MailFilterLicenseTypeRequiredEnum.Antivirus));
        }

        /// <summary>
        /// Creates a dictionary, which maps the plugin Guids of all antivirus filters to their processing result types.
        /// </summary>
        /// <returns>A dictionary, which maps the plugin Guids of all antivirus filters to their processing result types.</returns>
        static Dictionary<Guid, MailFilterProcessingResultTypeEnum> InitializeFilterProcessingResultTypeMap()
        {
            // Each Guid maps to a flag mask, so one filter can carry both processing result types
            // at once.
            Dictionary<Guid, MailFilterProcessingResultTypeEnum> map = new Dictionary<Guid, MailFilterProcessingResultTypeEnum>();

            // Load all 'delegate' entry antivirus filters, e.g. McAfee 'out-of-box'.
            HashSet<Guid> filterSet = PluginManager.Current.GetPluginGuidsByProcessingResultType(MailFilterProcessingResultTypeEnum.FilterReferenceProcessed);

            // Delegate filters go in first, so the entry pass below can find them and OR in its
            // flag instead of adding a duplicate key.
            foreach (Guid filter in filterSet)
            {
                map.Add(filter, MailFilterProcessingResultTypeEnum.FilterReferenceProcessed);
            }

            // Finally, load all 'entry' antivirus filters, e.g. ESET.
            filterSet = PluginManager.Current.GetPluginGuidsByProcessingResultType(MailFilterProcessingResultTypeEnum.EntryMustHaveFilterProcessed);

            // If the filter is already described as being a 'delegate' antivirus filter, it does principally not matter. It could be an already detected infected
            // mail and would have its virus action applied first. Such a filter would have
            // 'FilterReferenceProcessed | EntryMustHaveFilterProcessed' as a processing result type.
            // We simply register the a mask of Enums, covering all cases.
            // For filters, which are 'entry' antivirus filters only, we just add their entry to the map.
            foreach (Guid filter in filterSet)
            {
                // Dictionary.Add throws on a duplicate key, so a filter reported by both queries
                // has to be merged here.
                if (map.ContainsKey(filter))
                {
                    // A filter in both sets ends up as FilterReferenceProcessed |
                    // EntryMustHaveFilterProcessed.
                    map[filter] |= MailFilterProcessingResultTypeEnum.EntryMustHaveFilterProcessed;
                }
                else
                {
                    map.Add(filter, MailFilterProcessingResultTypeEnum.EntryMustHaveFilterProcessed);
                }
            }

            // Empty when no plugin reports either processing result type; it never returns null.
            return map;
        }
    }
}
