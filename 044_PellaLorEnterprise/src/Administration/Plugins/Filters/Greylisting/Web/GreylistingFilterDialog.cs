/*
 * Sets up the administration web dialog for the inbound greylisting filter in every supported
 * language. The dialog is bound to the same module GUID that GreylistingFilter reports, so both
 * refer to one module. Its overrides return a language-specific set of extra UI strings (time
 * selection and remote form validation), the window title, and the dialog content template. That
 * template gets its placeholders filled with localized greylisting texts.
 */
using System;
using System.Collections.Specialized;

using PellaLor.Enterprise.Policy.Filter.Greylisting.Inbound;
using PellaLor.Common.Web.Dialogs;
using PellaLor.Common.Web.Plugins.Filters;
using PellaLor.Common.Web.Controls.FormValidation;
using PellaLor.Common.Web.Controls.TimeSelection;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Enterprise.Administration.Plugins.Filters.Greylisting.Web
{
    public sealed class GreylistingFilterDialog<TREQUESTCONTEXT> : MailFilterConfigurationDialog<TREQUESTCONTEXT>
        where TREQUESTCONTEXT : PellaLor.Common.Web.RequestHandlerContext
    {
        public GreylistingFilterDialog()
            : base("greylisting", "greylisting")
        {

        }

        public override Guid[] ModuleGuids
        {
            // A new one-element array is built on each call. It parses the GUID from
            // GreylistingFilter.SW_MODULE_GUID, so it always equals GreylistingFilter.ModuleGUID.
            get { return new Guid[] { new Guid(GreylistingFilter.SW_MODULE_GUID) }; }
        }


        protected override NameValueCollection InitializeI18(int languageID)
        {
            var result = new NameValueCollection();
            // The two text managers write into the same collection. The result holds the time
            // selection texts followed by the texts for the Remote validator type.
            TimeSelectionTextManager.AddCustomI18(result, languageID);
            FormValidationTextManager.AddCustomI18(result, languageID, 
                FormValidationFieldValidatorTypeEnum.Remote);

            return result;
        }

        // used to initalize window titel
        protected override string InitializeTitleTemplate(int languageID)
        {
            return Policy.Filter.Greylisting.GreylistingFilterTextResource.GetText(languageID,
                Policy.Filter.Greylisting.GreylistingFilterTextStringEnum.Title);
        }

        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            // The template's placeholders {0} to {9} are filled in argument order. Placeholder 8
            // is the window title, the same text InitializeTitleTemplate returns. Placeholder 9 is
            // whatever the resource returns for the int.MinValue key. An index above {9} in the
            // template makes string.Format throw, and literal braces in it must be doubled.
            return string.Format(dialogTemplate,
                Common.Resources.Text.CommonPhrases.GetText(languageID, Common.Resources.Text.CommonPhrasesEnum.LearnMoreAboutGreyListing),
                Common.Resources.Text.CommonPhrases.GetText(languageID, Common.Resources.Text.CommonPhrasesEnum.RecipientListClarification),
                Policy.Filter.Greylisting.GreylistingFilterTextResource.GetText(languageID, 
                    Policy.Filter.Greylisting.GreylistingFilterTextStringEnum.RecipientPlaceholderExplanation),
                Policy.Filter.Greylisting.GreylistingFilterTextResource.GetText(languageID, 
                    Policy.Filter.Greylisting.GreylistingFilterTextStringEnum.HourTimeValueExplanation),
                Policy.Filter.Greylisting.GreylistingFilterTextResource.GetText(languageID, 
                    Policy.Filter.Greylisting.GreylistingFilterTextStringEnum.MinuteTimeValueExplanation),
                Policy.Filter.Greylisting.GreylistingFilterTextResource.GetText(languageID, 
                    Policy.Filter.Greylisting.GreylistingFilterTextStringEnum.MinutesLabelText),
                Policy.Filter.Greylisting.GreylistingFilterTextResource.GetText(languageID, 
                    Policy.Filter.Greylisting.GreylistingFilterTextStringEnum.TripletLifeTemplate),
                Policy.Filter.Greylisting.GreylistingFilterTextResource.GetText(languageID, 
                    Policy.Filter.Greylisting.GreylistingFilterTextStringEnum.WhiteListedTripletLifeTemplate),
                InitializeTitleTemplate(languageID),
                Policy.Filter.Greylisting.GreylistingFilterTextResource.GetText(languageID, int.MinValue)
            );
        }
    }
}
