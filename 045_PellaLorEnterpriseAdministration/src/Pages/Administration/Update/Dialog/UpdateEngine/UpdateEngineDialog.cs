/*
 * Serves the "updateengine" dialog and declares that it requires authentication and the
 * REGULAR_ADMINISTRATOR security type. It supplies a footer with install and cancel buttons, a
 * title that reuses the check-for-update button's text, and two extra localized strings for an
 * update-in-progress notice.
 */
using System.Collections.Specialized;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.Dialogs;

namespace PellaLor.Enterprise.Administration.Pages.Administration.Update.Dialog.UpdateEngine
{
    public sealed class UpdateEngineDialog : EnterpriseDialogHandler
    {
        public UpdateEngineDialog() : base("updateengine") { }

        #region EnterpriseDialogRequestHandler overrides

        public override bool RequiresAuthentication { get { return true; } }

        public override SecurityTypeEnum RequiredSecurityType
        {
            get { return SecurityTypeEnum.REGULAR_ADMINISTRATOR; }
        }

        /// <summary>
        /// Both buttons have data-dismiss='modal', so clicking Install also closes the dialog. Only
        /// the install button carries an id, btnInstall.
        /// </summary>
        protected override string InitializeFooterTemplate(int languageID)
        {
            return
                "<div class='modal-footer'>" +
                    "<button id='btnInstall' type='button' class='btn btn-primary' data-dismiss='modal'>" + EnterpriseAdministrationUpdateTextResources.GetText(languageID, EnterpriseAdministrationUpdateTextEnum.EnterpriseDialogUpdateEngineInstallButton) + "</button>" +
                    "<button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + CommonPhrases.GetText(languageID,
                                                                                                              CommonPhrases.CommonPhraseEnum.CancelPhrase) +
                                                                                      "</button>" +
                "</div>";
        }

        /// <summary>
        /// Reuses the text key of the configure dialog's check-for-update button, so the title and
        /// that button show the same wording.
        /// </summary>
        protected override string InitializeTitleTemplate(int languageID) { return EnterpriseAdministrationUpdateTextResources.GetText(languageID, EnterpriseAdministrationUpdateTextEnum.EnterpriseDialogConfigureUpdateCheckForUpdateButton); }

        protected override NameValueCollection InitializeI18(int languageID)
        {
            var customI18N = new NameValueCollection();
            // The keys updateinprogress and updateinprogressdescription are the names these texts
            // travel under; changing a key changes the name client code has to look up.
            customI18N["updateinprogress"] = EnterpriseAdministrationUpdateTextResources.GetText(languageID, EnterpriseAdministrationUpdateTextEnum.EnterpriseDialogUpdateEngineUpdateInProgressTitle);
            customI18N["updateinprogressdescription"] = EnterpriseAdministrationUpdateTextResources.GetText(languageID, EnterpriseAdministrationUpdateTextEnum.EnterpriseDialogUpdateEngineUpdateInProgressMessage);
            return customI18N;
        }
        #endregion
    }
}
