using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.Filter.Language.Inbound
{
    /// <summary>
    /// Summary description for LanguageFilter.
    /// </summary>
    public sealed class LanguageFilter : LanguageFilterBase
    {
        #region Private instance variables

        /// <summary>
        /// Filter module guid
        /// </summary>
        internal static readonly Guid MODULE_GUID = FilterCommonConfiguration.LANGUAGEFILTER_MODULE_GUID;

        /// <summary>
        /// One provider instance is shared by every LanguageFilter instance.
        /// </summary>
        private static readonly LanguageFilterInformationProvider _informationProvider =
            new LanguageFilterInformationProvider(MailDirectionEnum.Inbound, MODULE_GUID);
        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="LanguageFilter"/> class.
        /// </summary>
        public LanguageFilter()
            : base(_informationProvider)
        {
        }
        #endregion

        #region MailFilter overrides

        /// <summary>
        /// Overrides <see cref="MailFilter.ModuleGUID"/>
        /// </summary>
        public override Guid ModuleGUID
        {
            get
            {
                // The module guid is the common language-filter guid from
                // FilterCommonConfiguration.
                return MODULE_GUID;
            }
        }

        #endregion
    }
}
