/*
 * Configuration dialog for the language exclusion filter, registered under the LanguageFilter
 * module GUID. It supplies a localized title and one translated name and one flag CSS resource for
 * each value of TextResource.LCIDEnum. It also fills the dialog template's positional
 * placeholders, which include the numeric values of the Curated and Advanced list options next to
 * their labels.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common.Policy.Filter.Language;
using PellaLor.Common.Policy.Filter.Language.Inbound;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Resources;

namespace PellaLor.Common.Web.Plugins.Filters.Language.Web
{
    #region class LanguageFilterDialog<T>
    /// <summary>
    /// A dialog for handling the Language filter UI
    /// </summary>
    public sealed class LanguageFilterDialog<TREQUESTCONTEXT>
        : MailFilterConfigurationDialog<TREQUESTCONTEXT>, IUserMailFilterDialog
        where TREQUESTCONTEXT : RequestHandlerContext
    {
        /// <summary>
        /// constructor
        /// </summary>
        public LanguageFilterDialog()
            :
            base(
            "languagefilter",
            "languagefilter"
            )
        { }

        /// <summary>
        /// Returns a new one-element array each call, linking only the LanguageFilter module.
        /// </summary>
        public override Guid[] ModuleGuids
        {
            get
            {
                return new [] { LanguageFilter.MODULE_GUID };
            }
        }

        /// <summary>
        /// Creates two keys per enum value from its numeric value, so a member with value N gives
        /// "txtN" (the name translated into languageID) and "cssN" (the flag style). The int loop
        /// variable needs an int-based enum. An unboxing cast to int fails for other underlying
        /// types. Duplicate enum values just overwrite the same keys.
        /// </summary>
        protected override NameValueCollection InitializeI18(int languageID)
        {
            NameValueCollection dialoginterpolations = new NameValueCollection();

            foreach (int item in Enum.GetValues(typeof(TextResource.LCIDEnum)))
            {
                dialoginterpolations["txt" + item] = TextResource.GetLanguageNameTranslated(languageID, (TextResource.LCIDEnum)item);
                dialoginterpolations["css" + item] = FlagResourceHelper.GetFlagCssResource(item);
            }

            return dialoginterpolations;
        }

        protected override string InitializeTitleTemplate(int languageID)
        {
            return LanguageFilterTextResource.GetText(languageID, (byte)LanguageFilterTextResource.IDsEnum.EXCLUSIONLANGUAGES_TITLE);
        }

        /// <summary>
        /// Placeholders {0} to {8}: 0 loading, 1 change title, 2 curated label, 3 curated option
        /// value, 4 advanced label, 5 advanced option value, 6 save changes, 7 title, 8 language
        /// list. The option values are written as byte numbers, so the template gets the numeric
        /// list choice next to each label. Reordering arguments shifts every later placeholder.
        /// </summary>
        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            return String.Format(
                dialogTemplate,
                CommonPhrases.GetText(languageID, (byte) CommonPhrases.IDsEnum.LOADING),
                CommonPhrases.GetText(languageID, (byte) CommonPhrases.IDsEnum.CHANGE_TITLE),
                LanguageFilterTextResource.GetText(languageID, (byte) LanguageFilterTextResource.IDsEnum.EXCLUSIONLANGUAGES_CURATED_LIST),
                (byte) LanguageFilterConfigurationOptions.LanguageListEnum.Curated,
                LanguageFilterTextResource.GetText(languageID, (byte) LanguageFilterTextResource.IDsEnum.EXCLUSIONLANGUAGES_ADVANCED_LIST),
                (byte) LanguageFilterConfigurationOptions.LanguageListEnum.Advanced,
                LanguageFilterTextResource.GetText(languageID, (byte) LanguageFilterTextResource.IDsEnum.EXCLUSIONLANGUAGES_SAVECHANGES),
                LanguageFilterTextResource.GetText(languageID, (byte) LanguageFilterTextResource.IDsEnum.EXCLUSIONLANGUAGES_TITLE),
                LanguageFilterTextResource.GetText(languageID, (byte) LanguageFilterTextResource.IDsEnum.EXCLUSIONLANGUAGES_LANGUAGE_LIST)
                );
        }
    }
    #endregion
}
