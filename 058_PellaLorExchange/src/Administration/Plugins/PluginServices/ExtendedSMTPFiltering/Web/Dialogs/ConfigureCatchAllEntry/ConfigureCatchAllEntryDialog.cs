/*
 * Serves the authenticated modal dialog registered under "configurecatchallentry". The dialog's
 * title comes from the configure-catch-all-mailbox text. The base EnterpriseDialogHandler calls
 * these overrides to get the localized title, footer markup, client-side messages and content for
 * a language ID. PostProcessContentTemplate then substitutes labels into the content template's
 * numbered placeholders.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls.FormValidation;
using PellaLor.Enterprise.Administration.Dialogs;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering;

namespace PellaLor.Exchange.Administration.Plugins.PluginServices.ExtendedSMTPFiltering.Web.Dialogs.ConfigureCatchAllEntry {
    public sealed class ConfigureCatchAllEntryDialog : EnterpriseDialogHandler {
        public ConfigureCatchAllEntryDialog()
            : base("configurecatchallentry") {
        }

        /// <summary>
        /// Every footer button carries data-dismiss='modal', so any of them closes the dialog. Only
        /// their labels and site-btn-delete, site-btn-save and site-btn-cancel classes tell them
        /// apart.
        /// </summary>
        protected override string InitializeFooterTemplate(int languageID) {
            return "<div class='modal-footer site_modal_dialog_footer_bothsides_buttons'><div class='pull-left text-left'><button type='button' class='btn btn-default site-btn-delete' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, 2) + "</button></div><div class='pull-right text-right'><button type='button' class='btn btn-primary site-btn-save' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, 0) + "</button><button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, 1) + "</button></div></div>";
        }

        protected override string InitializeTitleTemplate(int languageID) {
            return ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDConfigureCatchAllMailbox);
        }

        public override bool RequiresAuthentication {
            get { return true; }
        }

        /// <summary>
        /// Starts with the standard required-field messages and adds an "invalidentry" message for
        /// a rejected domain name. The client side looks these up by key.
        /// </summary>
        protected override NameValueCollection InitializeI18(int languageID) {
            NameValueCollection i18 = new NameValueCollection();
            FormValidationTextManager.AddCustomI18(i18, languageID, FormValidationFieldValidatorTypeEnum.RequiredField);
            i18.Add("invalidentry", ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDPleaseEnterAValidDomainName));
            return i18;
        }

        /// <summary>
        /// String.Format fills placeholders {0} to {6} in argument order. A template index above
        /// {6} throws FormatException, literal braces in the template must be doubled, and
        /// reordering the arguments moves labels to other places.
        /// </summary>
        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID) {
            return String.Format(dialogTemplate, CommonPhrases.GetText(languageID, 178), CommonPhrases.GetText(languageID, 197), DataGridMailboxesTextResources.GetText(languageID, 1), ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDDomains), ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDEnterDomainMonitoredByThisCatchAllMailbox), CommonPhrases.GetText(languageID, 3), CommonPhrases.GetText(languageID, 34));
        }
    }
}
