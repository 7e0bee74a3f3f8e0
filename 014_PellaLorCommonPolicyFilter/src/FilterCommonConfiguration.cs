/*
 * Holds the identifier strings of the update, language-filter and sender-filter modules and
 * exposes each one as a Guid parsed from its string.
 */
using System;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Policy.Filter
{
    internal static class FilterCommonConfiguration
    {
        internal const string UPDATE_SW_MODULE_GUID = "{706943E8-2FC1-4c48-829A-22B50B96F583}";

        // GUID for LanguageFilter: "{C3F1998C-982F-40ca-8B31-3EC3289939C4}";
        internal const string LANGUAGEFILTER_SW_MODULE_GUID = "{C3F1998C-982F-40ca-8B31-3EC3289939C4}";
        // GUID for SenderFilter: "{4881EB23-2C55-44f8-AE1D-40BFE93693E1}";
        internal const string SENDERFILTER_SW_MODULE_GUID = "{4881EB23-2C55-44f8-AE1D-40BFE93693E1}";

        /// <summary>
        /// Each read parses the string again and returns a new Guid value, so callers that need it
        /// repeatedly can keep the result, as LanguageFilter does in a static field.
        /// </summary>
        internal static Guid UPDATE_MODULE_GUID
        {
            get { return new Guid(UPDATE_SW_MODULE_GUID); }
        }

        internal static Guid LANGUAGEFILTER_MODULE_GUID
        {
            get { return new Guid(LANGUAGEFILTER_SW_MODULE_GUID); }
        }

        internal static Guid SENDERFILTER_MODULE_GUID
        {
            get { return new Guid(SENDERFILTER_SW_MODULE_GUID); }
        }
    }
}
