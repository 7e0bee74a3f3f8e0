/*
 * Builds the administrator front page: it fills literal controls with localized text, link images
 * and the registered company details, and injects a script that loads a 24-hour statistics graph
 * after the page is ready. Texts are looked up by section and ID, with the built-in TEXT array as
 * the fallback for each ID. As a guide provider, the page also lists one introductory tour and
 * scripts its steps before redirecting to the mailboxes page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using PellaLor.SMTP.Administration.Controls;
using PellaLor.SMTP.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using Content = PellaLor.Common.Web.Controls.Content;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.License;
using static PellaLor.Common.Conversion;
using PellaLor.Common.UserDirectory;
using static System.Web.HttpUtility;
using static PellaLor.Common.Configuration;

namespace PellaLor.SMTP.Administration
{
	public class Frontpage : SMTPBasePage, ISMTPTextSection, IGuideProvider
	{
		#region Constants
		/// <summary>
		/// Passed to the content title control as the help reference for this page.
		/// </summary>
		protected override Int32 HelpID { get { return 0; } }

		private static Guid _pageGUID = new Guid("{040BE072-61FC-4ed0-B7EF-6983ED9D54A8}");
		public override Guid PageGUID { get { return _pageGUID; } }

		/// <summary>
		/// The tour GUID is appended to this query string, so the target page receives it as
		/// guideguid and can continue the same guide.
		/// </summary>
		private const String GUIDE_BASIC_TOUR_REDIRECT_PAGE = "Mailboxes.aspx?tabID=0&guideguid=";
		static private readonly Guid GUIDE_BASIC_TOUR = new Guid("{E4CBA5E4-38BF-4eb1-9062-CBA2143B950F}");
		#endregion

		#region InnerCode, Designer generated code

		protected ContentContainer SFContainer;
		protected Content MasterContent;
		protected ContentTitleControl _ctrlContentTitle;
		protected System.Web.UI.LiteralControl _lblSolutionDescription;
		protected System.Web.UI.LiteralControl _lblRegisteredTo;
		protected System.Web.UI.LiteralControl _lblProductCase;
		protected ExImageButton _btnStatistics;
		protected System.Web.UI.LiteralControl _lblVisitPellaLor;
		protected System.Web.UI.LiteralControl _lblMicrosoftGoldPartner;
		#endregion

		#region Global Page methodes

		/// <summary>
		/// The resolved description text gets the solution name as its single format argument.
		/// </summary>
		public override void GetPageInformation (Int32 languageID, out String pageTitle, out String pageDescription)
		{
			pageTitle = TextResource.GetText(languageID, TEXT_SECTION, TextIDPageTitle, TEXT[TextIDPageTitle]);
			pageDescription = String.Format(TextResource.GetText(languageID,
				TEXT_SECTION, TextIDPageDescription, TEXT[TextIDPageDescription]), "PellaLor Mail Gateway");
		}

		protected override void GetTextResources(out String textSection, out String[] textList)
		{
			textSection = TEXT_SECTION;
			textList = TEXT;
		}

		/// <summary>
		/// Only administrators may open this page.
		/// </summary>
		protected override PageAccessListEnum PageAccessList { get { return PageAccessListEnum.RequireAdministrator; } }

		#endregion

		#region Page methodes

		/// <summary>
		/// Does nothing; all content is built in CreateChildControls.
		/// </summary>
		protected override void SFPage_Load(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Looks up a text for the current language, falling back to the TEXT entry with the same
		/// index. The textID must be 0 to 8, or the fallback lookup throws.
		/// </summary>
		private String GetText(Int32 textID)
		{
			return TextResource.GetText(LanguageID, TEXT_SECTION, textID, TEXT[textID]);
		}

        protected override void CreateChildControls()
		{
            _ctrlContentTitle.Initialize("PellaLor Mail Gateway", HelpID, LanguageID);

			// Arguments are inserted by position into the resolved resource text, so their order
			// must match the placeholders in each translation. The number is formatted for the
			// current language first.
			_lblSolutionDescription.Text = String.Format(TextResource.GetText(LanguageID, TEXT_SECTION, TextIDSolutionDescription, TEXT[TextIDSolutionDescription]),
				"PellaLor Mail Gateway", "<p>", "PellaLor Mail Gateway", ConvertToCultureNumberFormat(7895000, LanguageID),
				"225", "</p><p>", "PellaLor Mail Gateway", "</p>", "PellaLor Mail Gateway");
			// The tooltip comes from the localized text; the link target is resolved per language
			// by GotoPageManager.
			_lblVisitPellaLor.Text = String.Format("<a title=\"{0}\" href=\"{1}\" target=\"_blank\"><img src=\"images/pellalorsmall.gif\" style=\"border-width:0px;\"/></a>",
				GetText(TextIDVisitPellaLorOnline), GotoPageManager.GetUrl("SFPRO", LanguageID));
			_lblMicrosoftGoldPartner.Text = String.Format("<a title=\"{0}\" href=\"{1}\" target=\"_blank\"><img src=\"images/GoldLogo.jpg\" style=\"border-width:0px;\"/></a>",
				GetText(TextIDMicrosoftGoldPartner), GotoPageManager.GetUrl("SFSMTP", LanguageID));

            // The image path is built from WebResourcesPath, while the tooltip and link are filled
            // in by String.Format.
            _lblProductCase.Text = String.Format("<a title=\"{0}\" href=\"{1}\" target=\"_blank\"><img src=\"" + WebResourcesPath + "Web/Images/solutionpackage.jpg\" style=\"float:right;border-style:none;margin:0px 5px;\" alt=\"\"/></a>",
                    GetText(TextIDVisitSMGOnline), GotoPageManager.GetUrl("SFSMTP", LanguageID));

			DateTime utcNow = DateTime.Now;
			// Truncates to the whole hour. For example, at 14:37, end is 14:00 today and start is
			// 15:00 yesterday, so the graph covers 23 hours ending at the last full hour.
			DateTime end = new DateTime(utcNow.Year, utcNow.Month, utcNow.Day, utcNow.Hour, 0, 0);
			DateTime start = end.AddHours(-23.0);

			// Query parameters for the graph handler: the start and end times converted with
			// ToFileTimeUtc, the user group, an empty GUID as uid, and the user's time zone type
			// as a number.
			String graphurl =
				"s=" + ToFileTimeUtc(start) +
				"&e=" + ToFileTimeUtc(end) +
				"&u=" + UsergroupID +
				"&uid=" + Guid.Empty.ToString() +
				"&tz=" + (Int32)SMTPSecurityManager.GetUserTimeZoneType();

			// The graph image is not in the initial markup. On document ready, the script queues
			// AsyncGraph through AddCodeDispatch, and AsyncGraph then writes a linked 225x150
			// image into #divAsyncGraph.
			String jsGraphCode = "<script type=\"text/javascript\">\n<!--\n" +
				"jQuery(document).ready(function(){AddCodeDispatch(new CodeDispatchInformation('AsyncGraph();', 250));});function AsyncGraph(){jQuery('#divAsyncGraph').html('<a href=\"Statistics.aspx\"><img src=\"PellaLor.axd?sfh=GraphImage&" + graphurl + "&w=225&h=150&x=false&y=false&l=false&st=false&langID=" + LanguageID + "\" style=\"width:225px;height:150px;border-width:0px;\"/></a>');}\n" +
				"// -->\n</script>";
			// Registered under a fixed key, so the block is added once per page.
			ASPNetHelper.RegisterClientScriptBlock(Page, "JS_ASYNCGRAPHKEY", jsGraphCode);

            _btnStatistics.Text = GetText(TextIDDetailedStatistics);
			_btnStatistics.Href = "Statistics.aspx";

			// The group comes from the cache manager. Its company fields are HTML-encoded below
			// because the label text is output as markup.
			IUsergroup usergroup = CacheManager.GetUsergroups(true).GetUsergroup(UsergroupID);
			_lblRegisteredTo.Text = String.Format(GetText(TextIDRegisteredTo), "<b>", "</b><br/><br/>", HtmlEncode(usergroup.CompanyName) + "<br/>",
				HtmlEncode(usergroup.CompanyContactFullName) + "<br/>", HtmlEncode(usergroup.CompanyContactEmail) + "<br/>");

			// Runs only after every literal and button above has been filled.
			base.CreateChildControls();
		}

        #endregion

        #region ISMTPTextSection Members

        /// <summary>
        /// Resource section name shared by every text lookup on this page.
        /// </summary>
        private const String TEXT_SECTION = "SMTPFrontpage";

        /// <summary>
        /// Each ID is the index of its default text in TEXT, so the two must stay in the same
        /// order.
        /// </summary>
        private const Int32
            TextIDSolutionDescription = 0,
            TextIDVisitPellaLorOnline = 1,
            TextIDMicrosoftGoldPartner = 2,
            TextIDMicrosoftNETConnected = 3,
            TextIDPageTitle = 4,
            TextIDPageDescription = 5,
            TextIDDetailedStatistics = 6,
            TextIDRegisteredTo = 7,
            TextIDVisitSMGOnline = 8;

        /// <summary>
        /// Fallback texts, used when the resource store has no entry for the language. They use
        /// pipe-delimited tokens rather than numbered format items.
        /// </summary>
        private static readonly String[] TEXT = new String[]
        {
			/* 0 */ "|SOLUTION NAME| is the easy-to-use anti-spam / anti-virus solution for securing all types of SMTP mail servers." +
				"|BR|" + "|SOLUTION NAME| is powered by |NUMBER OF USERS| PellaLors from |NUMBER OF COUNTRIES| countries.|BR|" +
				"If enough PellaLors report the same spam message, it is instantly removed from all PellaLors and |SOLUTION NAME| users. That means instant spam protection with no configuration or maintenance - perfect for all types of SMTP mail servers." +
				"|BR|" + "|SOLUTION NAME| is developed by PellaLor, Europe's leading anti spam company.",
			/* 1 */ "Visit PellaLor online",
			/* 2 */ "PellaLor is a Microsoft® Gold Certified Partner. Click here for more info",
			/* 3 */ "|SOLUTION NAME| is Microsoft® .Net Connected certified by VeriTest®. Click here for more info",
			/* 4 */ "Frontpage",
			/* 5 */ "Provides basic information about the |SOLUTION NAME| installation",
			/* 6 */ "Detailed statistics",
			/* 7 */ "|BOLD|Registered to:|/BOLD|Company: |COMPANY NAME|" +
				"Contact: |COMPANY CONTACT|Email: |COMPANY EMAIL|",
			/* 8 */ "Visit PellaLor Mail Gateway online"
        };

        #endregion

        #region IGuideProvider Members

        /// <summary>
        /// Builds a new array on each read, with one entry: the tour GUID, its localized name, and
        /// null as the third value.
        /// </summary>
        public PellaLor.Common.Datatypes.Triplet<Guid, String, String>[] GuideList
        {
            get
            {
                return new PellaLor.Common.Datatypes.Triplet<Guid, String, String>[] { new PellaLor.Common.Datatypes.Triplet<Guid, String, String>(
					GUIDE_BASIC_TOUR, PellaLor.SMTP.Administration.Resources.Text.IntroductionGuideTextResources.GetText(LanguageID,
					PellaLor.SMTP.Administration.Resources.Text.IntroductionGuideTextResources.TextIDGuideName), null) };
            }
        }

        /// <summary>
        /// Acts only for the basic tour GUID and ignores any other guide.
        /// </summary>
        public void EmitGuideCommands(IGuideManager guideManager, Guid guideGuid)
		{
			if (GUIDE_BASIC_TOUR == guideGuid)
			{
				// Hides the arrow so that it appears only after the welcome dialog and first
				// message.
				guideManager.SetInvisible(guideManager.ArrowID);
				guideManager.ShowModalDialog(PellaLor.SMTP.Administration.Resources.Text.IntroductionGuideTextResources.GetText(this.LanguageID,
					PellaLor.SMTP.Administration.Resources.Text.IntroductionGuideTextResources.TextIDWelcomeMessage));
				// The last argument (10000 here, 5000 later) is the value each message is given.
				guideManager.ShowMessage(guideManager.HelpTextID, PellaLor.SMTP.Administration.Resources.Text.IntroductionGuideTextResources.GetText(this.LanguageID,
					PellaLor.SMTP.Administration.Resources.Text.IntroductionGuideTextResources.TextIDConfigureMailbox), 10000);
				guideManager.SetVisible(guideManager.ArrowID);
				guideManager.Wait(2000);
				// After a 2000 wait, the arrow moves to the fixed position 225,70 and the click
				// hint is shown.
				guideManager.MoveToAbsPosition(guideManager.ArrowID, 225, 70);
				guideManager.ShowMessage(guideManager.HelpTextID, PellaLor.SMTP.Administration.Resources.Text.IntroductionGuideTextResources.GetText(this.LanguageID,
					PellaLor.SMTP.Administration.Resources.Text.IntroductionGuideTextResources.TextIDClickMailboxes), 5000);
				// Concatenation uses the GUID's default string form. DisablePopUps is set after
				// the redirect command is queued.
				guideManager.Redirect(GUIDE_BASIC_TOUR_REDIRECT_PAGE + GUIDE_BASIC_TOUR);
				DisablePopUps = true;
			}
		}

        #endregion
    }
}
