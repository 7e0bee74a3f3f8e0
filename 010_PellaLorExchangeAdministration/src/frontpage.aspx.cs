using System;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.License;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Exchange.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Common.Plugin.v1;

using GuideGuid = System.Guid;
namespace PellaLor.Exchange.Administration
{
	/// <summary>
	/// Exchange frontpage administration..
	/// </summary>
	public class Frontpage : EnterpriseBasePage
	{
		private static readonly Guid _pageGUID = new Guid("{040BE072-61FC-4ed0-B7EF-6983ED9D54A8}");
		private static readonly GuideGuid GUIDE_BASIC_TOUR = new GuideGuid("{E4CBA5E4-38BF-4eb1-9062-CBA2143B950F}");
		private const string GUIDE_BASIC_TOUR_REDIRECT_PAGE = "Mailboxes.aspx?tabID=0&guideguid=";

		#region controls

		protected ContentContainer SFContainer;
		protected Content MasterContent;
		protected ContentTitleControl _ctrlContentTitle;
		protected System.Web.UI.LiteralControl _lblSolutionDescription;
		protected System.Web.UI.LiteralControl _lblRegisteredTo;
		protected ExImageButton _btnGraph;

		#endregion

		#region page handlers
		/// <summary>
		/// Help Page ID
		/// </summary>
		protected override int HelpID { get { return 0; } }
		/// <summary>
		/// Gains access to frontpage GUID.
		/// </summary>
		public override Guid PageGUID { get { return _pageGUID; } }
		/// <summary>
		/// Gets texts for page title and page description.
		/// </summary>
		/// <param name="languageID">Language id.</param>
		/// <param name="pageTitle">Title of the page.</param>
		/// <param name="pageDescription">Description of this page.</param>
		public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
		{
			pageTitle = ExchangeFrontPageTextResources.GetText(languageID, ExchangeFrontPageTextResources.TextIDPageTitle);
			pageDescription = string.Format(ExchangeFrontPageTextResources.GetText(languageID, ExchangeFrontPageTextResources.TextIDPageDescription), WhitelabelConfiguration.ProductName);
		}
		/// <summary>
		/// Setup page access rules
		/// </summary>
		protected override PageAccessListEnum PageAccessList { get { return PageAccessListEnum.SolutionAdmins; } }
		/// <summary>
		/// Page Load event. Called when the page is initialized.
		/// </summary> 
		protected override void SFPage_Load(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Emits all introduction guide commands
		/// </summary>
		/// <param name="guideManager">The guide manager.</param>
		/// <param name="guideGuid">The guide GUID.</param>
		public void EmitGuideCommands(IGuideManager guideManager, GuideGuid guideGuid)
		{
			// Only the basic tour has commands; any other guide GUID emits nothing.
			if (guideGuid == GUIDE_BASIC_TOUR)
			{
				// The arrow is hidden while the welcome dialog and intro text play, then shown and
				// moved once the menu is being explained.
				guideManager.SetInvisible(guideManager.ArrowID);

				// show welcome title
				guideManager.ShowModalDialog(IntroductionGuideTextResources.GetText(LanguageID, 0));

				// show welcome title
				guideManager.ShowModalDialog(IntroductionGuideTextResources.GetText(LanguageID, 0));

				// show intro text
				guideManager.ShowMessage(guideManager.HelpTextID, IntroductionGuideTextResources.GetText(LanguageID, 1), 10000);

				// display the arrow for further enlightenment...
				guideManager.SetVisible(guideManager.ArrowID);
				// The durations passed to Wait and ShowMessage look like milliseconds, so this
				// pause would be 2 seconds and the intro text 10 seconds.
				guideManager.Wait(2000);
				// Absolute coordinates of 225, 70 tie the arrow to the current menu layout and
				// need updating if the menu moves.
				guideManager.MoveToAbsPosition(guideManager.ArrowID, 225, 70);

				// show menu items text
				guideManager.ShowMessage(guideManager.HelpTextID, IntroductionGuideTextResources.GetText(LanguageID, 2), 5000);

				// redirect to the mailboxes page
				guideManager.Redirect(GUIDE_BASIC_TOUR_REDIRECT_PAGE + GUIDE_BASIC_TOUR);

				// disable pop ups, due to the redirect
				DisablePopUps = true;
			}
		}

		/// <summary>
		/// Gets the guide list. 
		/// </summary>
		/// <value>The guide list.</value>
		public Triplet<GuideGuid, string, string>[] GuideList
		{
			get
			{
				// A new array is built on each get, with the tour title resolved in the current
				// language; the third element is left null.
				return new Triplet<GuideGuid, string, string>[]
							{
								new Triplet<GuideGuid, string, string>(GUIDE_BASIC_TOUR, IntroductionGuideTextResources.GetText(LanguageID, 14), null)
							};
			}
		}

		#endregion
	}
}
