/*
 * Shows the latest news as an RSS item list, with a sidebar that filters the items by category in
 * the browser. CreateChildControls fills the static texts, registers the client-side filter script
 * and hides the RSS link. SFPage_Load raises the DoDataBind flag, and OnPreRender then runs
 * BindData. BindData binds the news items to the repeater, reveals the feed link and builds one
 * filter link per distinct category. Filtering itself happens in the browser: the script switches
 * item visibility by CSS class, with no postback.
 */
using System;
using System.Collections.Generic;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Rss;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Resources.Text;

using TextCommon = PellaLor.Common.Resources.Text.CommonPhrases;





namespace PellaLor.Enterprise.Administration {

	/// <summary>
	/// This is the page where we display the latest news.
	/// </summary>
	public class LatestNews : EnterpriseBasePage {

		protected ContentContainer SFContainer;

		protected Content MasterContent;
		protected ContentTitleControl _lblSectionTitle;
		protected System.Web.UI.LiteralControl _lblProductTitleNews;
		protected System.Web.UI.LiteralControl _lblSectionDescription;
		protected System.Web.UI.LiteralControl _lblRssLink;
		protected System.Web.UI.HtmlControls.HtmlAnchor _lnkRssFeed;
		protected System.Web.UI.LiteralControl _imgRSS;
		protected RepeaterLatestNews _rptLatestNews;

		protected global::PellaLor.Common.Web.Controls.Content _filterContent;
		protected global::System.Web.UI.LiteralControl _litDisplay;
		protected global::System.Web.UI.LiteralControl _showAll;
		protected global::System.Web.UI.LiteralControl _litFilterByCategory;
		protected global::System.Web.UI.LiteralControl _sortOptions;
		
		/// <summary>
		/// Fixed identity of this page, returned through PageGUID.
		/// </summary>
		private static readonly Guid _pageGUID = new Guid("{7B1FC198-4B99-4b9b-8F99-0ADFF07477EE}");
		/// <summary>
		/// Starts false, so BindData runs in OnPreRender only after SFPage_Load has set it.
		/// </summary>
		private bool _doDataBind = false;
		
		
		/// <summary>
		/// Control whether the controls should be databound in the PreRender event.
		/// </summary>
		private bool DoDataBind {
			get {
				return this._doDataBind;
			}
			set {
				this._doDataBind = value;
			}
		}
		
		protected override int HelpID {
			get {
				return 0;
			}
		}
		
		public override Guid PageGUID {
			get {
				return _pageGUID;
			}
		}
		
		protected override void SFPage_Load(object sender, EventArgs e) {
			this.DoDataBind = true;
		}
		
		/// <summary>
		/// Uses resource texts 0 and 1 with the same format arguments as CreateChildControls, so
		/// the page title and description match the on-page heading.
		/// </summary>
		public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription) {
			pageTitle = EnterpriseLatestNewsTextResources.GetText(languageID, 0);
			pageDescription = String.Format(EnterpriseLatestNewsTextResources.GetText(languageID, 1),
			                                WhitelabelConfiguration.ProductName,
			                                "<br/><br/>",
			                                "<br/>");
		}
		
		protected override PageAccessListEnum PageAccessList {
			get {
				return PageAccessListEnum.ResellerAndAllSubResellers;
			}
		}
		
		protected override void CreateChildControls() {
			
			base.CreateChildControls();
			
			// The script first hides every .selected_item marker and shows only those carrying the
			// typeID class. For 'All' it shows every .rssitem. Otherwise it hides all items and
			// shows only those whose class list contains typeID. For example,
			// FilterLatestNews('Security') shows only items with class Security and marks that
			// sidebar entry.
			ASPNetHelper.RegisterClientScriptBlock(Page,
			                                       "FilterLatestNews",
			                                       "<script type=\"text/javascript\">\n" +
			                                       "<!--\n" +
			                                       "function FilterLatestNews(typeID){" +
			                                       "var all=jQuery('.rssitem');" +
			                                       "var allImages = jQuery('.selected_item');" +
			                                       "allImages.css('visibility','hidden');" +
			                                       "var image=allImages.filter(function(){return jQuery(this).hasClass(typeID);});" +
			                                       "image.css('visibility','visible');" +
			                                       "if(typeID == 'All'){" +
			                                       "all.css('visibility','visible').css('display','block');" +
			                                       "}else{" +
			                                       "all.css('visibility','hidden').css('display','none');" +
			                                       "var obj=all.filter(function(){return jQuery(this).hasClass(typeID);});" +
			                                       "obj.css('visibility','visible').css('display','block');" +
			                                       "}}\n" +
			                                       "// -->\n" +
			                                       "</script>");

			_lblSectionTitle.Initialize(EnterpriseLatestNewsTextResources.GetText(LanguageID, 0),
			                            HelpID,
			                            LanguageID);

			_lblSectionDescription.Text = String.Format(EnterpriseLatestNewsTextResources.GetText(LanguageID, 1),
			                                            WhitelabelConfiguration.ProductName,
			                                            "<br/><br/>",
			                                            "<br/>");
			
			_lblProductTitleNews.Text = String.Format(EnterpriseLatestNewsTextResources.GetText(LanguageID, 9),
			                                          WhitelabelConfiguration.ProductName,
			                                          "<br/><br/>",
			                                          "<br/>");
			
			_lblRssLink.Text = EnterpriseLatestNewsTextResources.GetText(LanguageID, 8);
			_litDisplay.Text = TextCommon.GetText(LanguageID, 176);
			_litFilterByCategory.Text = TextCommon.GetText(LanguageID, 177);
			
			// Hidden by default; BindData shows both only when news data comes back.
			this._lblRssLink.Visible = false;
			this._lnkRssFeed.Visible = false;
			
			this._imgRSS.Text = @"<img src=""" + ASPNetHelper.GetSolutionWebImage("rss.png") + @""" border=""0"" alt=""""/>";
		}
		
		private void BindData() {
			// First holds the RSS items; Second holds the feed URL used for the subscribe link.
			IPair<IRssItemList, String> latestNews = EnterpriseCacheManager.GetLatestNews(true, LanguageID);
			
			if (latestNews != null) {
				this._lnkRssFeed.HRef = latestNews.Second;
				this._lnkRssFeed.Visible = true;
				this._lblRssLink.Visible = true;
				
				this._rptLatestNews.DataSource = latestNews.First;
				
				this._rptLatestNews.DataBind();
				
				// Collects distinct categories in first-seen order, so items with categories A, B,
				// A yield [A, B].
				List<String> categories = new List<string>();
				
				foreach (IRssItem rssItem in latestNews.First) {
					String cat = rssItem.Category;
					
					if (!categories.Contains(cat)) {
						categories.Add(cat);
					}
				}
				// If the list has no items, no categories are found and _filterContent keeps its
				// current visibility.
				if (categories.Count > 0) {
					// Each link points at the current page plus "#", so a click stays on the page
					// while onclick does the filtering.
					String url = System.Web.HttpUtility.HtmlAttributeEncode(Request.Url.ToString());
					// The "All" marker carries the class All, so the script shows it when that
					// filter is chosen.
					_showAll.Text = @"<div class=""__feedview__sidebaritem""><img src=""" +  ASPNetHelper.GetSolutionWebImage("planet_16x16.png") + @""" class=""selected_item All"" /><a href=""" + url + @"#"" onclick=""FilterLatestNews('All')""/>&nbsp;&nbsp;" + TextCommon.GetText(LanguageID, 74) + "</a></div>";
				
					_sortOptions.Text = @"<div class=""__feedview__sidebaritem"">";
					foreach (String cat in categories) {
						// The category is encoded three ways: as an attribute value in the class
						// list, as a JavaScript string wrapped in attribute encoding because it
						// sits inside onclick, and as HTML for the visible text. Markers start
						// hidden until their category is selected.
						_sortOptions.Text += @"<img src=""" +  ASPNetHelper.GetSolutionWebImage("planet_16x16.png") + @""" class=""selected_item " + System.Web.HttpUtility.HtmlAttributeEncode(cat) + @""" style=""visibility:hidden""/><a href=""" + url + @"#"" onclick=""FilterLatestNews('" + System.Web.HttpUtility.HtmlAttributeEncode(System.Web.HttpUtility.JavaScriptStringEncode(cat)) + @"')""/>&nbsp;&nbsp;" + System.Web.HttpUtility.HtmlEncode(cat) + @"</a><br/>";
					}
					_sortOptions.Text += "</div>";
					
					_filterContent.Visible = true;
				}
			} else {
				// Without news data, the whole category filter panel is hidden.
				this._filterContent.Visible = false;
			}
		}
		
		/// <summary>
		/// Child controls already exist at this point, so BindData's visibility changes override
		/// the hidden defaults set in CreateChildControls.
		/// </summary>
		protected override void OnPreRender(EventArgs e) {
			base.OnPreRender(e);
			
			if (this.DoDataBind) {
				this.BindData();
			}
		}
	}
}
