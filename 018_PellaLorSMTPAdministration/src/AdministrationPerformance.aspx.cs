/*
 * Builds the administration page that shows runtime performance. It hands the base page its text
 * section and default texts, and it gives its localized title and description on request. On every
 * load it sets the content title to the Administration and Performance texts joined by " :: ".
 * Only on the first request does it set up the bandwidth graph and join it to a second graph.
 */
using System;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.SMTP.Administration.Controls;
using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.Administration
{
	/// <summary>
	/// Detailed performance measurements
	/// </summary>
	public class AdministrationPerformance : SMTPBasePage, ISMTPTextSection, ITextSection
	{
		/// <summary>
		/// Help ID 0 is also passed to the content title in SFPage_Load.
		/// </summary>
		protected override int HelpID { get { return 0; } }
		protected ContentContainer SFContainer;
		protected PellaLor.Common.Web.Controls.Content MasterContent;
		protected ContentTitleControl _ctrlContentTitle;

		#region PageGUID property
		private static readonly Guid _pageGUID = new Guid("{FDC26CD3-34B2-40d8-8A57-7DC1C0BA7522}");

		public override Guid PageGUID
		{
			get
			{
				return _pageGUID;
			}
		}
		#endregion // PageGUID property

		#region PageInformation
		public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
		{
			pageTitle = TextResource.GetText(languageID, TEXT_SECTION, TextIDPageTitle, TEXT[TextIDPageTitle]);
			// The looked-up description is used as a format string, with the gateway name as
			// argument {0}.
			pageDescription = string.Format(TextResource.GetText(languageID, TEXT_SECTION, TextIDPageDescription, TEXT[TextIDPageDescription]), "PellaLor Mail Gateway");
		} // GetPageInformation
		#endregion // PageInformation

		protected override void GetTextResources(out string textSection, out string[] textList)
		{
			textSection = TEXT_SECTION;
			textList = TEXT;
		}

		protected override PageAccessListEnum PageAccessList { get { return PageAccessListEnum.AdministrationPagesList; } }

		// Page attributes
		private const string TEXT_SECTION = "SMTPAdministrationPerformance";
		/// <summary>
		/// Entries line up by index with the TextID constants below, and each entry is passed as
		/// the default when the resource at that index is looked up.
		/// </summary>
		private static readonly string[] TEXT = { "Administration", "Performance", "Performance",
												  "Gives detailed information about the runtime performance of |SOLUTION NAME|" };
		private const int TextIDAdministration = 0;
		private const int TextIDPerformance = 1;
		private const int TextIDPageTitle = 2;
		private const int TextIDPageDescription = 3;

		protected Common.Web.Controls.PerformanceGraph _performanceGraph;
		protected Common.Web.Controls.PerformanceGraph PerformanceGraph1;

		/// <summary>
		/// Event method for the Load-event of the Page object.
		/// Initializes the content title and, on the first request, the performance graph.
		/// </summary>
		protected override void SFPage_Load(object sender, EventArgs e)
		{
			_ctrlContentTitle.Initialize(
				TextResource.GetText(LanguageID, TEXT_SECTION, TextIDAdministration, TEXT[TextIDAdministration]) +
				" :: " +
				TextResource.GetText(LanguageID, TEXT_SECTION, TextIDPerformance, TEXT[TextIDPerformance]),
				HelpID, LanguageID);

			// Graph settings are applied only when the page is first requested, not on postbacks.
			if (!Page.IsPostBack)
			{
				_performanceGraph.GraphType = PerformanceGraph.GraphTypeEnum.Bandwidth;
				_performanceGraph.Width = 100;
				_performanceGraph.Height = 200;
				_performanceGraph.Join = PerformanceGraph1;
				
			}
		}
	}
}
