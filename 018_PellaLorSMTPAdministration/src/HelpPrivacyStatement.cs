/*
 * An administration page that shows the privacy statement and allows administration access only.
 * Its title, heading and body text all come from PrivacyStatementTextResources in the page's
 * language. CreateChildControls fills the heading label and the statement literal before the base
 * builds the rest. The load handler passes the content title to the title control, which formats
 * its header once. GetTextResources hands the section name and default strings to the base page.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PellaLor.SMTP.Administration.Resources.Text;
using PellaLor.SMTP.Administration.Controls;
using PellaLor.Common.Web;

namespace PellaLor.SMTP.Administration
{
	public class HelpPrivacyStatement
		: SMTPBasePage
	{
        /// <summary>
        /// A constant, so PageGUID gives the same identity on every request.
        /// </summary>
        private static readonly Guid _pageGUID = new Guid("{7B43A893-0082-4C98-A317-54CBAD498E62}");

        #region Form elements
        protected PellaLor.Common.Web.Controls.ContentContainer SFContainer;
        protected Common.Web.Controls.Content MasterContent;
        protected ContentTitleControl _ctrlContentTitle;
        protected System.Web.UI.WebControls.Label _lblStaticHelpPrivacyTitle;
        protected System.Web.UI.LiteralControl _lblStaticHelpPrivacyInformation;
        #endregion
		protected override int HelpID
		{
			// int.MinValue is also the title control's default help ID.
			get { return int.MinValue; }
		}

        public override Guid PageGUID
        {
            get { return _pageGUID; }
        }

		protected override PageAccessListEnum PageAccessList
		{
			get { return PageAccessListEnum.AdministrationOnly; }
		}

		protected override void  SFPage_Load(object sender, EventArgs e)
		{
			// ...Title Control
			this._ctrlContentTitle.Initialize(PrivacyStatementTextResources.GetText(this.LanguageID, PrivacyStatementTextResources.TextIDContentTitle), this.HelpID, this.LanguageID);
		}



		/// <summary>
		/// Both texts are looked up with the page's LanguageID, not with the languageID argument.
		/// </summary>
		public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
		{
			pageTitle = PrivacyStatementTextResources.GetText(this.LanguageID, PrivacyStatementTextResources.TextIDPageTitle);
			pageDescription = PrivacyStatementTextResources.GetText(this.LanguageID, PrivacyStatementTextResources.TextIDPageDescription);
		}


		protected override void GetTextResources(out string textSection, out string[] textList)
		{
			textSection	= PrivacyStatementTextResources.TEXT_SECTION;
			textList	= PrivacyStatementTextResources.TEXT;
		}


		protected override void CreateChildControls()
		{
			// ...Title
			this._lblStaticHelpPrivacyTitle.Text = PrivacyStatementTextResources.GetText(this.LanguageID, PrivacyStatementTextResources.TextIDPageTitle);

			// ...Description
			this._lblStaticHelpPrivacyInformation.Text = PrivacyStatementTextResources.GetText(this.LanguageID, PrivacyStatementTextResources.TextIDPrivacyDescription);

			// The label texts are set before the base builds the rest of the control tree.
			base.CreateChildControls();
		}
	}
}
