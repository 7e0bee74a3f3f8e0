/*
 * Builds the web configuration dialog shared by the inbound, outbound and internal antivirus
 * filters. The base class gets a fixed dialog name, and this class fills in the title and the
 * template's numbered placeholders. Those placeholders take localized text, the enum byte values
 * the settings store, and a generated block of radio buttons. The values rendered into the page
 * are the same bytes FenvonixFilterSettings validates and serializes, so the form's choices map
 * directly onto those enums.
 */
#region Using Directives

using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Web;
using PellaLor.Common.Policy.Filter.Fenvonix;

using System;
using PellaLor.Common.Resources.Text;

#endregion

namespace PellaLor.Common.Web.Plugins.Filters.Fenvonix.Antivirus.Web
{
    public sealed class AntivirusFilterDialog<TREQUESTCONTEXT> : MailFilterConfigurationDialog<TREQUESTCONTEXT>
        where TREQUESTCONTEXT : RequestHandlerContext
    {
        public AntivirusFilterDialog()
            : base("antivirusfilter", "antivirusfilter")
        {
        }

        /// <summary>
        /// The same text appears again, in bold, in the template's last placeholder.
        /// </summary>
        protected override String InitializeTitleTemplate(Int32 languageID)
        {
            return FenvonixFilterTextResource.GetText(languageID, FenvonixFilterTextResource.ResourceIndexEnum.Antivirus_ShortDescription);
        }
        /// <summary>
        /// Fills placeholders {0} to {21}. Slots 0 to 7 are labels and 8 is the clean-type radio
        /// buttons. Slots 9 to 14 are two sets of three entries taken in index order 1, 0, 2. Slots
        /// 15 to 17 are the heuristic values Off 1, Normal 0, High 2, and 18 to 20 are the scan
        /// values Quick 1, Normal 0, Full 2. Slot 21 is the description. A template that refers to
        /// {22} or higher throws FormatException, and any literal braces in it must be doubled.
        /// </summary>
        protected override String PostProcessContentTemplate(String dialogTemplate, Int32 languageID)
        {
            // Both multiple-entry resources must return at least three items, or the indexing
            // throws before formatting starts.
            return
                String.Format(
                    dialogTemplate,
                    CommonPhrases.GetText(languageID, CommonPhrases.ResourceIndexEnum.Recommended),
                    CommonPhrases.GetText(languageID, CommonPhrases.ResourceIndexEnum.NotRecommended),
                    FenvonixFilterTextResource.GetText(languageID, FenvonixFilterTextResource.ResourceIndexEnum.AntivirusCleanType),
                    FenvonixFilterTextResource.GetText(languageID, FenvonixFilterTextResource.ResourceIndexEnum.Email_Manipulation),
                    FenvonixFilterTextResource.GetText(languageID, FenvonixFilterTextResource.ResourceIndexEnum.InfectionHandling),
                    FenvonixFilterTextResource.GetText(languageID, FenvonixFilterTextResource.ResourceIndexEnum.ScanMethod),
                    FenvonixFilterTextResource.GetText(languageID, FenvonixFilterTextResource.ResourceIndexEnum.HeuristicLevel),
                    FenvonixFilterTextResource.GetText(languageID, FenvonixFilterTextResource.ResourceIndexEnum.SpywareScan),
                    GetCleanTypeRadioButtons(languageID),
                    FenvonixFilterTextResource.GetMultipleEntryText(languageID, FenvonixFilterTextResource.ResourceIndexEnum.CleanType_ManipulatedEmail)[1],
                    FenvonixFilterTextResource.GetMultipleEntryText(languageID, FenvonixFilterTextResource.ResourceIndexEnum.CleanType_ManipulatedEmail)[0],
                    FenvonixFilterTextResource.GetMultipleEntryText(languageID, FenvonixFilterTextResource.ResourceIndexEnum.CleanType_ManipulatedEmail)[2],
                    FenvonixFilterTextResource.GetMultipleEntryText(languageID, FenvonixFilterTextResource.ResourceIndexEnum.CleanType_InfectedEmail)[1],
                    FenvonixFilterTextResource.GetMultipleEntryText(languageID, FenvonixFilterTextResource.ResourceIndexEnum.CleanType_InfectedEmail)[0],
                    FenvonixFilterTextResource.GetMultipleEntryText(languageID, FenvonixFilterTextResource.ResourceIndexEnum.CleanType_InfectedEmail)[2],
                    (Int32)FenvonixFilterSettings.HeuristicLevelEnum.Off,
                    (Int32)FenvonixFilterSettings.HeuristicLevelEnum.Normal,
                    (Int32)FenvonixFilterSettings.HeuristicLevelEnum.High,
                    (Int32)FenvonixFilterSettings.ScanTypeEnum.Quick,
                    (Int32)FenvonixFilterSettings.ScanTypeEnum.Normal,
                    (Int32)FenvonixFilterSettings.ScanTypeEnum.Full,
                    "<strong>" + FenvonixFilterTextResource.GetText(languageID, FenvonixFilterTextResource.ResourceIndexEnum.Antivirus_ShortDescription) + "</strong><br/><br/>" + FenvonixFilterTextResource.GetText(languageID, FenvonixFilterTextResource.ResourceIndexEnum.AntivirusUsageRecommendation)
                );
        }

        /// <summary>
        /// Each of the three direction filters is tied to this dialog by its module GUID; a new
        /// array is built on every call.
        /// </summary>
        public override Guid[] ModuleGuids
        {
            get
            {
                return new Guid[] { PellaLor.Common.Policy.Filter.Fenvonix.Antivirus.Inbound.AntivirusFilter.MODULE_GUID, PellaLor.Common.Policy.Filter.Fenvonix.Antivirus.Outbound.AntivirusFilter.MODULE_GUID, PellaLor.Common.Policy.Filter.Fenvonix.Antivirus.Internal.AntivirusFilter.MODULE_GUID };
            }
        }

        #region Radio buttons

        /// <summary>
        /// Emits one radio input per CleanTypeEnum member, with values 0 to 3 equal to the enum
        /// bytes and labels from the matching entries of CleanType_Options, which must have at
        /// least four entries. All inputs share the name antivirusCleanType, so only one can be
        /// chosen. The labels are passed as arguments, so braces in them are not parsed as
        /// placeholders.
        /// </summary>
        private static String GetCleanTypeRadioButtons(Int32 languageID)
        {
            return
                String.Format(
                @"<div class='radio'><label><input type='radio' name='antivirusCleanType' value='{0}'/> {1}</label></div>" +
                @"<div class='radio'><label><input type='radio' name='antivirusCleanType' value='{2}'/> {3}</label></div>" +
                @"<div class='radio'><label><input type='radio' name='antivirusCleanType' value='{4}'/> {5}</label></div>" +
                @"<div class='radio'><label><input type='radio' name='antivirusCleanType' value='{6}'/> {7}</label></div>",
                (Int32)FenvonixFilterSettings.CleanTypeEnum.ReplaceContentWithSafeContent, FenvonixFilterTextResource.GetMultipleEntryText(languageID, FenvonixFilterTextResource.ResourceIndexEnum.CleanType_Options)[0],
                (Int32)FenvonixFilterSettings.CleanTypeEnum.ReplaceContentWithSafeContentAttachOriginal, FenvonixFilterTextResource.GetMultipleEntryText(languageID, FenvonixFilterTextResource.ResourceIndexEnum.CleanType_Options)[1],
                (Int32)FenvonixFilterSettings.CleanTypeEnum.DeleteEmail, FenvonixFilterTextResource.GetMultipleEntryText(languageID, FenvonixFilterTextResource.ResourceIndexEnum.CleanType_Options)[2],
                (Int32)FenvonixFilterSettings.CleanTypeEnum.LeaveEmailIntact, FenvonixFilterTextResource.GetMultipleEntryText(languageID, FenvonixFilterTextResource.ResourceIndexEnum.CleanType_Options)[3]
                );
        }

        #endregion
    }
}
