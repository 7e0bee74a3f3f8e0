/*
 * Builds the localized parts of the configure-mailbox dialog, which requires authentication: a
 * footer with delete, change-usergroup, save and cancel buttons, a collection of client-side
 * texts, a title and the filled content template. Each part is produced by an overridden hook of
 * the base dialog handler, and each hook takes a language ID. The content hook fills the
 * template's numbered placeholders with tab and section captions. It also fills two placeholders
 * with generated HTML: one radio button for each available language and one menu item for each
 * security type.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls.FormValidation;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.Dialogs;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes.Dialog.ConfigureMailbox
{
    public sealed class ConfigureMailboxDialog : EnterpriseDialogHandler
    {
        public ConfigureMailboxDialog()
            : base("configuremailbox")
        { }

        public override bool RequiresAuthentication
        {
            get { return true; }
        }

        protected override string InitializeFooterTemplate(int languageID)
        {
            // The change-usergroup button carries the hidden class, so it starts invisible, and it
            // has an ID for client code to find it. Every other button has data-dismiss='modal'
            // and closes the dialog when clicked.
            return "<div class='modal-footer site_modal_dialog_footer_bothsides_buttons'><div class='pull-left text-left'><button type='button' class='btn btn-default site-btn-delete' data-dismiss='modal'>" +
                    CommonPhrases.GetText(languageID, CommonPhrases.Delete) +
                    "</button><button id='btnChangeUsergroup' type='button' class='btn btn-default hidden site-btn-margin-left'>" +
                        EnterpriseMailboxesTextResources.GetText(languageID, 39) +
                        "</button></div><div class='pull-right text-right'><button type='button' class='btn btn-primary site-btn-save' data-dismiss='modal'>" +
                    CommonPhrases.GetText(languageID, CommonPhrases.Save) +
                    "</button><button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" +
                    CommonPhrases.GetText(languageID, CommonPhrases.Cancel) +
                    "</button></div></div>";
        }

        protected override NameValueCollection InitializeI18(int languageID)
        {
            NameValueCollection i18 = new NameValueCollection();
            i18.Add("noemailaddress", EnterpriseMailboxesTextResources.GetText(languageID, 43));
            i18.Add("existingemailaddress", EnterpriseMailboxesTextResources.GetText(languageID, 44));
            i18.Add("notavalidemailaddress", EnterpriseMailboxesTextResources.GetText(languageID, 28));
            i18.Add("Delete", CommonPhrases.GetText(languageID, CommonPhrases.Delete));
            // The delete confirmation template gets two line breaks for its first placeholder and
            // empty strings for its second and third.
            i18.Add("DeleteAreYouSure", String.Format(CommonPhrases.GetText(languageID, CommonPhrases.DeleteAreYouSure), "<br/><br/>", "", ""));

            // Email-field validation texts and the discard-changes prompt texts are appended to
            // the same collection. NameValueCollection.Add would join the values of a key repeated
            // across these sources with a comma.
            FormValidationTextManager.AddCustomI18(i18, languageID, FormValidationFieldValidatorTypeEnum.Email);
            CloseAndLooseChangesDialogTextManager.AddCustomI18(i18, languageID);

            return i18;
        }

        protected override string InitializeTitleTemplate(int languageID)
        {
            return EnterpriseMailboxesTextResources.GetText(languageID, 15);
        }

        /// <summary>
        /// Arguments are positional, so the template's placeholders {0} to {21} must follow this
        /// order. For example, the language radio buttons land in {17}, the security-type menu in
        /// {19} and the Add caption in {21}. Removing or reordering an argument shifts every later
        /// index. Any literal brace in the template must be doubled, or string.Format throws.
        /// </summary>
        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            return String.Format(
                dialogTemplate,
                EnterpriseMailboxesTextResources.GetText(languageID, 32),//tabGeneralText
                EnterpriseMailboxesTextResources.GetText(languageID, 31),//tabEmailAddressesText
                EnterpriseMailboxesTextResources.GetText(languageID, 37),//tabQuarantineText
                EnterpriseMailboxesTextResources.GetText(languageID, 48),//tabSecurityText
                CommonPhrases.GetText(languageID, CommonPhrases.Help),//tittle
                EnterpriseMailboxesTextResources.GetText(languageID, 18), //tabSpamfilteringText
                EnterpriseMailboxesTextResources.GetText(languageID, 17), //tabVirusfilteringText
                EnterpriseMailboxesTextResources.GetText(languageID, 22), //tabImageFilteringText
                EnterpriseMailboxesTextResources.GetText(languageID, 19), //tabNotificationsText
                CommonPhrases.GetText(languageID, 34), //TabEmailAddress
                EnterpriseMailboxesTextResources.GetText(languageID, 40), //Policy
                "Filtering",
                EnterpriseMailboxesTextResources.GetText(languageID, 20), //Antivirus
                EnterpriseMailboxesTextResources.GetText(languageID, 21), //Antispam
                EnterpriseMailboxesTextResources.GetText(languageID, 23), //Image filtering
                CommonPhrases.GetText(languageID, 12), //QuarantineReport
                EnterpriseMailboxesTextResources.GetText(languageID, 30), //Trusted Sources/Languages
                GetAvailableLanguageControls(),
                EnterpriseMailboxesTextResources.GetText(languageID, 36), //LanguageHeader
                GetAvailableSecurityTypes(languageID),
                EnterpriseMailboxesTextResources.GetText(languageID, 27),//unittype
                CommonPhrases.GetText(languageID, CommonPhrases.Add));
        }

        /// <summary>
        /// Concatenates one radio input per available language, each followed by a flag icon whose
        /// class suffix comes from the flag resource. All inputs share the name languageID, so only
        /// one can be checked. Each input's value and id suffix hold the numeric language ID.
        /// </summary>
        private static string GetAvailableLanguageControls()
        {
            StringBuilder controlsList = new StringBuilder();

            foreach (int languageID in Common.Resources.Text.TextResource.AvailableLanguages)
            {
                controlsList.AppendFormat("<input type='radio' name='languageID' id='language_{0}' value='{0}'/><div class='site-icon-flag-{1} site-icon-flag'></div>", languageID, TemplateHelper.GetFlagResource(languageID));
            }

            return controlsList.ToString();
        }

        private static string GetAvailableSecurityTypes(int languageID)
        {
            StringBuilder securityTypeList = new StringBuilder();

            // Array order sets menu order, and each entry pairs a security type with its localized
            // caption.
            Pair<SecurityTypeEnum, string>[] securityType = new Pair<SecurityTypeEnum, string>[]
                                                    {
                                                        new Pair<SecurityTypeEnum, string>(SecurityTypeEnum.PellaLor, EnterpriseMailboxesTextResources.GetText(languageID, 38)),
                                                        new Pair<SecurityTypeEnum, string>(SecurityTypeEnum.Active_Directory, EnterpriseMailboxesTextResources.GetText(languageID, 33)),
                                                        new Pair<SecurityTypeEnum, string>(SecurityTypeEnum.Exchange, EnterpriseMailboxesTextResources.GetText(languageID, 34)),
                                                        new Pair<SecurityTypeEnum, string>(SecurityTypeEnum.Anonymous, EnterpriseMailboxesTextResources.GetText(languageID, 35))
                                                    };

            foreach (var type in securityType)
            {
                // Each menu link stores the enum's integer value in data-security, so client code
                // reading it gets a number, not the enum name.
                securityTypeList.AppendFormat("<li role='presentation'><a role='menuitem' tabindex='-1' href='#' data-toggle='collapse' data-security='{0}'>{1}</a></li>",
                    (int)type.First, type.Second);
            }

            return securityTypeList.ToString();
        }
    }
}
