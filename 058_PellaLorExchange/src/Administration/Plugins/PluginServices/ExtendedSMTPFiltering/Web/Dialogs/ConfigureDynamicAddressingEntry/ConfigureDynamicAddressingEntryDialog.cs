/*
 * Serves the authenticated modal dialog registered under "configuredynamicaddressingentry", where
 * a regular expression for email addresses is entered. The base EnterpriseDialogHandler calls
 * these overrides for a language ID to get the title, the footer with delete, save and cancel
 * buttons, the client-side messages and the content. PostProcessContentTemplate fills the content
 * template's ten numbered placeholders, including prebuilt labels for buttons that insert regex
 * fragments.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls.FormValidation;
using PellaLor.Enterprise.Administration.Dialogs;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering;

namespace PellaLor.Exchange.Administration.Plugins.PluginServices.ExtendedSMTPFiltering.Web.Dialogs.ConfigureDynamicAddressingEntry {
    public sealed class ConfigureDynamicAddressingEntryDialog : EnterpriseDialogHandler {
        public ConfigureDynamicAddressingEntryDialog()
            : base("configuredynamicaddressingentry") {
        }

        /// <summary>
        /// All three buttons close the modal through data-dismiss. Only their labels and site-btn-*
        /// classes differ.
        /// </summary>
        protected override string InitializeFooterTemplate(int languageID) {
            return "<div class='modal-footer site_modal_dialog_footer_bothsides_buttons'><div class='pull-left text-left'><button type='button' class='btn btn-default site-btn-delete' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, 2) + "</button></div><div class='pull-right text-right'><button type='button' class='btn btn-primary site-btn-save' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, 0) + "</button><button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, 1) + "</button></div></div>";
        }

        protected override string InitializeTitleTemplate(int languageID) {
            return ExtendedSMTPFilteringTextResource.GetText(languageID, Int32.MaxValue);
        }

        public override bool RequiresAuthentication {
            get { return true; }
        }

        /// <summary>
        /// Adds the standard required-field messages plus a "notvalidregex" message for an
        /// expression the client rejects.
        /// </summary>
        protected override NameValueCollection InitializeI18(int languageID) {
            NameValueCollection i18 = new NameValueCollection();
            FormValidationTextManager.AddCustomI18(i18, languageID, FormValidationFieldValidatorTypeEnum.RequiredField);
            i18.Add("notvalidregex", ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDPleaseEnterAValidRegularExpression));
            return i18;
        }

        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID) {
            // Ten arguments fill {0} to {9}. Arguments 6 and 7 format the same add-regex-character
            // text with "A-Z" and "0-9", so that resource text must contain a {0} placeholder.
            // Argument 3 is entry 1 of the tab-area text set, which is also the grid's dynamic
            // addressing column label.
            return String.Format(dialogTemplate, CommonPhrases.GetText(languageID, 178), CommonPhrases.GetText(languageID, 197), DataGridMailboxesTextResources.GetText(languageID, 1), ExtendedSMTPFilteringTextResource.GetMultipleEntryText(languageID, ExtendedSMTPFilteringTextResource.TextIDTabAreas)[1], ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDEnterARegularExpressionThatConfirmsAnEmailAddress), CommonPhrases.GetText(languageID, 3), String.Format(ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDAddRegexCharacter), "A-Z"), String.Format(ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDAddRegexCharacter), "0-9"), ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDAddRegexAnyCharacter), CommonPhrases.GetText(languageID, 34));
        }
    }
}
