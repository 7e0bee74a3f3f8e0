/*
 * Renders the help and support page: a localized heading, an introductory text, and sales and
 * support sections, each with a button that opens the same contact dialog set to the matching
 * contact type. OnInit attaches the button handlers. For GET requests that carry a contactsales or
 * contactsupport query key, OnInit also calls the matching handler directly, so a link can open
 * the dialog without a click. SFPage_Load sets the title control and, on the first request only,
 * the button captions. CreateChildControls fills the static texts through string.Format with HTML
 * fragments and passes the page language to the dialog.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI;

using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration;

using PellaLor.SMTP.Resources.Text;
using PellaLor.Common.Resources.Text;

using PellaLor.SMTP.Administration.Controls;
using PellaLor.SMTP.Administration.Controls.ModalDialog;

namespace PellaLor.SMTP.Administration
{
	public class HelpSupport : SMTPBasePage, ISMTPTextSection
	{
		#region Text
		
		/// <summary>
		/// Resource section for this page; GetTextResources hands it and TEXT to the base page, and
		/// every lookup falls back to the TEXT entry at the same index.
		/// </summary>
		private const string TEXT_SECTION = "SMTPHelpSupport";
		
		private const int TextIDContactPellaLor = 0;
		private const int TextIDContactPellaLorDescription = 1;
		private const int TextIDContactPellaLorSalesDescription = 2;
		private const int TextIDContactPellaLorSales = 3;
		private const int TextIDContactPellaLorSupportDescription = 4;
		private const int TextIDContactPellaLorSupport = 5;
		private const int TextIDHelpSupport = 6;
		private const int TextIDPageTitle = 7;
		private const int TextIDPageDescription = 8;

		/// <summary>
		/// Index order must match the TextID constants; for example TextIDHelpSupport = 6 selects
		/// the heading text used by the title control.
		/// </summary>
		private static readonly string[] TEXT = new string[]{
			"Contact PellaLor",
			"PellaLor has a large and dedicated sales and support department. We will gladly help you by answering any questions you might have - or help you correct any technical issues you might have encountered. Everything is of course free of charge.|BR|Our support department has great experience with Microsoft Windows and other server related issues - and will be able to fix almost all technical issues in regards to |PRODUCTNAME| at no cost for our customers.|BR|Our sales department will be able to answer all your questions regarding purchase of licenses and/or products and services.",
			"|BOLD|Contact PellaLor sales|/BOLD||EMAIL ICON|E-mail: |LINK_SALES||PHONE ICON|Telephone: |PHONENUMBER|",
			"Contact PellaLor sales",
			"|BOLD|Contact PellaLor support|/BOLD||EMAIL ICON|E-mail: |LINK_SUPPORT||PHONE ICON|Telephone: |PHONENUMBER|",
			"Contact PellaLor support",
			"Help :: Support",
			"Contact PellaLor",
			"Contact information for PellaLor support and PellaLor sales"
		};

		#endregion Text

		#region Controls

		protected PellaLor.Common.Web.Controls.ContentContainer SFContainer;
		protected PellaLor.Common.Web.Controls.Content MasterContent;
		protected PellaLor.SMTP.Administration.Controls.ContentTitleControl _ctrlContentTitle;
		protected System.Web.UI.WebControls.Label _lblStaticWorkSpaceSubject;
		protected System.Web.UI.LiteralControl _lblStaticHelpSupportInformation;
		protected System.Web.UI.LiteralControl _lblStaticContactPellaLorSalesDescription;
		protected PellaLor.Common.Web.Controls.ExImageButton _btnContactSales;
		protected System.Web.UI.LiteralControl _lblStaticContactPellaLorSupportDescription;
		protected PellaLor.Common.Web.Controls.ExImageButton _btnContactSupport;
		protected PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogContactPellaLor _dlgContactPellaLor;

		#endregion Controls

		#region Constructors

		/// <summary>
		/// Fixed page identity returned by PageGUID.
		/// </summary>
		static readonly System.Guid _pageGUID = new System.Guid("{6475BDE1-8421-4df7-87C0-5C02587EFE20}");

		#endregion

		#region Accessors

		protected override int HelpID
		{
			// This value is also passed to the title control in SFPage_Load.
			get { return 0; }
		}

		public override System.Guid PageGUID
		{
			get { return _pageGUID; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Uses the languageID argument rather than the page's own LanguageID, so callers can ask
		/// for the title and description in any language.
		/// </summary>
		public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
		{
			pageTitle = TextResource.GetText(languageID, TEXT_SECTION, TextIDPageTitle, TEXT[TextIDPageTitle]);
			pageDescription = TextResource.GetText(languageID, TEXT_SECTION, TextIDPageDescription, TEXT[TextIDPageDescription]);
		}

		protected override void GetTextResources(out string textSection, out string[] textList)
		{
			textSection = TEXT_SECTION;
			textList = TEXT;
		}

		protected override PageAccessListEnum PageAccessList
		{
			get { return PageAccessListEnum.DefaultNPL; }
		}

		#endregion

		#region Event handling

		protected override void SFPage_Load(object sender, System.EventArgs e)
		{
			// Cleared on every load, before anything else in this step runs.
			CheckForBlockedInstallation = false;

			_ctrlContentTitle.Initialize(TextResource.GetText(LanguageID, TEXT_SECTION, TextIDHelpSupport, TEXT[TextIDHelpSupport]), HelpID, this.LanguageID);

			// The captions are assigned only on the first request; on postbacks they are not set
			// again.
			if (!IsPostBack)
			{
				_btnContactSales.Text = TextResource.GetText(LanguageID, TEXT_SECTION, TextIDContactPellaLorSales, TEXT[TextIDContactPellaLorSales]);
				_btnContactSupport.Text = TextResource.GetText(LanguageID, TEXT_SECTION, TextIDContactPellaLorSupport, TEXT[TextIDContactPellaLorSupport]);
			}
		}

		protected override void OnInit(EventArgs e)
		{
			// Handlers are attached on every request, postbacks included, so click events raised
			// later in the page cycle reach them.
			_btnContactSales.Click += new EventHandler(_btnContactSales_Click);
			_btnContactSupport.Click += new EventHandler(_btnContactSupport_Click);

			base.OnInit (e);

			// Uses the help menu to open one of the contacts
			if (Page.Request.RequestType.ToUpper() == "GET")
			{
				// Only GET requests are checked, and only whether a key is present, not its value.
				// contactsales wins when both keys are given; for example ?contactsales=1 opens
				// the dialog in Sales mode.
				if (Page.Request.QueryString["contactsales"] != null)
				{
					// Called with EventArgs.Empty, this takes the same path a button click would.
					_btnContactSales_Click(_btnContactSales, EventArgs.Empty);
				}
				else if (Page.Request.QueryString["contactsupport"] != null)
				{
					_btnContactSupport_Click(_btnContactSupport, EventArgs.Empty);
				}
			}
		}


		protected override void CreateChildControls()
		{
			_lblStaticWorkSpaceSubject.Text = TextResource.GetText(LanguageID, TEXT_SECTION, TextIDContactPellaLor, TEXT[TextIDContactPellaLor]);
			// The localized description serves as the format string; the four arguments are
			// line-break markup and the product name, and they land wherever the resource text
			// places its numbered placeholders.
			_lblStaticHelpSupportInformation.Text = string.Format(TextResource.GetText(LanguageID, TEXT_SECTION, TextIDContactPellaLorDescription, TEXT[TextIDContactPellaLorDescription]), "<br/><br/>", "PellaLor Mail Gateway", "<br/><br/>", "<br/><br/><br/>");
			// The sales and support texts take the same six arguments in the same order: bold
			// open, bold close with a break, mail icon, mail link, phone icon and phone number.
			_lblStaticContactPellaLorSalesDescription.Text = string.Format(TextResource.GetText(LanguageID, TEXT_SECTION, TextIDContactPellaLorSalesDescription, TEXT[TextIDContactPellaLorSalesDescription]), "<b>", "</b><br/>", "<img src=\"images/mail16x16.png\" style=\"border-width:0px;\"/>&nbsp;", "<a href=\"mailto:sales@vendor.example\">sales@vendor.example</a><br/>", "<img src=\"images/phone16x16.png\" style=\"border-width:0px;\"/>&nbsp;", "+00 0000 0000");
			_lblStaticContactPellaLorSupportDescription.Text = string.Format(TextResource.GetText(LanguageID, TEXT_SECTION, TextIDContactPellaLorSupportDescription, TEXT[TextIDContactPellaLorSupportDescription]), "<b>", "</b><br/>", "<img src=\"images/mail16x16.png\" style=\"border-width:0px;\"/>&nbsp;", "<a href=\"mailto:support@vendor.example\">support@vendor.example</a><br/>", "<img src=\"images/phone16x16.png\" style=\"border-width:0px;\"/>&nbsp;", "+00 0000 0000");

			// The language is given to the dialog before the base call, so it is in place when the
			// child controls are built.
			_dlgContactPellaLor.LanguageID = LanguageID;

			base.CreateChildControls ();
		}

		private void _btnContactSales_Click(object sender, EventArgs e)
		{
			_dlgContactPellaLor.ContactType = SupportContactTypeEnum.Sales;
			// The chained assignment sets InitializeDialog to true and then Visible to that same
			// value, so the dialog is both shown and marked for initialization on this request.
			_dlgContactPellaLor.Visible = _dlgContactPellaLor.InitializeDialog = true;
		}

		private void _btnContactSupport_Click(object sender, EventArgs e)
		{
			_dlgContactPellaLor.ContactType = SupportContactTypeEnum.Support;
			_dlgContactPellaLor.Visible = _dlgContactPellaLor.InitializeDialog = true;
		}

		#endregion Event handling
	}
}
