/*
 * Base for the mailboxes pages, which require authentication. It fills the page template's first
 * four placeholders and gathers paging, datagrid, chart and user-type texts into one collection.
 * Each subclass decides through IncludeBottomTemplate whether a |BOTTOMTEMPLATE| marker is placed.
 * FormatBottomTemplate can later swap that marker for real markup.
 */
using System.Collections.Specialized;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes.Datagrid;
using PellaLor.Enterprise.Administration.Pages.Statistics.Chart;
using PellaLor.Enterprise.Administration.Resources.Text;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes
{
    public abstract class EnterpriseMailboxesPageHandler : EnterprisePageHandler
    {
        #region Constructors
        protected EnterpriseMailboxesPageHandler()
            : base("mailboxes")
        { }
        #endregion

        #region Template handling
        protected static string FormatBottomTemplate(string htmlTemplate, string bottomTemplate)
        {
            // The marker uses pipes rather than braces, so it passes through string.Format
            // untouched. If no marker was placed, the template comes back unchanged.
            return htmlTemplate.Replace(
                "|BOTTOMTEMPLATE|",
                bottomTemplate);
        }

        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            // Placeholder {3} gets either the marker or an empty string, so when there is no
            // bottom template, nothing is left to replace later.
            dialogTemplate = string.Format(
                dialogTemplate,
                EnterpriseMailboxesTextResources.GetText(languageID, 1), // Email addresses
                EnterpriseMailboxesTextResources.GetText(languageID, 4), // Total
                EnterpriseMailboxesTextResources.GetText(languageID, 5), // Quarantine
                IncludeBottomTemplate ? "|BOTTOMTEMPLATE|" : string.Empty);

            return base.PostProcessContentTemplate(dialogTemplate, languageID);
        }
        #endregion

        #region I18n
        protected override NameValueCollection InitializeI18(int languageID)
        {
            NameValueCollection i18 = new NameValueCollection();
            // These three keys are set through the indexer, which overwrites any value. The
            // managers called below use Add, which joins a repeated key's values with commas.
            i18["PageEntryCount"] = CommonPhrases.GetText(languageID, 174); // {0} - {1}
            i18["PageNumberOfTotalNumber"] = CommonPhrases.GetText(languageID, CommonPhrases.PAGE); // {0} of {1}
            i18["All"] = CommonPhrases.GetText(languageID, 74); // All

            MailboxesDatagridTextManager.AddCustomI18(i18, languageID);
            ChartMailboxesDatagridTextManager.AddCustomI18(i18, languageID);
            UserTypeTextManager.AddCustomI18(i18, languageID);

            return i18;
        }
        #endregion

        #region EnterprisePageHandler implementation
        public override bool RequiresAuthentication
        {
            get { return true; }
        }
        #endregion

        #region To be implemented
        protected abstract bool IncludeBottomTemplate
        {
            get;
        }
        #endregion
    }
}
