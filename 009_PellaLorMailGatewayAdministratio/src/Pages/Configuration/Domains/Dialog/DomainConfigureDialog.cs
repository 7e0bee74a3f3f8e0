/*
 * Configures the modal dialog used to edit a single domain, identified by the name passed to the
 * base constructor. Its overrides supply the localized pieces: validation and prompt texts, a
 * footer with delete, save and cancel buttons, a title, and a content template filled with labels
 * and domain type values. Every override depends only on the language ID it is given.
 */
#region

using System.Collections.Specialized;

using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls.FormValidation;
using PellaLor.Enterprise.Administration.Dialogs;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering;
using PellaLor.MailGateway.Administration.Resources.Text;
using PellaLor.MailGateway.UserDirectory;

#endregion

namespace PellaLor.MailGateway.Administration.Pages.Configuration.Domains.Dialog
{
    public sealed class DomainConfigureDialog : EnterpriseDialogHandler
    {
        public DomainConfigureDialog() : base("domainconfigure")
        {
        }

        public override bool RequiresAuthentication
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Adds the shared messages for the select-control validator type, plus one extra key,
        /// ChooseCatchAllMailbox, with domain text 4.
        /// </summary>
        protected override NameValueCollection InitializeI18(int languageID)
        {
            NameValueCollection i18 = new NameValueCollection();

            FormValidationTextManager.AddCustomI18(i18, languageID, FormValidationFieldValidatorTypeEnum.SelectControl);
            i18.Add("ChooseCatchAllMailbox", MailGatewayConfigurationDomainTextResources.GetText(languageID, 4));

            return i18;
        }

        /// <summary>
        /// Only the delete and cancel buttons carry data-dismiss='modal', so only they close the
        /// dialog on click under Bootstrap. The save button has no such attribute, so a click on it
        /// does not close the dialog by itself.
        /// </summary>
        protected override string InitializeFooterTemplate(int languageID)
        {
            return "<div class='modal-footer site_modal_dialog_footer_bothsides_buttons'>"
                + "<div class='pull-left text-left'>"
                + "<button type='button' class='btn btn-default site-btn-delete' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, CommonPhrases.Delete) + "</button>"
                + "</div>"
                + "<div class='pull-right text-right'>"
                + "<button type='button' class='btn btn-primary site-btn-save'>" + CommonPhrases.GetText(languageID, CommonPhrases.Save) + "</button>"
                + "<button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, CommonPhrases.Cancel) + "</button>"
                + "</div>"
                + "</div>";
        }

        protected override string InitializeTitleTemplate(int languageID)
        {
            return MailGatewayConfigurationDomainTextResources.GetText(languageID, 2);
        }

        /// <summary>
        /// Arguments are positional: each fills the placeholder with its index, {0} through {22}.
        /// The integers at positions 2, 4, 6 and 8 are the numeric DomainTypeEnum values, and each
        /// is placed directly before its label. Inserting or removing an argument shifts every
        /// later index. A template placeholder above {22}, or a literal brace that is not doubled,
        /// makes string.Format throw FormatException.
        /// </summary>
        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            return string.Format(dialogTemplate,
                MailGatewayConfigurationDomainTextResources.GetText(languageID, 0),
                MailGatewayConfigurationDomainTextResources.GetText(languageID, 10),
                (int)DomainTypeEnum.AutoDetectMailboxes,
                MailGatewayConfigurationDomainTextResources.GetText(languageID, 15),
                (int)DomainTypeEnum.CatchAll,
                MailGatewayConfigurationDomainTextResources.GetText(languageID, 12),
                (int)DomainTypeEnum.RejectUnknownRecipients,
                MailGatewayConfigurationDomainTextResources.GetText(languageID, 14),
                (int)DomainTypeEnum.PassThroughAll,
                MailGatewayConfigurationDomainTextResources.GetText(languageID, 11),
                MailGatewayConfigurationDomainTextResources.GetText(languageID, 3),
                MailGatewayConfigurationDomainTextResources.GetText(languageID, 4),
                MailGatewayConfigurationDomainTextResources.GetText(languageID, 16),
                CommonPhrases.GetText(languageID, 167),
                MailGatewayConfigurationDomainTextResources.GetText(languageID, 17),
                MailGatewayConfigurationDomainTextResources.GetText(languageID, 0),
                MailGatewayConfigurationDomainTextResources.GetText(languageID, 20),
                CommonPhrases.GetText(languageID, CommonPhrases.Help),
                ExtendedSMTPFilteringTextResource.GetText(languageID, 23),
                ExtendedSMTPFilteringTextResource.GetText(languageID, 7),
                MailGatewayConfigurationDomainTextResources.GetText(languageID, 21),
                MailGatewayConfigurationDomainTextResources.GetText(languageID, 22),
                MailGatewayConfigurationDomainTextResources.GetText(languageID, int.MaxValue));
        }
    }
}
