/*
 * Holds the dialog logic shared by the sender and recipient filters: it supplies localized
 * validation messages and fills the common senderfilter HTML template. A derived class provides
 * its title through InitializeTitleTemplate and its three tab and three panel identifiers through
 * GetFilterSpecificIDs. PostProcessContentTemplate calls both while formatting, so one template
 * serves each filter with different element IDs and help text. RecipientFilterDialog, for example,
 * supplies whitelist, blacklist and help IDs in that order.
 */
using System.Collections.Specialized;
using System.Web;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls.FormValidation;

namespace PellaLor.Common.Web.Plugins.Filters.Sender.Web
{
    /// <summary>
    /// Base class for sender and recipient filters.
    /// </summary>
    public abstract class SenderFilterDialogBase <TREQUESTCONTEXT> :
        MailFilterConfigurationDialog<TREQUESTCONTEXT>
        where TREQUESTCONTEXT : RequestHandlerContext
    {
        #region Inner members.

        /// <summary>
        /// Gets the tab, add and remove button identifiers.
        /// </summary>
        /// <param name="tabIDs">The tab identifiers</param>
        /// <param name="panelIDs">The panel id identfiers.</param>
        protected abstract void GetFilterSpecificIDs(
            out string[] tabIDs,
            out string[] panelIDs);

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        protected SenderFilterDialogBase()
            : base("senderfilter", "senderfilter")
        {
        }

        /// <summary>
        /// Initializes i18 values.
        /// </summary>
        /// <param name="languageID">The unique identifier of the language.</param>
        /// <returns>Collection of i18 values.</returns>
        protected override NameValueCollection InitializeI18(int languageID)
        {
            // Keys are the names under which each message is looked up, so renaming a key means
            // renaming it wherever it is read; assigning to an existing key replaces its value.
            NameValueCollection result = new NameValueCollection();
            result["invalidemailaddress"] = SenderFilterTextResource.GetText(
                languageID,
                (int)SenderFilterTextEnum.InvalidEmailAddressSpecified);
            result["invaliddomain"] = SenderFilterTextResource.GetText(
                languageID,
                (int)SenderFilterTextEnum.InvalidDomainSpecified);

            // The four "exists in" entries cover one combination each of blacklist or whitelist
            // with email address or domain entries.
            result["emailaddressexistsinblacklistemails"] = SenderFilterTextResource.GetText(
               languageID,
               (int)SenderFilterTextEnum.InvalidEmailAddressExistsInBlacklistEmails);
            result["domainexistsinblacklistdomain"] = SenderFilterTextResource.GetText(
               languageID,
               (int)SenderFilterTextEnum.InvalidEmailAddressExistsInBlacklistDomain);

            result["emailaddressexistsinwhitelistemails"] = SenderFilterTextResource.GetText(
               languageID,
               (int)SenderFilterTextEnum.InvalidEmailAddressExistsInWhitelistEmails);
            result["domainexistsinwhitelistdomain"] = SenderFilterTextResource.GetText(
               languageID,
               (int)SenderFilterTextEnum.InvalidEmailAddressExistsInWhitelistDomain);

            // The message-box variants of the invalid address and invalid domain texts are kept
            // under keys of their own.
            result["invalidemailaddressmessagebox"] = SenderFilterTextResource.GetText(
                languageID,
                (int)SenderFilterTextEnum.InvalidEmailAddressSpecifiedMessageBox);
            result["invaliddomainmessagebox"] = SenderFilterTextResource.GetText(
                languageID,
                (int)SenderFilterTextEnum.InvalidDomainSpecifiedMessageBox);
            // Called after the filter's own entries are set, so the Email field validator's texts
            // are added to the same collection that is returned.
            FormValidationTextManager.AddCustomI18(
                result,
                languageID,
                FormValidationFieldValidatorTypeEnum.Email);

            return result;
        }

        /// <summary>
        /// Post-processes the dialog template.
        /// </summary>
        /// <param name="dialogTemplate">The resulting dialog template.</param>
        /// <param name="languageID">The unique identifier of the language.</param>
        /// <returns>The post-processed dialog HTML template.</returns>
        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            string[] tabIDs;
            string[] panelIDs;
            // IDs are fetched before formatting. Each array must hold at least three entries, or
            // the indexing below throws IndexOutOfRangeException, and any extra entries are
            // ignored. Positions 0, 1 and 2 map to template arguments 16 to 18 for tabs and 19 to
            // 21 for panels.
            GetFilterSpecificIDs(out tabIDs, out panelIDs);

            // Placeholders run from {0} to {21} in the order listed. Each nested "{0} :: {1}"
            // format joins two texts, so if they were "Domain" and "Example" the argument would
            // read "Domain :: Example"; arguments 3 and 9 are built the same way, and so are 6 and
            // 10. Argument 15 treats the sender help resource as a format string whose {0}
            // receives the derived class's title, so the same help text names whichever filter is
            // shown.
            return string.Format(
                 dialogTemplate,
                 SenderFilterTextResource.GetText(languageID, (int)SenderFilterTextEnum.EmailAddress),
                 SenderFilterTextResource.GetText(languageID, (int)SenderFilterTextEnum.Domain),
                 CommonPhrases.GetText(languageID, CommonPhensEnum.Recipients),
                 string.Format(
                     "{0} :: {1}",
                     SenderFilterTextResource.GetText(languageID, (int)SenderFilterTextEnum.EmailAddress),
                     SenderFilterTextResource.GetText(languageID, (int)SenderFilterTextEnum.Example)),
                 SenderFilterTextResource.GetText(languageID, (int)SenderFilterTextEnum.JohnSmithEmail),
                 SenderFilterTextResource.GetText(languageID, (int)SenderFilterTextEnum.AddDescription),
                 string.Format(
                     "{0} :: {1}",
                     SenderFilterTextResource.GetText(languageID, (int)SenderFilterTextEnum.Domain),
                     SenderFilterTextResource.GetText(languageID, (int)SenderFilterTextEnum.Example)),
                 SenderFilterTextResource.GetText(languageID, (int)SenderFilterTextEnum.ExampleComCom),
                 SenderFilterTextResource.GetText(languageID, (int)SenderFilterTextEnum.SpecifyDescription),
                 string.Format(
                     "{0} :: {1}",
                     SenderFilterTextResource.GetText(languageID, (int)SenderFilterTextEnum.EmailAddress),
                     SenderFilterTextResource.GetText(languageID, (int)SenderFilterTextEnum.Example)),
                 string.Format(
                     "{0} :: {1}",
                     SenderFilterTextResource.GetText(languageID, (int)SenderFilterTextEnum.Domain),
                     SenderFilterTextResource.GetText(languageID, (int)SenderFilterTextEnum.Example)),
                 CommonPhrases.GetText(languageID, CommonPhensEnum.Add),
                 CommonPhrases.GetText(languageID, CommonPhensEnum.Help),
                 CommonPhrases.GetText(languageID, CommonPhensEnum.InformationAboutOtherSmartTagActions),
                 CommonPhrases.GetText(languageID, CommonPhensEnum.HelpHtmlText),
                 string.Format(
                 SenderFilterTextResource.GetText(languageID, (int)SenderFilterTextEnum.HelpHtmlText),
                 InitializeTitleTemplate(languageID)),
                 tabIDs[0],
                 tabIDs[1],
                 tabIDs[2],
                 panelIDs[0],
                 panelIDs[1],
                 panelIDs[2]);
        }
    }
}
