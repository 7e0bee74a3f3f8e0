/*
 * Builds the web dialog where an administrator configures the move-to-folder policy action, in
 * every language the text resources support. The class ties itself to the inbound and internal
 * move-to-folder actions through their module GUIDs. It then supplies three pieces of localized
 * text to its base dialog: the title, the validation message for the redirect-mailbox field, and
 * the values that fill the numbered placeholders of the dialog template.
 */
namespace PellaLor.Exchange.Administration.Plugins.PolicyActions.MoveToFolder.Web
{
	using System;
	using System.Collections.Specialized;
    using PellaLor.Common.Web;
    using PellaLor.Common.Web.Plugins;
	using PellaLor.Common.Web.Controls;
    using PellaLor.Common.Web.Controls.FormValidation;
    using PellaLor.Common.Web.Plugins.PolicyActions;
	using PellaLor.Common.Resources.Text;
	using PellaLor.Exchange.Policy;
	using PellaLor.Exchange.Resources.Text;
    using PellaLor.Exchange.Policy.PolicyAction.MoveToFolder;

	/// <summary>
	/// The base is given the fixed name "movetofolder"; everything else this class adds is
	/// localized text and the module GUIDs.
	/// </summary>
	public sealed class MoveToFolderPolicyActionDialog<TREQUESTCONTEXT> : PolicyActionConfigurationDialog<TREQUESTCONTEXT>
        where TREQUESTCONTEXT : RequestHandlerContext
    {
        public MoveToFolderPolicyActionDialog()
            : base("movetofolder")
		{
		}

        /// <summary>
        /// The two GUIDs are the same values as MODULEGUID in the Inbound and Internal
        /// MoveToFolderPolicyAction classes, so this one dialog configures both actions. A new
        /// array is built on every read, so a caller changing it affects no other caller.
        /// </summary>
        public override Guid[] ModuleGuids
		{
			get
			{
                return new[]
                           {
                                new Guid(@"{D6DCC53D-D22B-4b3e-9BE2-A021F852F344}"),
                                new Guid(@"{9B490B5A-5D1B-4AF3-96DB-9F8EFFECB7B9}")
                           };
			}
		}

        protected override string InitializeTitleTemplate(int languageID)
        {
            return MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDModuleFullName);
        }

        /// <summary>
        /// Binds the form field name "chooseredirectmailbox" to its localized prompt, then passes
        /// the collection to FormValidationTextManager.AddCustomI18 with the CustomText validator
        /// type before returning it.
        /// </summary>
        protected override NameValueCollection InitializeI18(int languageID)
        {
            NameValueCollection fieldNameBinding = new NameValueCollection();
            fieldNameBinding.Add("chooseredirectmailbox", MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextChooseRedirectMailbox));
            FormValidationTextManager.AddCustomI18(fieldNameBinding, languageID, FormValidationFieldValidatorTypeEnum.CustomText);
            return fieldNameBinding;
        }

        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            // The array position of each value is its placeholder number, so the template must use
            // exactly {0} to {24} in this order. A placeholder above {24} makes String.Format
            // throw FormatException, and literal braces in the template must be doubled. Positions
            // 0 to 2 read the first three entries of the same multiple-entry text, which therefore
            // needs at least three entries. The plain integers 1, 2 and 3 fill {7}, {9} and {11},
            // each just before the Pella Lor folder, junk e-mail folder and custom folder option
            // texts.
            return String.Format(dialogTemplate, new object[]
                {
                    MoveToFolderPolicyActionTextResource.GetMultipleEntryText(languageID, MoveToFolderPolicyActionTextResource.TextIDMailboxPublicFolderContacts)[0],
                    MoveToFolderPolicyActionTextResource.GetMultipleEntryText(languageID, MoveToFolderPolicyActionTextResource.TextIDMailboxPublicFolderContacts)[1],
                    MoveToFolderPolicyActionTextResource.GetMultipleEntryText(languageID, MoveToFolderPolicyActionTextResource.TextIDMailboxPublicFolderContacts)[2],
                    CommonPhrases.GetText(languageID, 31),
                    MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDDescriptionHeader),
                    MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDDescription),
                    MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDWhereShouldTheEmailBeMovedTo),
                    1,
                    MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDMoveToPellaLorFolder),
                    2,
                    MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDMoveToJunkEmailFolder),
                    3,
                    MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDMoveToCustomFolder),
                    MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDFolderName),
                    MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDPleaseSpecifyAFolderName),
                    MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDMoveToOtherUsersMailbox),
                    MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDPlaceEmailInDedicatedMailbox),
                    MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextChooseRedirectMailbox),
                    MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDAddOriginalRecipientToEmailHeader),
                    MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDMarkTheEmailAsRead),
                    MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDDeleteSpamAfterTextboxDaysPrefix),
                    MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDDeleteSpamAfterTextboxDaysPostfix),
                    MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDContactsDescription),
                    MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDHelpDescription),
                    MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDHelpDescriptionContacts)
                });
        }
    } // end of sealed class MoveToFolderPolicyActionDialog<TREQUESTCONTEXT> : PolicyActionConfigurationDialog<TREQUESTCONTEXT>
} // end of namespace PellaLor.Exchange.Administration.Plugins.PolicyActions.MoveToFolder.Web
