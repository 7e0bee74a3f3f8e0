/*
 * Serves the "configureupdate" dialog and declares that it requires authentication and the
 * REGULAR_ADMINISTRATOR security type. It supplies the dialog's title, a footer with a
 * check-for-update button on the left and save and cancel on the right, and the time-selection
 * texts for the client. It also fills the placeholders of the content template with localized
 * texts. Every text is looked up for the languageID passed to each method.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Update;
using PellaLor.Common.Web.Controls.TimeSelection;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.Dialogs;

namespace PellaLor.Enterprise.Administration.Pages.Administration.Update.Dialog.ConfigureUpdate
{
    public sealed class ConfigureUpdateEngineDialog : EnterpriseDialogHandler
    {
        /// <summary>
        /// The name passed to the base constructor is the dialog name used by the base handler.
        /// </summary>
        public ConfigureUpdateEngineDialog() : base("configureupdate") { }

        #region EnterpriseDialogRequestHandler overrides

        public override bool RequiresAuthentication { get { return true; } }

        public override SecurityTypeEnum RequiredSecurityType
        {
            get { return SecurityTypeEnum.REGULAR_ADMINISTRATOR; }
        }

        /// <summary>
        /// Only the check button carries an id, btnCheckForUpdate. Save and cancel carry the
        /// site-btn-save and site-btn-cancel classes instead. Only cancel has data-dismiss='modal',
        /// so save and check leave the dialog open.
        /// </summary>
        protected override String InitializeFooterTemplate(int languageID)
        {
            return
                "<div class='modal-footer site_modal_dialog_footer_bothsides_buttons'>" +
                    "<div class='pull-left text-left'>" + 
                        "<button id='btnCheckForUpdate' type='button' class='btn btn-default'>" + EnterpriseAdministrationUpdateTextResources.GetText(languageID, EnterpriseAdministrationUpdateTextEnum.EnterpriseDialogConfigureUpdateCheckForUpdateButton) + "</button>" +
                    "</div>" +
                    "<div class='pull-right text-right'>" +
                        "<button type='button' class='btn btn-primary site-btn-save'>" + CommonPhrases.GetText(languageID,
                                                                                                            CommonPhrases.CommonPhraseEnum.SavePhrase) + "</button>" +
                        "<button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, CommonPhrases.CommonPhraseEnum.CancelPhrase) + "</button>" +
                    "</div>" +
                "</div>";
        }

        /// <summary>
        /// Starts from an empty collection and lets TimeSelectionTextManager add its entries, so
        /// the dialog's extra strings are only those of the time-selection control.
        /// </summary>
        protected override NameValueCollection InitializeI18(int languageID)
        {
            var customI18N = new NameValueCollection();
            TimeSelectionTextManager.AddCustomI18(customI18N, languageID);
            return customI18N;
        }

        protected override String InitializeTitleTemplate(int languageID) { return EnterpriseAdministrationUpdateTextResources.GetText(languageID, EnterpriseAdministrationUpdateTextEnum.EnterpriseDialogConfigureUpdateDialogTitle); }

        /// <summary>
        /// The template's placeholders map in order: {0} is the help text, {1} to {3} are the
        /// Manual, Scheduled and Automatic initiation type names, and {4} is the statistics text. A
        /// placeholder index above {4} makes String.Format throw FormatException.
        /// </summary>
        protected override String PostProcessContentTemplate(String dialogTemplate, int languageID)
        {
            return String.Format(dialogTemplate,
                EnterpriseAdministrationUpdateTextResources.GetText(languageID, EnterpriseAdministrationUpdateTextEnum.EnterpriseDialogConfigureUpdateDialogHelp),
                EnterpriseAdministrationUpdateTextResources.GetText(languageID, ProductUpdateInitiationTypeEnum.Manual),
                EnterpriseAdministrationUpdateTextResources.GetText(languageID, ProductUpdateInitiationTypeEnum.Scheduled),
                EnterpriseAdministrationUpdateTextResources.GetText(languageID, ProductUpdateInitiationTypeEnum.Automatic),
                EnterpriseAdministrationUpdateTextResources.GetText(languageID, EnterpriseAdministrationUpdateTextEnum.EnterpriseDialogConfigureUpdateRetriceStatisticsText)
                );
        }

        #endregion
    }
}
